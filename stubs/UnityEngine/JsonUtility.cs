// Stand-in for UnityEngine.JsonUtility, with Unity's rules: public and [SerializeField] fields only ([NonSerialized],
// static, private and property members skipped), enums as ints, nested [Serializable] classes, lists and arrays, no
// dictionaries; null strings written as ""; objects made without a constructor when they have no parameterless one.
// Reading and writing are done with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                    WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = type.IsValueType ? Activator.CreateInstance(type) : Create(type);
            return Overwrite(json, obj);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { if (!string.IsNullOrEmpty(json)) Overwrite(json, objectToOverwrite); }

        static object Overwrite(string json, object target)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message, ex); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadFields(doc.RootElement, target, 0);
            }
            return target;
        }

        static object Create(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Fields holding a UnityEngine.Object are left out of both writing and reading here,
            // whereas Unity's JsonUtility writes such a reference as an object carrying its
            // instance ID.
            foreach (var f in Engine.AllFields(type))
                if (Engine.IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType) && IsSupported(f.FieldType)) yield return f;
        }

        static bool IsSupported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSupported(t.GetElementType()) && !t.GetElementType().IsArray;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSupported(t.GetGenericArguments()[0]);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            return (t.IsValueType && t.Assembly == typeof(Engine).Assembly) || (t.IsSerializable && (t.IsClass || t.IsValueType) && !(t.Namespace ?? "").StartsWith("System"));
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type == typeof(float)) { WriteFloat(w, (float)value); return; }
            if (type == typeof(double)) { w.WriteNumberValue((double)value); return; }
            if (type == typeof(long)) { w.WriteNumberValue((long)value); return; }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
            if (type == typeof(char)) { w.WriteNumberValue((char)value); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                if (value != null) foreach (var item in (IEnumerable)value) WriteValue(w, item, element, depth);
                w.WriteEndArray();
                return;
            }
            if (value == null)
            {
                if (depth > 10) { w.WriteNullValue(); return; }
                value = Create(type);
            }
            if (depth > 10) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, value, depth);
        }

        static void WriteFloat(Utf8JsonWriter w, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) { w.WriteNumberValue(0); return; }
            w.WriteRawValue(f.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        static void ReadFields(JsonElement e, object target, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                JsonElement v;
                if (!e.TryGetProperty(f.Name, out v)) continue;
                var current = f.GetValue(target);
                f.SetValue(target, ReadValue(v, f.FieldType, current, depth + 1));
            }
        }

        static object ReadValue(JsonElement v, Type type, object current, int depth)
        {
            try
            {
                if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
                if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
                if (type.IsEnum) return Enum.ToObject(type, v.GetInt64());
                if (type == typeof(float)) return (float)v.GetDouble();
                if (type == typeof(double)) return v.GetDouble();
                if (type == typeof(ulong)) return v.GetUInt64();
                if (type.IsPrimitive) return Convert.ChangeType(v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out long l) ? l : (long)v.GetDouble(), type);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException || ex is OverflowException) { return current; }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var item in v.EnumerateArray()) items.Add(ReadValue(item, element, null, depth));
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object) return current;
            var obj = current ?? (type.IsValueType ? Activator.CreateInstance(type) : Create(type));
            ReadFields(v, obj, depth);
            return obj;
        }
    }
}
