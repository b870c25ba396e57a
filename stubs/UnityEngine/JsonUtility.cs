// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of an object's serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj, obj.GetType());
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        // Like Unity, engine objects (ScriptableObject, MonoBehaviour) can only be overwritten, not created here.
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            using (JsonDocument doc = JsonDocument.Parse(json))
                Populate(doc.RootElement, objectToOverwrite);
        }

        // Public or [SerializeField] instance fields, base class first; engine base classes contribute none.
        static List<FieldInfo> Fields(Type t)
        {
            var all = new List<FieldInfo>();
            for (; t != null && t != typeof(object) && !(typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
            {
                var own = new List<FieldInfo>();
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Supported(f.FieldType, true))
                        own.Add(f);
                all.InsertRange(0, own);
            }
            return all;
        }

        static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static bool Supported(Type t, bool allowList)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            Type e = ElementType(t);
            if (e != null) return allowList && (!t.IsArray || t.GetArrayRank() == 1) && Supported(e, false);
            // Fields that reference engine objects are left out here, while Unity writes the
            // instance ID of the referenced object.
            return !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.IsAbstract
                && (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static void Write(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsFinite(d)) { if (v is float f) w.WriteNumberValue(f); else w.WriteNumberValue(d); }
                else w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
            }
            else if (t.IsPrimitive || t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (ElementType(t) is Type e)
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IList)v) Write(w, item, e);
                w.WriteEndArray();
            }
            else
            {
                if (v == null) v = Activator.CreateInstance(t, true);
                w.WriteStartObject();
                foreach (FieldInfo f in Fields(t))
                {
                    w.WritePropertyName(f.Name);
                    Write(w, f.GetValue(v), f.FieldType);
                }
                w.WriteEndObject();
            }
        }

        static void Populate(JsonElement json, object obj)
        {
            if (json.ValueKind != JsonValueKind.Object) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                bool found = json.TryGetProperty(f.Name, out JsonElement v);
                foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                    if (!found) found = json.TryGetProperty(old.oldName, out v);
                if (found) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
            }
        }

        static object Read(JsonElement json, Type t, object existing)
        {
            JsonValueKind k = json.ValueKind;
            if (t == typeof(string)) return k == JsonValueKind.String ? json.GetString() : k == JsonValueKind.Null ? "" : json.GetRawText();
            if (t == typeof(bool)) return k == JsonValueKind.True || (k == JsonValueKind.Number && json.GetDouble() != 0);
            if (t.IsEnum)
                return k == JsonValueKind.String ? Enum.Parse(t, json.GetString(), true) : Enum.ToObject(t, k == JsonValueKind.Number ? json.GetInt64() : 0);
            if (t.IsPrimitive)
            {
                double d = k == JsonValueKind.String ? double.Parse(json.GetString(), CultureInfo.InvariantCulture) : k == JsonValueKind.Number ? json.GetDouble() : 0;
                return Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
            }
            if (ElementType(t) is Type e)
            {
                var items = new List<object>();
                if (k == JsonValueKind.Array) foreach (JsonElement item in json.EnumerateArray()) items.Add(Read(item, e, null));
                IList list = t.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                    if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
                return list;
            }
            object obj = existing ?? Activator.CreateInstance(t, true);
            Populate(json, obj);
            return obj;
        }
    }
}
