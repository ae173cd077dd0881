/*
 * The folders under persistentDataPath that local saves are kept in: player saves or settings.
 */
namespace Galnefen.SaveSystem {
	public enum SaveLocation { Saves, Settings }
}
