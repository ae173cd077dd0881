/*
 * Save type holding a SettingsState, with a generated property bag for Unity.Properties.
 */
using Unity.Properties;

namespace Galnefen.SaveSystem {
	/// <summary>
	/// Non-mutually-exclusive settings like audio volumes and gameplay options.
	/// Does not include user-authored data like a name.
	/// </summary>
	[System.Serializable]
	[GeneratePropertyBag]
	public class SettingsSave : VoSave {
		public SettingsState state;
	}
}
