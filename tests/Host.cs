/*
 * Test host: every test starts from a fresh player and data folder, boots the example's scene 0
 * as the example host does, and drives it by clicking buttons, pressing keys and running frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galnefen.Example;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Galnefen.Tests
{
    public abstract class HostTest : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "galnefen-tests-" + Guid.NewGuid().ToString("N"));
        protected Keyboard keyboard;
        /// <summary>Exceptions the engine logged during the test, as it does for one thrown in a message, coroutine or continuation, and logged errors.</summary>
        protected readonly List<string> exceptions = new List<string>(), errors = new List<string>();

        protected HostTest()
        {
            Engine.Reset();
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            keyboard = InputSystem.AddDevice<Keyboard>();
            InputSystem.AddDevice<Mouse>();
            Application.logMessageReceived += RecordLog;
        }

        void RecordLog(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception) exceptions.Add(message);
            if (type == LogType.Error) errors.Add(message);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= RecordLog;
            Engine.Reset();
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }

        /// <summary>Boots scene 0 and runs frames until the main menu is up.</summary>
        protected MainMenuView BootToMainMenu()
        {
            ExampleScenes.Boot();
            Assert.True(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuView>() != null), "the main menu was never shown");
            // The player starts at the mouse; the primary input is static and would carry over from the last test.
            InputSystem.Set(Mouse.current.position, Vector2.zero);
            RunFrames(5);
            return UnityEngine.Object.FindObjectOfType<MainMenuView>();
        }

        protected void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame();
        }

        /// <summary>Runs frames until the condition holds, for at most five seconds of real time.</summary>
        protected bool RunUntil(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 5000)
            {
                Engine.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        /// <summary>Runs frames until the task is done, as the engine's loop would, and gives its result.</summary>
        protected T Await<T>(System.Threading.Tasks.Task<T> task)
        {
            Await((System.Threading.Tasks.Task)task);
            return task.Result;
        }

        protected void Await(System.Threading.Tasks.Task task)
        {
            Assert.True(RunUntil(() => task.IsCompleted), "the task never finished");
            task.GetAwaiter().GetResult();
        }

        /// <summary>Clicks the active button with this name or label, then runs a few frames.</summary>
        protected void Click(string name)
        {
            ToggleButton button = Program.FindButton(name);
            Assert.True(button != null, "no active button " + name);
            Program.Click(button);
            RunFrames(3);
        }

        protected void Press(string key)
        {
            var control = keyboard[key];
            InputSystem.Press(control);
            RunFrames(1);
            InputSystem.Release(control);
            RunFrames(1);
        }
    }
}
