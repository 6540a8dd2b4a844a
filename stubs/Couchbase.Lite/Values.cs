// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Document and value containers. Values are kept as plain data: string, long, double, bool, null,
// Dictionary<string, object?> and List<object?>; a mutable container set into another stays live
// (later changes to it show in its parent) until the document is saved.
using System.Collections;
using Newtonsoft.Json.Linq;

namespace Couchbase.Lite
{
    public class DictionaryObject
    {
        internal readonly Dictionary<string, object?> Data;

        internal DictionaryObject(Dictionary<string, object?> data) => Data = data;

        public bool Contains(string key) => Data.ContainsKey(key);

        public string? GetString(string key) => Data.GetValueOrDefault(key) as string;
        public int GetInt(string key) => (int)Values.ToLong(Data.GetValueOrDefault(key));
        public double GetDouble(string key) => Values.ToDouble(Data.GetValueOrDefault(key));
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
        public MutableDictionaryObject SetBoolean(string key, bool value) => SetValue(key, value);
        public MutableDictionaryObject SetArray(string key, ArrayObject? value) => SetValue(key, value);
        public MutableDictionaryObject SetDictionary(string key, DictionaryObject? value) => SetValue(key, value);
    }

    public class ArrayObject : IEnumerable<object?>
    {
        internal readonly List<object?> Data;

        internal ArrayObject(List<object?> data) => Data = data;

        public int Count => Data.Count;
        public DictionaryObject? GetDictionary(int index) => Values.AsDictionaryObject(Data[index]);

        public MutableArrayObject ToMutable() => new((List<object?>)Values.Plain(Data)!);
        public IEnumerator<object?> GetEnumerator() => Data.Select(Values.Expose).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MutableArrayObject : ArrayObject
    {
        public MutableArrayObject() : base(new List<object?>()) { }
        internal MutableArrayObject(List<object?> data) : base(data) { }

        public MutableArrayObject AddValue(object? value) { Data.Add(Values.Store(value)); return this; }
        public MutableArrayObject AddDictionary(DictionaryObject? value) => AddValue(value);
        public MutableArrayObject SetDictionary(int index, DictionaryObject? value) { Data[index] = Values.Store(value); return this; }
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
        public MutableDocument SetDouble(string key, double value) => SetValue(key, value);
        public MutableDocument SetArray(string key, ArrayObject? value) => SetValue(key, value);
        public MutableDocument SetDictionary(string key, DictionaryObject? value) => SetValue(key, value);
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
                case double or float or decimal: return Convert.ToDouble(v);
                case DictionaryObject dobj: return Plain(dobj.Data);
                case ArrayObject aobj: return Plain(aobj.Data);
                case JValue jv: return Plain(jv.Value);
                case JObject jo: return jo.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JArray ja: return ja.Select(t => Plain(t)).ToList();
                case IDictionary<string, object?> dict: return dict.ToDictionary(kv => kv.Key, kv => Plain(kv.Value));
                case IEnumerable seq: return seq.Cast<object?>().Select(Plain).ToList();
                default: throw new ArgumentException($"Invalid type in object: {v.GetType()}");
            }
        }

        /// What GetValue hands out: containers wrapped, scalars as they are.
        internal static object? Expose(object? v) => v switch
        {
            Dictionary<string, object?> d => new DictionaryObject(d),
            List<object?> l => new ArrayObject(l),
            _ => v
        };

        /// <summary>
        /// A stored plain dictionary comes back wrapped as a MutableDictionaryObject over the same
        /// storage, even from a saved Document, so a getter's result can be cast to mutable and
        /// changed in place; lists get the same treatment from AsArrayObject. In Couchbase Lite, a
        /// Document's GetDictionary and GetArray give immutable DictionaryObject and ArrayObject
        /// values instead.
        /// </summary>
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

        /// The typed getters: true gives 1, a double is rounded to the whole number, anything that
        /// is not a number (text included) gives 0.
        internal static long ToLong(object? v) => v switch
        {
            long l => l,
            double d => double.IsFinite(d) ? (long)Math.Round(d, MidpointRounding.AwayFromZero) : 0,
            bool b => b ? 1 : 0,
            _ => 0
        };

        internal static double ToDouble(object? v) => v switch
        {
            long l => l,
            double d => d,
            bool b => b ? 1 : 0,
            _ => 0
        };
    }
}
