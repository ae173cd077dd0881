/*
 * Supplies build version text from a BuildData asset loaded from Resources on every access of I.
 */
using UnityEngine;

namespace Galnefen
{
    public class BuildData : ScriptableObject
    {
        public static BuildData I
        {
            get
            {
                var data = Resources.Load<BuildData>("BuildData");

                // Not being built via script
                if(data == null)
                {
                    // Without that asset, a fresh unsaved instance is created, with placeholder
                    // text that tells editor apart from player.
                    data = ScriptableObject.CreateInstance<BuildData>();
                    
                    if(Application.isEditor)
                    {
                        data.buildVersion = "Running-In-Editor";
                    }
                    else
                    {
                        data.buildVersion = "Failed-To-Load-Version";
                    }
                }

                return data;
            }
        }

        public string buildVersion = "No-Assigned-Version";
    }
}
