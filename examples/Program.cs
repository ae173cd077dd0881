/*
 * The example host: does the engine's part through the stand-in. It points persistentDataPath at
 * the folder given as the first argument (or a temp folder), boots scene 0, runs frames until the
 * main menu shows, prints it, then reads commands from stdin until "exit" or a quit request:
 *   click <button>   clicks the active button with that name or label
 *   press <key>      holds a keyboard key for a few frames (enter, escape, upArrow, m...)
 *   save <name>      persists a new save with that name
 *   error            logs an exception, as a crash in game code would
 *   frames <n>       runs n frames
 *   show             prints the scene, the active buttons, and any opened URL and clipboard text
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Galnefen;
using Galnefen.Localization;
using Galnefen.SaveSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Galnefen.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Application.persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "galnefen-example");
            Directory.CreateDirectory(Application.persistentDataPath);
            Keyboard keyboard = InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Mouse>();
            ExampleScenes.Boot();
            if (!Engine.RunUntil(() => Object.FindObjectOfType<MainMenuView>() != null))
            {
                Console.WriteLine("the main menu was not reached");
                return 1;
            }
            RunFrames(10);
            Show();

            string line;
            while (!Engine.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                string[] words = line.Trim().Split(' ', 2);
                string arg = words.Length > 1 ? words[1] : "";
                switch (words[0])
                {
                    case "click":
                        ToggleButton button = FindButton(arg);
                        if (button == null) Console.WriteLine("no active button " + arg);
                        else Click(button);
                        break;
                    case "press":
                        // "press pad:buttonSouth" presses a gamepad's button, connecting a gamepad first if none is.
                        var key = arg.StartsWith("pad:")
                            ? (ButtonControl)InputControlPath.TryFindControl(Gamepad.current ?? InputSystem.AddDevice<Gamepad>(), "<Gamepad>/" + arg.Substring(4))
                            : (ButtonControl)InputControlPath.TryFindControl(keyboard, "<Keyboard>/" + arg);
                        // Held for a few frames, as a real press lasts.
                        InputSystem.Press(key);
                        RunFrames(5);
                        InputSystem.Release(key);
                        break;
                    case "save":
                        VoSave save = new VoSave();
                        save.metadata.name = arg;
                        VoSaveSystem.I.UpdateSaveMetadata(save);
                        VoSaveSystem.I.PersistSaveLocally(save).Wait();
                        Console.WriteLine("saved " + save.metadata.saveId);
                        break;
                    case "error":
                        Debug.LogException(new InvalidOperationException("example crash"));
                        break;
                    case "frames":
                        RunFrames(int.Parse(arg));
                        break;
                    case "show":
                        break;
                    case "":
                        continue;
                    default:
                        Console.WriteLine("unknown command " + words[0]);
                        continue;
                }
                RunFrames(30);
                Show();
            }
            if (Engine.quitRequested) Console.WriteLine("quit requested");
            return 0;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame();
                // Task.Delay counts real time: give its timers a moment to post back.
                if (i % 10 == 9) Thread.Sleep(1);
            }
        }

        /// <summary>Clicks the button as the engine's event system does: an exception from its handlers is logged.</summary>
        public static void Click(ToggleButton button)
        {
            try { button.OnPointerClick(new PointerEventData(EventSystem.current)); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static ToggleButton[] ActiveButtons()
        {
            return Object.FindObjectsOfType<ToggleButton>().Where(b => b.isActiveAndEnabled).ToArray();
        }

        static string LabelOf(ToggleButton button)
        {
            TMP_Text label = button.GetComponentInChildren<TMP_Text>();
            return label != null && !string.IsNullOrEmpty(label.text) ? label.text : button.name;
        }

        public static ToggleButton FindButton(string name)
        {
            return ActiveButtons().FirstOrDefault(b => b.name == name) ?? ActiveButtons().FirstOrDefault(b => LabelOf(b) == name);
        }

        static void Show()
        {
            Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
            MainMenuView menu = Object.FindObjectOfType<MainMenuView>();
            if (menu != null) Console.WriteLine("main menu, version " + menu.versionField.text);
            foreach (TextView view in Object.FindObjectsOfType<TextView>()) Console.WriteLine("text: " + view.text.text);
            Console.WriteLine("buttons: " + string.Join(", ", ActiveButtons().Select(LabelOf)));
            if (Application.lastOpenedURL != null) Console.WriteLine("opened URL: " + Application.lastOpenedURL);
            if (GUIUtility.systemCopyBuffer != "") Console.WriteLine("clipboard: " + GUIUtility.systemCopyBuffer);
        }
    }
}
