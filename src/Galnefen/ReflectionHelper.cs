/*
 * Reads and writes public fields of any object by name through reflection. The typed getters cast
 * what GetValue returns. The value-type getters unbox, so they need the field's exact type; a
 * missing field is logged and gives null or the type's default.
 * GetObject uses as and yields null when the type does not match. GetValue follows dotted keys by
 * recursing through DoesKeyReferenceChild. SetValue does not follow dotted keys, and it logs any
 * failure instead of throwing.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Galnefen
{
    public class ReflectionHelper
    {
        //- SET -//
        public static void SetInt(object obj, string key, int setValue)
        {
            SetValue(obj, key, setValue);
        }
        public static void SetBool(object obj, string key, bool setValue)
        {
            SetValue(obj, key, setValue);
        }
        public static void SetString(object obj, string key, string setValue)
        {
            SetValue(obj, key, setValue);
        }
        public static void SetFloat(object obj, string key, float setValue)
        {
            SetValue(obj, key, setValue);
        }
        public static void SetObject<T>(object obj, string key, T setValue)
        {
            SetValue(obj, key, setValue);
        }
        
        //- GET -//
        public static int GetInt(object obj, string key)
        {
            // Unboxing needs an exact match: an int field works, but a float or long field throws
            // InvalidCastException. A missing field gives the default.
            return (int)(GetValue(obj, key) ?? default(int));
        }
        public static bool GetBool(object obj, string key)
        {
            return (bool)(GetValue(obj, key) ?? default(bool));
        }
        public static string GetString(object obj, string key)
        {
            return (string)GetValue(obj, key);
        }
        public static float GetFloat(object obj, string key)
        {
            return (float)(GetValue(obj, key) ?? default(float));
        }
        public static T GetObject<T>(object obj, string key) where T : class
        {
            // as returns null instead of throwing when the field's value is not a T.
            return GetValue(obj, key) as T;
        }
        
        //- MISC -//
        public static void SetValue(object obj, string key, object setValue)
        {
            Type type = obj.GetType();

            // A missing field makes field null, so SetValue throws NullReferenceException. A value
            // of the wrong type throws ArgumentException. Both are caught and logged, and the
            // object is left unchanged.
            try
            {
                FieldInfo field = type.GetField(key);
                field.SetValue(obj, setValue);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        public static object GetValue(object obj, string key)
        {
            //check for subkey
            if (DoesKeyReferenceChild(obj, key, out object subObj, out string subKey))
            {
                // A first part naming no field, or holding null, gives null as well.
                return subObj != null ? GetValue(subObj, subKey) : null;
            }
            Type type = obj.GetType();
            var field = type.GetField(key);
            if (field == null)
            {
                Debug.LogError("Cannot find key '" + key + "' in " + type.Name);
                return null;
            }
            return field.GetValue(obj);
        }
        private static bool DoesKeyReferenceChild(object obj, string key, out object subObj, out string subKey)
        {
            // Only the first dot matters; everything after it is passed down whole as subKey.
            int indexOfDot = key.IndexOf('.');
            if (indexOfDot == -1)
            {
                subObj = null;
                subKey = null;
                return false;
            }
            string firstKey = "";
            subKey = "";
            try
            {
                firstKey = key.Substring(0, indexOfDot);
                subKey = key.Substring(indexOfDot + 1);
            }
            catch
            {
                Debug.LogError("SaveDictionary: Cannot parse dictionary string '" + key + "'");
            }
            subObj = GetValue(obj, firstKey);
            return true;
        }

        //--- STATICS ---//

        public static T GetCopy<T>(T source) where T : new()
        {
            // Fields are taken from T, not from source's runtime type, so a subclass instance
            // copies into a T; only public ones are included. The copy is shallow: reference-type
            // fields in the copy point to the same objects as in source.
            Type type = typeof(T);
            T copy = new T();
            foreach (FieldInfo field in type.GetFields())
            {
                field.SetValue(copy, field.GetValue(source));
            }
            return copy;
        }

    }
}
