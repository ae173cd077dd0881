/*
 * Stand-in for the Unity engine's packages (not the packages themselves): the attributes the
 * scripts carry, the JSON serializer, which hands on to Newtonsoft.Json and, as the engine's
 * serializer does, writes public and [SerializeField] fields, and UnityAsync's Await.Until, which
 * checks its condition once a frame on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine.Scripting
{
    public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Only imported by the scripts; nothing is called on it.</summary>
    public static class Profiler { }
}

namespace UnityEngine.Assertions
{
    /// <summary>Only imported by the scripts; nothing is called on it.</summary>
    public static class Assert { }
}

namespace Unity.Properties
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class GeneratePropertyBagAttribute : Attribute { }
}

namespace Unity.Serialization.Json
{
    public static class JsonSerialization
    {
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.Name.Contains("<")) continue;
                        if (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField))) members.Insert(0, f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented,
        };

        public static string ToJson<T>(T value) => JsonConvert.SerializeObject(value, typeof(T), settings);

        /// <summary>Malformed text is reported as an ArgumentException.</summary>
        public static T FromJson<T>(string json)
        {
            try { return JsonConvert.DeserializeObject<T>(json, settings); }
            catch (JsonException e) { throw new ArgumentException(e.Message, e); }
        }
    }
}

namespace UnityAsync
{
    public static class Await
    {
        /// <summary>Completes on the first frame at which the condition holds.</summary>
        public static async Task Until(Func<bool> condition)
        {
            while (!condition()) await Task.Yield();
        }
    }
}
