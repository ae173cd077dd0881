/*
 * Stand-in for the Unity engine (not the engine itself): Instantiate's copy. The clone gets the
 * original's serialized fields (public or [SerializeField], not [NonSerialized]); references to
 * objects inside the copied hierarchy point at their copies, and plain [Serializable] values are
 * copied by value. Its components then wake as the engine wakes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                Engine.InvokeMessage(copy, "Awake");
                Engine.InvokeMessage(copy, "OnEnable");
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Engine.Suspend();
            GameObject root;
            try
            {
                root = CloneTree(sourceRoot, map);
                root.name = sourceRoot.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
                }
                root.transform.SetParent(parent, worldPositionStays);
            }
            finally { Engine.Resume(); }
            Engine.Activate(root.transform);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.selfActive = source.selfActive;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            Transform st = source.transform;
            if (st is RectTransform) copy.AddComponentInternal(typeof(RectTransform));
            copy.transform.CopyFrom(st);
            map[st] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                if (c is Behaviour b) ((Behaviour)cc).selfEnabled = b.selfEnabled;
                map[c] = cc;
            }
            foreach (Transform child in st.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true);
        }

        /// <summary>
        /// As the engine's serializer does for a new component: a serialized field of a serializable
        /// class is never null, nor are such fields inside it, down to the serializer's depth limit.
        /// </summary>
        internal static void FillSerializableFields(object target, int depth = 0)
        {
            if (depth > 10) return;
            for (Type t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && f.FieldType.IsClass && f.FieldType != typeof(string)
                        && !typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType.IsDefined(typeof(SerializableAttribute), false)
                        && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object value = f.GetValue(target);
                        if (value == null) f.SetValue(target, value = Activator.CreateInstance(f.FieldType));
                        FillSerializableFields(value, depth + 1);
                    }
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    if (TryCopy(f.GetValue(source), map, depth, out object value)) f.SetValue(target, value);
                }
            }
        }

        static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return true;
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (depth > 10) return false;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array newArray = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopy(array.GetValue(i), map, depth + 1, out object item)) newArray.SetValue(item, i);
                copy = newArray;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList newList = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                    newList.Add(TryCopy(element, map, depth + 1, out object item) ? item : null);
                copy = newList;
                return true;
            }
            // Any other struct is kept as one whole copy, so Object references inside it still
            // point at the originals, and a struct without [Serializable] is copied too, unlike
            // the engine, which serializes only built-in or [Serializable] structs and remaps the
            // references in them.
            if (type.IsValueType) return true;
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return false;
            object instance;
            try { instance = Activator.CreateInstance(type, true); }
            // Like the engine's serializer, a type without a parameterless constructor is made without one.
            catch (MissingMethodException) { instance = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
            // Each field's value is copied on its own, so one [SerializeReference] object reached
            // through two fields becomes two separate copies, where the engine keeps a single
            // shared one.
            CopyFields(value, instance, map, depth + 1);
            copy = instance;
            return true;
        }
    }
}
