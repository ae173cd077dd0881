/*
 * A singleton that is created on first access and pools TextStamp objects. Stamp takes the first
 * stamp that is not alive, or creates a new one, then sets its text and cameras and calls Spawn.
 * The manager's GameObject survives scene loads, and the stamps parented to it survive with it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Galnefen
{
    public class TextStampManager : MonoBehaviour
    {
        private static TextStampManager instance;
        public static TextStampManager I
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("TextStamps").AddComponent<TextStampManager>();
                }
                return instance;
            }
        }

        private List<TextStamp> stamps;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            stamps = new List<TextStamp>();
        }

        public void Stamp(string text, Color color, Vector3 position, TextStampInfo info, Camera worldCam = null, Camera uiCam = null)
        {
            TextStamp ts = GetNextStamp();
            ts.text.text = text;
            // The cameras are set before Spawn because Spawn's first TranslatePos call reads them.
            ts.worldCam = worldCam;
            ts.uiCam = uiCam;
            ts.Spawn(position, color, info);
        }

        private TextStamp GetNextStamp()
        {
            // A linear search that returns the first stamp with isAlive false. The pool only grows
            // and never removes stamps.
            foreach (TextStamp s in stamps)
            {
                if (!s.isAlive)
                {
                    return s;
                }
            }
            // Passing the component types attaches TextStamp and TextMeshPro when the object is
            // constructed.
            GameObject go = new GameObject("Stamp", new System.Type[] { typeof(TextStamp), typeof(TextMeshPro) });
            TextStamp ts = go.GetComponent<TextStamp>();
            stamps.Add(ts);
            ts.text.alignment = TextAlignmentOptions.Center;
            ts.text.enableWordWrapping = false;
            go.transform.SetParent(transform);
            return ts;
        }
    }
}
