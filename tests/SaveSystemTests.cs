/*
 * The save system's jobs on files under persistentDataPath: persisting, listing, finding by name,
 * the most recent, deleting, metadata updates, settings round trips, name sanitising, the error
 * paths, and the save menu that lists, loads and deletes saves.
 */
using System.IO;
using System.Threading;
using Galnefen.SaveSystem;
using Xunit;

namespace Galnefen.Tests
{
    /// <summary>
    /// Saves and settings land under the test's own temporary dataPath, so each test starts with
    /// none.
    /// </summary>
    public class SaveSystemTests : HostTest
    {
        /// <summary>
        /// Persist fills in the metadata before persisting. Persisting a save without it throws
        /// InvalidSaveIdException, as a later test shows.
        /// </summary>
        VoSave Persist(string name)
        {
            VoSave save = new VoSave();
            save.metadata.name = name;
            VoSaveSystem.I.UpdateSaveMetadata(save);
            Await(VoSaveSystem.I.PersistSaveLocally(save));
            // Two milliseconds between saves keep back-to-back saves apart in time, which the
            // "most recent" checks below rely on.
            Thread.Sleep(2);
            return save;
        }

        [Fact]
        public void SavesPersistListLoadTheMostRecentAndDelete()
        {
            VoSave first = Persist("First");
            VoSave second = Persist("Second");

            Assert.Equal(2, Await(VoSaveSystem.I.GetAllLocalSaves<VoSave>()).Count);
            Assert.Equal(second.metadata.saveId, Await(VoSaveSystem.I.GetMostRecentLocalSave<VoSave>()).metadata.saveId);
            Assert.Equal(first.metadata.saveId, Await(VoSaveSystem.I.GetLocalSaveWithName<VoSave>("First")).metadata.saveId);

            // With "Second" deleted, "First" becomes the most recent save.
            Await(VoSaveSystem.I.DeleteLocalSave(second));
            Assert.False(Await(VoSaveSystem.I.DoesLocalSaveExist(second)));
            Assert.Equal(first.metadata.saveId, Await(VoSaveSystem.I.GetMostRecentLocalSave<VoSave>()).metadata.saveId);
        }

        [Fact]
        public void OverwritingKeepsTheOverwriteIdAndCountsSaves()
        {
            VoSave first = Persist("Run");
            VoSave next = new VoSave();
            next.metadata.name = "Run";
            // Passing the previous save makes this an overwrite. It keeps first's overwriteId,
            // counts the saves as 2 and still gets a new saveId.
            VoSaveSystem.I.UpdateSaveMetadata(next, first);

            Assert.Equal(first.metadata.overwriteId, next.metadata.overwriteId);
            Assert.Equal(2, next.metadata.saveCount);
            Assert.NotEqual(first.metadata.saveId, next.metadata.saveId);
        }

        [Fact]
        public void SaveNamesAreSanitisedIntoTheId()
        {
            // "  -Level  2: Boss!- " becomes "-level-2-boss": lower case, runs of spaces and
            // punctuation turned into single hyphens, trimmed at the ends. The file is named after
            // the id.
            VoSave save = Persist("  -Level  2: Boss!- ");
            Assert.EndsWith("-level-2-boss", save.metadata.saveId);
            Assert.True(File.Exists(Path.Combine(dataPath, "Saves", save.metadata.saveId + ".json")));
        }

        [Fact]
        public void SettingsRoundTripAndReplaceTheOldFile()
        {
            BaseSettings settings = new BaseSettings();
            settings.ResetToDefaults();
            settings.audio.musicLevel = 0.25f;
            settings.graphics.displayMode = DisplayMode.Windowed;
            Await(VoSaveSystem.I.SaveSettings(settings));
            settings.audio.musicLevel = 0.5f;
            // The second save replaces the first, so the load gives 0.5 and the folder holds a
            // single file.
            Await(VoSaveSystem.I.SaveSettings(settings));

            BaseSettings loaded = Assert.IsType<BaseSettings>(Await(VoSaveSystem.I.LoadSettings()));
            Assert.Equal(0.5f, loaded.audio.musicLevel);
            Assert.Equal(DisplayMode.Windowed, loaded.graphics.displayMode);
            Assert.Single(Directory.GetFiles(Path.Combine(dataPath, "Settings")));
        }

        [Fact]
        public void MissingBadAndUnnamedSavesThrowTheirExceptions()
        {
            // A missing id, a null id and a save without metadata each throw their own exception
            // type.
            Assert.Throws<SaveDoesNotExistException>(() => Await(VoSaveSystem.I.GetLocalSave<VoSave>("missing")));
            Assert.Throws<InvalidSaveIdException>(() => Await(VoSaveSystem.I.GetLocalSave<VoSave>((string)null)));
            Assert.Throws<InvalidSaveIdException>(() => Await(VoSaveSystem.I.PersistSaveLocally(new VoSave())));

            VoSave save = Persist("Broken");
            // Overwriting the file with broken JSON makes loading it fail as malformatted.
            File.WriteAllText(Path.Combine(dataPath, "Saves", save.metadata.saveId + ".json"), "{ not json");
            Assert.Throws<MalformattedSaveException>(() => Await(VoSaveSystem.I.GetLocalSave<VoSave>(save.metadata.saveId)));
            // A list skips the bad file instead of failing.
            Assert.Empty(Await(VoSaveSystem.I.GetAllLocalSaves<VoSave>()));
        }

        [Fact]
        public void ASaveMenuThatFailsToListGivesInputBackAndOpensNextTime()
        {
            VoSave old = Persist("Old");
            Persist("New");
            string oldFile = Path.Combine(dataPath, "Saves", old.metadata.saveId + ".json");
            // The old save now has null metadata, which makes the menu's listing fail.
            File.WriteAllText(oldFile, "{ \"metadata\": null }");
            BootToMainMenu();
            SaveMenuController menu = UnityEngine.Object.FindObjectOfType<Example.ExampleMainMenuController>().saveMenu;
            var failed = menu.LoadSave<VoSave>();
            Assert.True(RunUntil(() => failed.IsCompleted));
            // The failed listing faults the task but does not leave input disabled.
            Assert.True(failed.IsFaulted);
            Assert.False(GalnefenInput.I.isDisabled);

            File.Delete(oldFile);
            // Once the bad file is gone, the same menu lists the remaining save.
            menu.LoadSave<VoSave>();
            Assert.True(RunUntil(() => Example.Program.FindButton("New") != null));
        }

        [Fact]
        public void SaveMenuDeletesOnlyAfterAConfirmAndLoadsTheChosenSave()
        {
            Persist("Keep");
            VoSave doomed = Persist("Doomed");
            BootToMainMenu();
            Click("Load");
            Assert.True(RunUntil(() => Example.Program.FindButton("Doomed") != null));

            Click("Doomed");
            Click("DeleteSave");
            AlertMenuController alert = Await(GalnefenToolbox.I.GetAlertMenu());
            Assert.True(RunUntil(() => alert.view.isOpen));
            // Answering "No" closes the alert and keeps the save.
            Click("No");
            Assert.True(RunUntil(() => !AlertMenuController.isActive));
            Assert.True(Await(VoSaveSystem.I.DoesLocalSaveExist(doomed)));

            Click("Doomed");
            Click("DeleteSave");
            Assert.True(RunUntil(() => alert.view.isOpen));
            // Answering "Yes" removes the save's button and its file.
            Click("Yes");
            Assert.True(RunUntil(() => Example.Program.FindButton("Doomed") == null));
            Assert.False(Await(VoSaveSystem.I.DoesLocalSaveExist(doomed)));

            SaveMenuController menu = UnityEngine.Object.FindObjectOfType<SaveMenuController>();
            VoSave loaded = null;
            menu.onLoadSave += save => loaded = save;
            Click("Keep");
            Click("LoadSave");
            // Loading raises onLoadSave with the chosen save and then closes the menu.
            Assert.Equal("Keep", loaded?.metadata.name);
            Assert.True(RunUntil(() => menu.view.isClosed));
        }
    }
}
