// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Document and value containers. Values are kept as plain data: string, long, double, bool, null,
// Dictionary<string, object?> and List<object?>; a mutable container set into another stays live
// (later changes to it show in its parent) until the document is saved.
using System.Collections;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    public class DictionaryObject
    {
        internal readonly Dictionary<string, object?> Data;

        internal DictionaryObject(Dictionary<string, object?> data) => Data = data;

        public int Count => Data.Count;
        public ICollection<string> Keys => Data.Keys;
        public bool Contains(string key) => Data.ContainsKey(key);
        public object? GetValue(string key) => Values.Expose(Data.GetValueOrDefault(key));
        public string? GetString(string key) => Data.GetValueOrDefault(key) as string;
        public long GetLong(string key) => Values.ToLong(Data.GetValueOrDefault(key));
        public int GetInt(string key) => (int)Values.ToLong(Data.GetValueOrDefault(key));
        public double GetDouble(string key) => Values.ToDouble(Data.GetValueOrDefault(key));
        public float GetFloat(string key) => (float)GetDouble(key);
        public bool GetBoolean(string key) => Values.ToBool(Data.GetValueOrDefault(key));
        public DictionaryObject? GetDictionary(string key) => Values.AsDictionaryObject(Data.GetValueOrDefault(key));
        public ArrayObject? GetArray(string key) => Values.AsArrayObject(Data.GetValueOrDefault(key));
        public Dictionary<string, object?> ToDictionary() => (Dictionary<string, object?>)Values.Plain(Data)!;
        public MutableDictionaryObject ToMutable() => new((Dictionary<string, object?>)Values.Plain(Data)!);
    }

    public class MutableDictionaryObject : DictionaryObject
    {
        public MutableDictionaryObject() : base(new Dictionary<string, object?>()) { }
        internal MutableDictionaryObject(Dictionary<string, object?> data) : base(data) { }

        public MutableDictionaryObject SetValue(string key, object? value) { Data[key] = Values.Store(value); return this; }
        public MutableDictionaryObject SetString(string key, string? value) => SetValue(key, value);
        public MutableDictionaryObject SetInt(string key, int value) => SetValue(key, value);
        public MutableDictionaryObject SetLong(string key, long value) => SetValue(key, value);
        public MutableDictionaryObject SetDouble(string key, double value) => SetValue(key, value);
        public MutableDictionaryObject SetFloat(string key, float value) => SetValue(key, value);
        public MutableDictionaryObject SetBoolean(string key, bool value) => SetValue(key, value);
        public MutableDictionaryObject SetArray(string key, ArrayObject? value) => SetValue(key, value);
        public MutableDictionaryObject SetDictionary(string key, DictionaryObject? value) => SetValue(key, value);
        public MutableDictionaryObject Remove(string key) { Data.Remove(key); return this; }
    }

    public class ArrayObject : IEnumerable<object?>
    {
        internal readonly List<object?> Data;

        internal ArrayObject(List<object?> data) => Data = data;

        public int Count => Data.Count;
        public object? GetValue(int index) => Values.Expose(Data[index]);
        public string? GetString(int index) => Data[index] as string;
        public long GetLong(int index) => Values.ToLong(Data[index]);
        public int GetInt(int index) => (int)Values.ToLong(Data[index]);
        public double GetDouble(int index) => Values.ToDouble(Data[index]);
        public bool GetBoolean(int index) => Values.ToBool(Data[index]);
        public DictionaryObject? GetDictionary(int index) => Values.AsDictionaryObject(Data[index]);
        public ArrayObject? GetArray(int index) => Values.AsArrayObject(Data[index]);
        public List<object?> ToList() => (List<object?>)Values.Plain(Data)!;
        public MutableArrayObject ToMutable() => new((List<object?>)Values.Plain(Data)!);
        public IEnumerator<object?> GetEnumerator() => Data.Select(Values.Expose).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MutableArrayObject : ArrayObject
    {
        public MutableArrayObject() : base(new List<object?>()) { }
        internal MutableArrayObject(List<object?> data) : base(data) { }

        public MutableArrayObject AddValue(object? value) { Data.Add(Values.Store(value)); return this; }
        public MutableArrayObject AddString(string? value) => AddValue(value);
        public MutableArrayObject AddInt(int value) => AddValue(value);
        public MutableArrayObject AddLong(long value) => AddValue(value);
        public MutableArrayObject AddDouble(double value) => AddValue(value);
        public MutableArrayObject AddBoolean(bool value) => AddValue(value);
        public MutableArrayObject AddDictionary(DictionaryObject? value) => AddValue(value);
        public MutableArrayObject AddArray(ArrayObject? value) => AddValue(value);
        public MutableArrayObject SetValue(int index, object? value) { Data[index] = Values.Store(value); return this; }
        public MutableArrayObject SetString(int index, string? value) => SetValue(index, value);
        public MutableArrayObject SetDictionary(int index, DictionaryObject? value) => SetValue(index, value);
        public MutableArrayObject SetArray(int index, ArrayObject? value) => SetValue(index, value);
        public MutableArrayObject RemoveAt(int index) { Data.RemoveAt(index); return this; }
    }

    public class Document : DictionaryObject
    {
        public string Id { get; }
        internal long Sequence { get; set; }

        internal Document(string id, Dictionary<string, object?> data) : base(data) => Id = id;

        public new MutableDocument ToMutable() => new(Id, (Dictionary<string, object?>)Values.Plain(Data)!);
    }

    public class MutableDocument : Document
    {
        public MutableDocument() : this(Guid.NewGuid().ToString("N")) { }
        public MutableDocument(string id) : base(id, new Dictionary<string, object?>()) { }
        internal MutableDocument(string id, Dictionary<string, object?> data) : base(id, data) { }

        public MutableDocument SetValue(string key, object? value) { Data[key] = Values.Store(value); return this; }
        public MutableDocument SetString(string key, string? value) => SetValue(key, value);
        public MutableDocument SetInt(string key, int value) => SetValue(key, value);
        public MutableDocument SetLong(string key, long value) => SetValue(key, value);
        public MutableDocument SetDouble(string key, double value) => SetValue(key, value);
        public MutableDocument SetFloat(string key, float value) => SetValue(key, value);
        public MutableDocument SetBoolean(string key, bool value) => SetValue(key, value);
        public MutableDocument SetArray(string key, ArrayObject? value) => SetValue(key, value);
        public MutableDocument SetDictionary(string key, DictionaryObject? value) => SetValue(key, value);
        public MutableDocument Remove(string key) { Data.Remove(key); return this; }
    }

    /// <summary>Conversions between caller values and the plain stored form.</summary>
    internal static class Values
    {
        /// What a setter keeps: live mutable containers as they are, anything else as plain data.
        internal static object? Store(object? v) => v is MutableDictionaryObject or MutableArrayObject ? v : Plain(v);

        /// Deep copy into plain data (a double stays a double, whole or not).
        internal static object? Plain(object? v)
        {
            switch (v)
            {
                case null: return null;
                case string or bool or long: return v;
                case int or short or byte or sbyte or ushort or uint: return Convert.ToInt64(v);
                case ulong u: return u <= long.MaxValue ? (long)u : (double)u;
                case double or float or decimal:
                    return Convert.ToDouble(v);
                case char c: return c.ToString();
                case DateTime dt: return dt.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dto: return dto.ToString("o", CultureInfo.InvariantCulture);
                case Enum e: return e.ToString();
                case Guid g: return g.ToString();
                case DictionaryObject dobj: return Plain(dobj.Data);
                case ArrayObject aobj: return Plain(aobj.Data);
                case JValue jv: return Plain(jv.Value);
                case JObject jo: return jo.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JArray ja: return ja.Select(t => Plain(t)).ToList();
                case IDictionary<string, object?> dict: return dict.ToDictionary(kv => kv.Key, kv => Plain(kv.Value));
                case IDictionary idict:
                    var r = new Dictionary<string, object?>();
                    foreach (DictionaryEntry e in idict) r[e.Key.ToString()!] = Plain(e.Value);
                    return r;
                case IEnumerable seq: return seq.Cast<object?>().Select(Plain).ToList();
                default: return v.ToString();
            }
        }

        /// What GetValue hands out: containers wrapped, scalars as they are.
        internal static object? Expose(object? v) => v switch
        {
            Dictionary<string, object?> d => new DictionaryObject(d),
            List<object?> l => new ArrayObject(l),
            _ => v
        };

        internal static DictionaryObject? AsDictionaryObject(object? v) => v switch
        {
            DictionaryObject d => d,
            Dictionary<string, object?> d => new MutableDictionaryObject(d),
            _ => null
        };

        internal static ArrayObject? AsArrayObject(object? v) => v switch
        {
            ArrayObject a => a,
            List<object?> l => new MutableArrayObject(l),
            _ => null
        };

        internal static long ToLong(object? v) => v switch
        {
            long l => l,
            double d => double.IsFinite(d) ? (long)d : 0,
            bool b => b ? 1 : 0,
            string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => (long)d,
            _ => 0
        };

        internal static double ToDouble(object? v) => v switch
        {
            long l => l,
            double d => d,
            bool b => b ? 1 : 0,
            string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => d,
            _ => 0
        };

        internal static bool ToBool(object? v) => v switch
        {
            bool b => b,
            long l => l != 0,
            double d => d != 0,
            _ => false
        };
    }
}
