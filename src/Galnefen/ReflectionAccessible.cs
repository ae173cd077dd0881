/*
 * A base class that lets subclasses read and write their own public fields by name. Each typed
 * call passes this to ReflectionHelper. Getters therefore accept dotted paths that reach into
 * nested fields. Setters treat the whole key as one field name.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Galnefen
{
    public class ReflectionAccessible
    {
        //- SET -//
        public void SetInt(string key, int setValue)
        {
            ReflectionHelper.SetInt(this, key, setValue);
        }
        public void SetBool(string key, bool setValue)
        {
            ReflectionHelper.SetBool(this, key, setValue);
        }
        public void SetString(string key, string setValue)
        {
            ReflectionHelper.SetString(this, key, setValue);
        }
        public void SetFloat(string key, float setValue)
        {
            ReflectionHelper.SetFloat(this, key, setValue);
        }
        public void SetObject<T>(string key, T setValue)
        {
            ReflectionHelper.SetObject(this, key, setValue);
        }
        //- GET -//
        public int GetInt(string key)
        {
            return ReflectionHelper.GetInt(this, key);
        }
        public bool GetBool(string key)
        {
            return ReflectionHelper.GetBool(this, key);
        }
        public string GetString(string key)
        {
            return ReflectionHelper.GetString(this, key);
        }
        public float GetFloat(string key)
        {
            return ReflectionHelper.GetFloat(this, key);
        }
        public T GetObject<T>(string key) where T : class
        {
            return ReflectionHelper.GetObject<T>(this, key);
        }

        //- MISC -//
        public object GetValue(string key)
        {
            return ReflectionHelper.GetValue(this, key);
        }
        public T GetCopy<T>() where T : class, new()
        {
            // The copy is a new T whose public fields are copied one by one from this object.
            return ReflectionHelper.GetCopy(this as T);
        }
        public List<string> GetAllObjectKeys<T>()
        {
            List<string> keys = new List<string>();
            // GetFields with no binding flags returns public fields only, both instance and
            // static.
            foreach (FieldInfo field in GetType().GetFields())
            {
                // For example, with T as Component, a field typed Transform matches. With T as
                // object, every field matches.
                if (typeof(T).IsAssignableFrom(field.FieldType))
                {
                    keys.Add(field.Name);
                }
            }
            return keys;
        }
    }
}
