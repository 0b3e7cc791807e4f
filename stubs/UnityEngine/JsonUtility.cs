// Stand-in for the engine (UnityEngine.JsonUtility): writes and reads public and [SerializeField]
// fields as the engine does (enums as numbers, lists and arrays, nested serializable types).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });

        public static T FromJson<T>(string json)
        {
            object o = typeof(T).IsValueType ? default(T) : Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, o);
            return (T)o;
        }

        public static void FromJsonOverwrite(string json, object target)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (string.IsNullOrEmpty(json)) return;
            JsonNode node;
            try { node = JsonNode.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
            if (node is not JsonObject o) throw new ArgumentException("JSON must be an object");
            Fill(o, target);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (var c = t; c != null && c != typeof(object); c = c.BaseType)
                foreach (var f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Object.Serialized(f)) yield return f;
        }

        static JsonNode Write(object v, Type t)
        {
            // A null field of a class or list type is written as JSON null. Unity's serializer has
            // no null for these: it writes an empty array for a list and an object of default
            // values for a class.
            if (v == null) return t == typeof(string) ? JsonValue.Create("") : null;
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
            if (t == typeof(string)) return JsonValue.Create((string)v);
            if (t == typeof(bool)) return JsonValue.Create((bool)v);
            if (t == typeof(float)) return JsonValue.Create((float)v);
            if (t == typeof(double)) return JsonValue.Create((double)v);
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            if (v is IList list)
            {
                var a = new JsonArray();
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                foreach (var e in list) a.Add(Write(e, et));
                return a;
            }
            var o = new JsonObject();
            foreach (var f in Fields(t)) o[f.Name] = Write(f.GetValue(v), f.FieldType);
            return o;
        }

        static void Fill(JsonObject o, object target)
        {
            foreach (var f in Fields(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var n))
                    f.SetValue(target, Read(n, f.FieldType, f.GetValue(target)));
        }

        static object Read(JsonNode n, Type t, object current)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            try
            {
                if (t.IsEnum) return Enum.ToObject(t, n.GetValue<long>());
                if (t == typeof(string)) return n.GetValue<string>();
                if (t == typeof(bool)) return n.GetValue<bool>();
                if (t.IsPrimitive) return Convert.ChangeType(n.GetValue<double>(), t, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidOperationException or FormatException or OverflowException)
            {
                throw new ArgumentException("JSON value of the wrong type for " + t.Name, e);
            }
            if (typeof(IList).IsAssignableFrom(t))
            {
                if (n is not JsonArray a) throw new ArgumentException("JSON array expected for " + t.Name);
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var e in a) items.Add(Read(e, et, null));
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in items) l.Add(e);
                return l;
            }
            if (n is not JsonObject o) throw new ArgumentException("JSON object expected for " + t.Name);
            var target = current ?? Activator.CreateInstance(t, true);
            Fill(o, target);
            return target;
        }
    }
}
