/*
 * A base for state objects that are saved and loaded as JSON with Unity.Serialization, and that
 * also inherit by-name field access. The non-generic FromJson lets callers that hold only a
 * runtime Type reach the generic loader through reflection.
 */
using System;
using Unity.Serialization.Json;
using UnityEngine;

namespace Galnefen
{
    [Serializable]
    public class SerializableState : ReflectionAccessible
    {
        //-- METHODS --//

        public string ToJson()
        {
            return JsonSerialization.ToJson(this);
        }

        //--- STATICS ---//

        public static SerializableState FromJson(string jsonString, Type stateType)
        {
            // The lookup for one string parameter matches FromJson<T>(string) and not this
            // two-parameter overload. stateType must derive from SerializableState and have a
            // parameterless constructor, or MakeGenericMethod throws.
            return typeof(SerializableState).GetMethod("FromJson", new Type[] { typeof(string) }).MakeGenericMethod(stateType).Invoke(null, new object[] { jsonString }) as SerializableState;
        }

        public static T FromJson<T>(string jsonString) where T : SerializableState, new()
        {
            // Null or empty input yields a fresh default state. A parse failure is logged and
            // returns null.
            if (string.IsNullOrEmpty(jsonString))
            {
                return new T();
            }
            try
            {
                return JsonSerialization.FromJson<T>(jsonString);
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Tried to deserialize SerializableState, but failed.\n{0}", e));
                return default;
            }
        }
    }

}
