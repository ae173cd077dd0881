/*
 * Stores game saves and player settings as one JSON file per save, under
 * Application.persistentDataPath in a Saves or Settings folder chosen by SaveLocation. A save must
 * go through UpdateSaveMetadata first, which stamps the time and versions and builds the save id
 * (a GUID plus an optional sanitized name) that becomes the file name; PersistSaveLocally then
 * serializes it with Unity Serialization and writes it. Lookups list the file names in the folder
 * as save ids, then read and parse each one through GetLocalSave. That method turns file errors
 * into SaveDoesNotExistException and parse errors into MalformattedSaveException, and the list and
 * name lookups log and skip those saves. The settings helpers share one static instance reached
 * through I, and every disk access goes through small private wrappers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading.Tasks;
using Unity.Serialization.Json;

namespace Galnefen.SaveSystem
{
	/// <summary>
	/// A class used for saving and loading game state to disk. Designed for desktop platforms only.
	/// </summary>
	public class VoSaveSystem : IDisposable
	{
		/// <summary>
		/// Written into each save's metadata by UpdateSaveMetadata, so a loaded save records which
		/// save format produced it.
		/// </summary>
		private readonly int SAVE_SYSTEM_VERSION = 2;
		/// <summary>
		/// Matches runs of whitespace, so GetSanitizedSaveName turns "a   b" into "a-b" with one
		/// hyphen per run.
		/// </summary>
		private readonly Regex whitespaceRegex = new Regex(@"\s+");
		/// <summary>
		/// Matches any character that is not an ASCII letter, digit or hyphen; these are stripped
		/// so a save name can be part of a file name.
		/// </summary>
		private readonly Regex alphanumericAndHyphensRegex = new Regex(@"[^A-Za-z0-9-]");

		private static VoSaveSystem instance = null;
		/// <summary>
		/// Lazily created shared instance. In play mode it is owned by a GameObject that is kept
		/// across scene loads, and whose component disposes it when destroyed. Dispose then clears
		/// this field, so the next access builds a fresh instance. Outside play mode a plain
		/// instance is made and nothing disposes it.
		/// </summary>
		public static VoSaveSystem I
		{
			get
			{
				if (instance == null)
				{
					if(Application.isPlaying)
					{
						var go = new GameObject("VoSaveSystem");
						// AddComponent runs Awake at once on the new active object, so saveSystem
						// is already set when it is read here.
						instance = go.AddComponent<VoSaveSystemComponent>().saveSystem;
						UnityEngine.Object.DontDestroyOnLoad(go);
					}
					else
					{
						instance = new VoSaveSystem();
					}
				}

				return instance;
			}
		}

		public VoSaveSystem()
		{
			Initialize();
		}

		private void Initialize()
		{

		}

		private void Deinitialize()
		{

		}

		public void Dispose()
		{
			instance = null;
			Deinitialize();
		}

		#region Public API
		// CHECKS
		/// <summary>
		/// Returns true if a save with the given save id exists locally.
		/// </summary>
		public async Task<bool> DoesLocalSaveExist(string saveId, SaveLocation saveLocation = SaveLocation.Saves)
		{
			// A null id checks for the file no-save-id.json, because GetLocalSaveFilePath
			// substitutes that name.
			var filePath = GetLocalSaveFilePath(saveId, saveLocation);
			return await DoesFileExist(filePath);
		}

		/// <summary>
		/// Returns true if a save already exists locally.
		/// </summary>
		public async Task<bool> DoesLocalSaveExist(VoSave save, SaveLocation saveLocation = SaveLocation.Saves)
		{
			return await DoesLocalSaveExist(save.metadata.saveId, saveLocation);
		}

		// GET
		/// <summary>
		/// Gets a the specified save by save id locally, returning null if it could not be found.
		/// </summary>
		public async Task<T> GetLocalSave<T>(string saveId, SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			if (saveId == null)
			{
				throw new InvalidSaveIdException("null is not a valid save id");
			}

			// A missing file or folder throws SaveDoesNotExistException below instead of returning
			// null; other IO errors such as UnauthorizedAccessException pass through unchanged.
			string filePath = GetLocalSaveFilePath(saveId, saveLocation);

			try
			{
				var fileContents = await ReadFile(filePath);

				// Parse failures that the serializer reports as ArgumentException or
				// MissingMethodException are rethrown below as MalformattedSaveException, and so
				// is a null result.
				var save = JsonSerialization.FromJson<T>(fileContents);
				if (save == null) 
				{
					throw new MalformattedSaveException($"Could not parse save \"{ filePath }\"; it may contain invalid JSON or may not match the save object's format");
				}

				return save;
			}
			catch (ArgumentException)
			{
				// The JSON Parser will do it's best to skip over unknown types and return what it can, otherwise it will throw these exceptions
				throw new MalformattedSaveException($"Could not parse save \"{ filePath }\"; it may contain invalid JSON or may not match the save object's format");
			}
			catch (MissingMethodException)
			{
				// The JSON Parser will do it's best to skip over unknown types and return what it can, otherwise it will throw these exceptions
				throw new MalformattedSaveException($"Could not parse save \"{ filePath }\"; it may contain invalid JSON or may not match the save object's format");
			}
			catch (DirectoryNotFoundException) 
			{
				throw new SaveDoesNotExistException($"Could not find save directory along path to save \"{ filePath }\"");
			}
			catch (FileNotFoundException) 
			{
				throw new SaveDoesNotExistException($"Could not find save \"{ filePath }\"");
			}
			
		}

		/// <summary>
		/// Gets the specifed save by the save's id, returning null if it could not be found. Useful for updating older saves.
		/// </summary>
		public async Task<T> GetLocalSave<T>(T save, SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			return await GetLocalSave<T>(save.metadata.saveId, saveLocation);
		}

		/// <summary>
		/// Gets all locally saved saves of the given type. Silently ignores saves that fail to load.
		/// </summary>
		public async Task<List<T>> GetAllLocalSaves<T>(SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			List<T> saves = new List<T>();

			// Each file in the folder is loaded in turn, and any that fails to read or parse is
			// logged and left out, so the list can be shorter than the file count. A file not
			// ending in .json yields an id whose .json path does not exist, so it is skipped the
			// same way.
			foreach (string id in await GetAllLocalSaveIds(saveLocation))
			{
				try
				{ 
					var save = await GetLocalSave<T>(id, saveLocation);
					saves.Add(save);
				}
				catch (MalformattedSaveException e)
				{
					Debug.LogWarning(e.Message);
				}
				catch (SaveDoesNotExistException e)
				{
					Debug.LogWarning(e.Message);
				}
				catch (UnauthorizedAccessException e)
				{
					Debug.LogWarning(e.Message);
				}
			}

			return saves;
		}

		/// <summary>
		/// Gets the locally saved save, of the given type, with the most recent save-time. Will return null if no saves of this type exist. Silently ignores saves that fail to load.
		/// </summary>
		public async Task<T> GetMostRecentLocalSave<T>(SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			List<T> saves = await GetAllLocalSaves<T>(saveLocation);

			if(saves.Count == 0) 
			{
				return null;
			}

			// Compares the UTC tick counts set by UpdateSaveMetadata; if two saves share the
			// latest value, First returns the one the directory listed first.
			long maxTime = saves.Max(save => save.metadata.numericDatetime);

			return saves.First(save => save.metadata.numericDatetime == maxTime);
		}

		// CHECKS
		/// <summary>
		/// Returns true if a save with the given save name exists locally.
		/// </summary>
		public async Task<bool> DoesLocalSaveExistWithName(string saveName, SaveLocation saveLocation = SaveLocation.Saves)
		{
			// Loads as the base VoSave type and only tests whether the result is non-null.
			return await GetLocalSaveWithName<VoSave>(saveName, saveLocation) != null;
		}

		/// <summary>
		/// Returns true if a save with the given save name exists locally.
		/// </summary>
		public async Task<bool> DoesLocalSaveExistWithName(VoSave save, SaveLocation saveLocation = SaveLocation.Saves)
		{
			return await GetLocalSaveWithName<VoSave>(save, saveLocation) != null;
		}

		// GET
		/// <summary>
		/// Gets the first locally saved save, of the given type, with the given name, or null if none exist. Silently ignores saves that fail to load.
		/// </summary>
		public async Task<T> GetLocalSaveWithName<T>(string saveName, SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			if(saveName == null) 
			{
				return null;
			}

			// Save ids end with the sanitized name, so EndsWith cheaply filters the files before
			// each candidate is parsed and its stored name compared. Example: "My Save 1"
			// sanitizes to my-save-1 and matches an id of 32 hex digits followed by -my-save-1. A
			// name that sanitizes to an empty string matches every id, so then every save is
			// loaded and compared.
			string sanitizedName = GetSanitizedSaveName(saveName);

			foreach(string id in await GetAllLocalSaveIds(saveLocation))
			{
				if (id.EndsWith(sanitizedName))
				{
					try 
					{
						var save = await GetLocalSave<T>(id, saveLocation);

						// The exact comparison is needed because different names can give the same
						// suffix: "My Save" and "my-save!" both sanitize to my-save.
						if (save.metadata.name == saveName)
						{
							return save;
						}
					}
					catch (MalformattedSaveException e)
					{
						Debug.LogWarning(e.Message);
					}
					catch (SaveDoesNotExistException e)
					{
						Debug.LogWarning(e.Message);
					}
					catch (UnauthorizedAccessException e)
					{
						Debug.LogWarning(e.Message);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the first locally saved save with the same name as the given save, or null if none exist. Silently ignores saves that fail to load.
		/// </summary>
		public async Task<T> GetLocalSaveWithName<T>(T save, SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			return await GetLocalSaveWithName<T>(save.metadata.name, saveLocation);
		}

		// DELETE
		/// <summary>
		/// Deletes the local save with the specified save id, if such a save exists.
		/// </summary>
		public async Task DeleteLocalSave(string saveId, SaveLocation saveLocation = SaveLocation.Saves)
		{
			// File.Delete does nothing when the file is missing, and a missing folder is caught
			// below, so deleting an absent save has no effect.
			var filePath = GetLocalSaveFilePath(saveId, saveLocation);
			try
			{
				await DeleteFile(filePath);
			}
			catch (DirectoryNotFoundException)
			{}
		}

		/// <summary>
		/// Deletes the local save with the same id of the specific save, if such a save exists.
		/// </summary>
		public async Task DeleteLocalSave(VoSave save, SaveLocation saveLocation = SaveLocation.Saves)
		{
			await DeleteLocalSave(save.metadata.saveId, saveLocation);
		}

		// UPDATE
		/// <summary>
		/// Updates an unsaved save's metadata before making local persistence sensical. Must be called before calling PersistSaveLocally.
		/// </summary>
		public void UpdateSaveMetadata(VoSave save, VoSave saveToOverwrite = null)
		{
			// Update metadata for save system and application version
			save.metadata.saveSystemVersion = SAVE_SYSTEM_VERSION;
			// DateTime.Now is converted to UTC so the numericDatetime ticks compare correctly
			// across time zones; the same instant is also stored as an invariant-culture string.
			var utcNow = TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now);
			save.metadata.datetime = utcNow.ToString(CultureInfo.InvariantCulture);
			save.metadata.numericDatetime = utcNow.Ticks;
			// Blank names and localization keys become null, so no hyphen suffix is added to the
			// save id below.
			if(save.metadata.name != null && save.metadata.name.Trim().Length == 0) 
			{
				save.metadata.name = null;
			}
			if (save.metadata.nameLocalizationKey != null && save.metadata.nameLocalizationKey.Trim().Length == 0)
			{
				save.metadata.nameLocalizationKey = null;
			}
			save.metadata.buildVersion = BuildData.I.buildVersion;
			save.metadata.appVersion = Application.version;

			// Generate saveId
			save.metadata.saveId = GenerateGuid();
			if (save.metadata.name != null)
			{
				var sanitizedName = GetSanitizedSaveName(save.metadata.name);
				if (sanitizedName.Length > 0)
				{
					// Example: the name "Level 2" gives an id of a new GUID followed by -level-2.
					// The GUID is new on every call, so each persisted save goes to a new file
					// even when it overwrites another save. The old file has to be deleted
					// separately, as SaveSettings does.
					save.metadata.saveId += "-" + sanitizedName;
				}
			}

			// Generate overwrite, lineage, and version ids
			if (saveToOverwrite != null)
			{
				// Recache version number
				if (saveToOverwrite.metadata.overwriteId == null || saveToOverwrite.metadata.overwriteId.Trim().Length == 0)
				{
					save.metadata.overwriteId = null;
				}
				else
				{
					save.metadata.overwriteId = saveToOverwrite.metadata.overwriteId;
				}

				// The count continues from the larger of the two counts; for example, a new save
				// at 0 that overwrites one at 4 gets 5.
				save.metadata.saveCount = Mathf.Max(save.metadata.saveCount, saveToOverwrite.metadata.saveCount) + 1;
			}
			else
			{
				// With no save to overwrite, the save starts its own overwrite chain and its count
				// rises by one.
				save.metadata.overwriteId = GenerateGuid();
				save.metadata.saveCount++;
			}
			

			// Covers the branch above where the overwritten save had a blank overwrite id, so
			// every save leaves this method with one.
			if (save.metadata.overwriteId == null)
			{
				save.metadata.overwriteId = GenerateGuid();
			}

			// An existing lineage id is kept, so a save that is loaded and saved again stays in
			// its lineage; only a save without one gets a new id.
			if (save.metadata.lineageId == null)
			{
				save.metadata.lineageId = GenerateGuid();
			}
		}

		/// <summary>
		/// Persists the given save object to disk. The save object must already call UpdateSaveMetadata before being persisted. Will overwrite any existing saves with the same save id. 
		/// /// <param name="save">The save object to persist to disk.</param>
		/// /// <returns></returns>
		/// <exception cref="DirectoryNotFoundException>Thrown if the save file's path was invalid.</exception>
		/// <exception cref="UnauthorizedAccessException>Thrown if the save file's path was invalid.</exception>
		/// </summary>
		public async Task PersistSaveLocally<T>(T save, SaveLocation saveLocation = SaveLocation.Saves) where T : VoSave, new()
		{
			// Stops a save from being persisted before UpdateSaveMetadata has given it an id.
			if (save.metadata.saveId == null)
			{
				throw new InvalidSaveIdException("null is not a valid save id; make sure to call UpdateSaveMetadata on new saves first");
			}

			var filePath = GetLocalSaveFilePath(save, saveLocation);
			string directoryPath = Path.GetDirectoryName(filePath);

			// The folder is created on the first write, since lookups treat a missing folder as
			// holding no saves.
			if(!await DoesDirectoryExist(directoryPath))
			{
				await CreateDirectory(directoryPath);
			}

			var fileContents = JsonSerialization.ToJson(save);

			// SaveFile opens the file without append, so an existing file with this save id is
			// replaced.
			await SaveFile(filePath, fileContents);
		}
		#endregion

		#region Private API
		/// <summary>
		/// Gets all save ids that exist locally.
		/// </summary>
		private async Task<List<string>> GetAllLocalSaveIds(SaveLocation saveLocation = SaveLocation.Saves)
		{
			// A missing folder gives an empty list instead of an error; the catch also covers the
			// folder disappearing between the check and the listing.
			try
			{
				List<string> saveIds = new List<string>();
				var path = GetSaveDirectoryPath(saveLocation);

				if(await DoesDirectoryExist(path))
				{
					foreach (string filePath in await GetAllFilePathsInDirectory(path))
					{
						// Every file becomes an id by dropping its extension, whatever that
						// extension is.
						saveIds.Add(GetSaveIdFromFilePath(filePath));
					}
				}

				return saveIds;
			}
			catch (DirectoryNotFoundException)
			{
				return new List<string>();
			}
		}

		private string GetSaveDirectoryPath(SaveLocation saveLocation)
		{
			var savePath = GetSaveFolder(saveLocation);
			// Paths are joined with forward slashes, giving for example
			// persistentDataPath/Settings/id.json.
			return Application.persistentDataPath + "/" + savePath;
		}

		private string GetLocalSaveFilePath(string saveId, SaveLocation saveLocation = SaveLocation.Saves)
		{
			return GetSaveDirectoryPath(saveLocation) + "/" + (saveId ?? "no-save-id") + ".json";
		}

		private string GetLocalSaveFilePath(VoSave save, SaveLocation saveLocation = SaveLocation.Saves)
		{
			return GetLocalSaveFilePath(save.metadata.saveId, saveLocation);
		}

		private string GetSaveIdFromFilePath(string filePath)
		{
			return Path.GetFileNameWithoutExtension(filePath);
		}

		private string GetSanitizedSaveName(string saveName)
		{
			// Example: "  Level  2: Boss! " is trimmed and becomes Level-2:-Boss!, then
			// Level-2-Boss, and finally level-2-boss. The cleaned name is cut to 32 characters.
			string nameWithHyphens = whitespaceRegex.Replace(saveName.Trim(), "-"); // Convert all whitespace to hyphens
			string nameCleaned = alphanumericAndHyphensRegex.Replace(nameWithHyphens, ""); // Remove all invalid characters

			if(nameCleaned.Length > 32)
			{
				nameCleaned = nameCleaned.Substring(0, 32);
			}

			nameCleaned = nameCleaned.Trim(new[]{'-'});

			return nameCleaned.ToLower(); // Lower case for sorting consistency
		}

		private string GetSaveFolder(SaveLocation saveLocation)
		{
			switch (saveLocation)
			{
				case SaveLocation.Saves:
					return "Saves";
				case SaveLocation.Settings:
					return "Settings";
				default:
					// An unrecognized location maps to an empty folder name, so its files resolve
					// directly under persistentDataPath.
					Debug.LogWarning($"Unrecognized Save Location: {saveLocation}");
					return "";
			}
		}

		private string GenerateGuid()
		{
			return System.Guid.NewGuid().ToString("N");
		}
		#endregion

		#region Platform File/Directory Access
		/// <summary>
		/// These wrappers are async in signature only: their bodies never await, so the work runs
		/// on the calling thread and each returned Task is already complete.
		/// </summary>
		private async Task<bool> DoesFileExist(string filePath)
		{
			return File.Exists(filePath);
		}

		private async Task<string> ReadFile(string filePath)
		{
			using (StreamReader reader = new StreamReader(filePath))
			{
				return reader.ReadToEnd();
			}
		}

		private async Task SaveFile(string filePath, string fileContents)
		{
			using (var writer = new StreamWriter(filePath, false))
			{
				// WriteLine adds a trailing newline after the JSON.
				writer.WriteLine(fileContents);
			}
		}

		private async Task DeleteFile(string filePath)
		{
			File.Delete(filePath);
		}

		private async Task<bool> DoesDirectoryExist(string path)
		{
			return Directory.Exists(path);
		}

		private async Task CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		private async Task<string[]> GetAllFilePathsInDirectory(string path)
		{
			return Directory.GetFiles(path);
		}

		private async Task DeleteDirectory(string path, bool recursive = false)
		{
			Directory.Delete(path, recursive);
		}
		#endregion

		#region Settings Specific Functions:
		/// <summary>
		/// Stores settings as a single save named Settings in the Settings folder, working through
		/// the shared instance I. With dryRun the metadata is still updated and the save is
		/// returned, but nothing is written or deleted.
		/// </summary>
		public async Task<SettingsSave> SaveSettings(SettingsState state, bool dryRun = false)
		{
			Debug.Log("Saving settings...");

			var save = new SettingsSave
			{
				state = state,
				metadata = { 
					name = "Settings" 
				}
			};

			// Load previous settings to cache save counts and potentially delete them
			var saveToOverwrite = await I.GetLocalSaveWithName<SettingsSave>(save.metadata.name, SaveLocation.Settings); // inefficient, but fine given how small this specific save data is. Would never do this for saves, but it works here.
			// Passing the previous settings save carries its overwrite id and save count on into
			// the new save.
			I.UpdateSaveMetadata(save, saveToOverwrite);

			if(!dryRun)
			{
				// The new file is written before the old one is deleted, so a failed write leaves
				// the previous settings on disk.
				await I.PersistSaveLocally(save, SaveLocation.Settings);

				// Clean up old settings file
				if(saveToOverwrite != null)
				{
					await I.DeleteLocalSave(saveToOverwrite, SaveLocation.Settings);
				}
			}

			Debug.Log($"Saved to \"{save.metadata.saveId}\"!");
			return save;
		}

		/// <summary>
		/// Attempts to load game settings saved locally. Defaults to null.
		/// </summary>
		/// <returns>The game settings if they exist, null otherwise.</returns>
		public async Task<SettingsState> LoadSettings()
		{
			var save = await I.GetLocalSaveWithName<SettingsSave>("Settings", SaveLocation.Settings); // inefficient, but fine given how small this specific save data is. Would never do this for saves, but it works here.

			if(save != null)
			{
				Debug.Log("Loaded " + save.metadata.saveId);
			}

			// Returns null when no readable save named Settings exists in the Settings folder.
			return save != null ? save.state : null;
		}
		#endregion

		// A Behaviour so that we can clean up the Save System correctly when playing standalone game builds
		private class VoSaveSystemComponent : MonoBehaviour
		{
			public VoSaveSystem saveSystem;

			void Awake()
			{
				saveSystem = new VoSaveSystem();
			}

			void OnDestroy()
			{
				// Disposing here clears the static instance when the owning GameObject is
				// destroyed, such as when the application quits.
				saveSystem.Dispose();
			}
		}
	}
}
