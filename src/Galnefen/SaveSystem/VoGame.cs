/*
 * Identifies the game a save belongs to in its metadata; it holds no data yet.
 */
namespace Galnefen.SaveSystem {
	[System.Serializable]
	public class VoGame {
	}
}
