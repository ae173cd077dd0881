/*
 * Stores key and replacement string pairs as a ScriptableObject asset that can be created from the
 * editor's asset menu; the pairs sit in a serialized array.
 */
using UnityEngine;

namespace Galnefen
{
    [System.Serializable]
    public class StringReplacement
    {
        public string key;
        public string replacement;

        public StringReplacement()
        {

        }

        public StringReplacement(string key, string replacement)
        {
            this.key = key;
            this.replacement = replacement;
        }
    }

    [CreateAssetMenu(menuName = "Galnefen/String Replacement Table")]
    public class StringReplacementData : ScriptableObject
    {
        public StringReplacement[] replacements;
    }
}
