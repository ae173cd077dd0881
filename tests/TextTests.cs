/*
 * Text jobs: replacements and glyph tokens for keyboard and gamepad, the main menu's TextView, the
 * localizer's language and culture, and pooled text stamps.
 */
using System.Reflection;
using Galnefen.Localization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Switch;
using Xunit;

namespace Galnefen.Tests
{
    /// <summary>
    /// Each test checks text output against exact strings, so a change in tokens or formatting
    /// breaks these asserts.
    /// </summary>
    public class TextTests : HostTest
    {
        [Fact]
        public void TextViewShowsGlyphsOfTheCurrentDevice()
        {
            BootToMainMenu();
            TextView hint = Object.FindObjectOfType<TextView>();
            // With no gamepad yet, the keyboard scheme's sprites fill the hint's tokens.
            Assert.Equal("Galnefen Example: <sprite name=\"Key_Enter\"> to choose, <sprite name=\"Key_Esc\"> to go back", hint.text.text);

            var pad = InputSystem.AddDevice<SwitchProControllerHID>();
            InputSystem.Press(pad.buttonSouth);
            // Three frames let the press switch the control scheme, and the same TextView then
            // rebuilds its text without being looked up again.
            RunFrames(3);
            Assert.Equal("NintendoSwitch", GalnefenInput.I.playerInput.currentControlScheme);
            Assert.Equal("Galnefen Example: <sprite name=\"Switch_B\"> to choose, <sprite name=\"Switch_A\"> to go back", hint.text.text);
        }

        [Fact]
        public void ATextViewWithNoTextControllerLeavesItsText()
        {
            // A scene played without the toolbox: no text controller, even a frame later.
            RunFrames(1);
            GameObject go = new GameObject("Title");
            // The object stays inactive until both components and baseString are set, so the
            // TextView sees its key when it first runs.
            go.SetActive(false);
            TMPro.TMP_Text text = go.AddComponent<TMPro.TextMeshPro>();
            text.text = "Title";
            go.AddComponent<TextView>().baseString = "menu.title";
            go.SetActive(true);
            RunFrames(3);
            Assert.Empty(exceptions);
            // Without a text controller the key is not looked up, and the text set by hand stays.
            Assert.Equal("Title", text.text);
        }

        [Fact]
        public void KeysWithoutASpriteShowTheirNamesAndCompositesShowEveryPart()
        {
            BootToMainMenu();
            // A key with no sprite is shown as its name, bracketed and bold.
            Assert.Equal("Jump: <b>[SPACE]</b>", TextController.I.ProcessString("Jump: [Player/Action1]"));
            // A composite binding expands into one token per part, in binding order: W, S, A, D.
            Assert.Equal("<b>[W]</b><b>[S]</b><b>[A]</b><b>[D]</b>", TextController.I.ProcessString("[Player/Move]"));
        }

        [Fact]
        public void LanguageAndCultureComeFromTheSystemLanguage()
        {
            // Reflection reaches the Localizer's private static caches so the test can clear them
            // as a fresh run would have them.
            FieldInfo language = typeof(Localizer).GetField("_currentLanguage", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo culture = typeof(Localizer).GetField("_currentCulture", BindingFlags.NonPublic | BindingFlags.Static);
            // The finally block restores the system language and clears both caches even when an
            // assert fails, so later tests start alike.
            try
            {
                // A new run: nothing chosen yet.
                language.SetValue(null, Localizer.Language.None);
                culture.SetValue(null, null);
                Application.systemLanguage = SystemLanguage.German;
                Assert.Equal(Localizer.Language.German, Localizer.currentLanguage);
                Assert.Equal("de-DE", Localizer.currentCulture.Name);
                Application.systemLanguage = SystemLanguage.French;
                // The language is cached on first read: switching the system language to French
                // afterwards still reports German.
                Assert.Equal(Localizer.Language.German, Localizer.currentLanguage);
                Assert.Equal("5 coins", Localizer.GetString("{0} coins", 5).Result);
                // With no arguments the placeholder is left in the string as it stands.
                Assert.Equal("{0} coins", Localizer.GetString("{0} coins").Result);
            }
            finally
            {
                Application.systemLanguage = SystemLanguage.English;
                language.SetValue(null, Localizer.Language.None);
                culture.SetValue(null, null);
            }
        }

        [Fact]
        public void StampsFloatUpFadeAndAreReused()
        {
            BootToMainMenu();
            var info = new TextStampInfo();
            TextStampManager.I.Stamp("+5", Color.red, new Vector3(10, 20, 0), info);
            TextStamp stamp = Object.FindObjectOfType<TextStamp>();
            Assert.Equal("+5", stamp.text.text);
            RunFrames(30);
            Assert.True(stamp.isAlive);
            // After 30 frames the stamp has already risen its full moveDist in y but is still
            // alive.
            Assert.Equal(new Vector3(10, 20 + info.moveDist, 0), stamp.transform.position);
            Assert.True(RunUntil(() => !stamp.isAlive));
            Assert.False(stamp.gameObject.activeSelf);
            // A finished stamp is deactivated with its text faded fully out.
            Assert.Equal(0f, stamp.text.color.a, 3);

            TextStampManager.I.Stamp("-1", Color.white, Vector3.zero, info);
            // Assert.Same shows the second stamp reuses the finished object rather than creating
            // another, reactivated with the new text.
            Assert.Same(stamp, Object.FindObjectOfType<TextStamp>());
            Assert.True(stamp.isAlive && stamp.gameObject.activeSelf);
            Assert.Equal("-1", stamp.text.text);
        }
    }
}
