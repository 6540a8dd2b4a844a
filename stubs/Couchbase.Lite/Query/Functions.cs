// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Function calls and aggregates used by the project's queries.
using System.Globalization;

namespace Couchbase.Lite.Query
{
    internal sealed class Call : Expr
    {
        public readonly string Name; public readonly List<Expr> Args; public readonly bool Distinct, Star;

        public static readonly HashSet<string> Aggregates = new() { "COUNT", "SUM", "AVG", "MIN", "MAX" };
        private static readonly HashSet<string> Known = new()
        {
            "COUNT", "SUM", "AVG", "MIN", "MAX", "ROUND", "ABS", "FLOOR", "CEIL", "LENGTH", "LOWER", "UPPER",
            "TRIM", "LTRIM", "RTRIM", "CONTAINS", "REPLACE", "POSITION", "SUBSTR", "TOSTRING", "TONUMBER",
            "TOBOOLEAN", "ARRAY_COUNT", "ARRAY_MAX", "ARRAY_MIN", "ARRAY_SUM", "ARRAY_AVG", "ARRAY_LENGTH",
            "ARRAY_CONTAINS", "IFMISSING", "IFNULL", "IFMISSINGORNULL", "MATCH", "RANK", "TRUNC", "GREATEST", "LEAST",
            "ISNUMBER", "ISSTRING", "ISARRAY", "ISOBJECT", "ISBOOLEAN", "TYPE", "CONCAT"
        };

        public Call(string name, List<Expr> args, bool distinct = false, bool star = false)
        {
            Name = name.ToUpperInvariant(); Args = args; Distinct = distinct; Star = star;
            if (!Known.Contains(Name)) throw new CouchbaseLiteException($"Unknown function '{name}'");
        }

        public bool IsAggregate => Aggregates.Contains(Name);
        public override IEnumerable<Expr> Children => Args;

        public override object? Eval(Ctx c)
        {
            if (IsAggregate) return Aggregate(c);
            if (Name is "MATCH" or "RANK") return Fts.Eval(this, c);
            var a = Args.Select(x => x.Eval(c)).ToList();
            object? A(int i) => i < a.Count ? a[i] : Missing.Value;

            switch (Name)
            {
                case "IFMISSING": return a.FirstOrDefault(v => v is not Missing, null);
                case "IFNULL": return a.FirstOrDefault(v => v is not null, null) is var r && r is Missing ? null : a.FirstOrDefault(v => v is not null);
                case "IFMISSINGORNULL": return a.FirstOrDefault(v => v is not null and not Missing);
                case "TOSTRING": return A(0) is Missing ? Missing.Value : A(0) is null ? null : V.ToStr(A(0));
                case "TONUMBER":
                    return A(0) switch
                    {
                        Missing m => m,
                        long or double => A(0),
                        bool b => b ? 1L : 0L,
                        string s when long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) => n,
                        string s when double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => V.Number(d),
                        _ => null
                    };
                case "TOBOOLEAN": return A(0) is Missing ? Missing.Value : A(0) is null ? null : V.Truthy(A(0));
                case "ISNUMBER": return V.IsNum(A(0));
                case "ISSTRING": return A(0) is string;
                case "ISARRAY": return A(0) is List<object?>;
                case "ISOBJECT": return A(0) is Dictionary<string, object?>;
                case "ISBOOLEAN": return A(0) is bool;
                case "TYPE": return A(0) switch { Missing => "missing", null => "null", bool => "boolean", long or double => "number", string => "string", List<object?> => "array", _ => "object" };
            }

            if (a.Any(v => v is Missing)) return Missing.Value;
            if (a.Any(v => v is null)) return null;

            switch (Name)
            {
                case "ROUND":
                case "TRUNC":
                    if (!V.IsNum(A(0))) return null;
                    var digits = a.Count > 1 && V.IsNum(a[1]) ? (int)V.Num(a[1]) : 0;
                    var f = Math.Pow(10, digits);
                    var x = V.Num(A(0)) * f;
                    return V.Number((Name == "ROUND" ? Math.Round(x, MidpointRounding.AwayFromZero) : Math.Truncate(x)) / f);
                case "ABS": return V.IsNum(A(0)) ? V.Number(Math.Abs(V.Num(A(0)))) : null;
                case "FLOOR": return V.IsNum(A(0)) ? V.Number(Math.Floor(V.Num(A(0)))) : null;
                case "CEIL": return V.IsNum(A(0)) ? V.Number(Math.Ceiling(V.Num(A(0)))) : null;
                case "GREATEST": return a.Where(V.IsNum).Select(V.Num).DefaultIfEmpty(double.NaN).Max() is var g && double.IsNaN(g) ? null : V.Number(g);
                case "LEAST": return a.Where(V.IsNum).Select(V.Num).DefaultIfEmpty(double.NaN).Min() is var m && double.IsNaN(m) ? null : V.Number(m);
                case "LENGTH": return A(0) is string s0 ? (long)s0.Length : null;
                case "CONCAT": return a.All(v => v is string) ? string.Concat(a.Cast<string>()) : null;
            }

            if (Name.StartsWith("ARRAY_"))
            {
                if (A(0) is not List<object?> list) return null;
                var nums = list.Where(V.IsNum).Select(V.Num).ToList();
                var vals = list.Where(v => v is not null).ToList();
                return Name switch
                {
                    "ARRAY_COUNT" => (long)vals.Count,
                    "ARRAY_LENGTH" => (long)list.Count,
                    "ARRAY_MAX" => vals.Count == 0 ? null : vals.Aggregate((p, q) => V.Compare(q, p) > 0 ? q : p),
                    "ARRAY_MIN" => vals.Count == 0 ? null : vals.Aggregate((p, q) => V.Compare(q, p) < 0 ? q : p),
                    "ARRAY_SUM" => V.Number(nums.Sum()),
                    "ARRAY_AVG" => nums.Count == 0 ? null : V.Number(nums.Average()),
                    "ARRAY_CONTAINS" => list.Any(v => V.TypeRank(v) == V.TypeRank(A(1)) && V.Compare(v, A(1)) == 0),
                    _ => null
                };
            }

            // string functions
            if (A(0) is not string str) return null;
            switch (Name)
            {
                case "LOWER": return str.ToLowerInvariant();
                case "UPPER": return str.ToUpperInvariant();
                case "TRIM": return a.Count > 1 && A(1) is string t1 ? str.Trim(t1.ToCharArray()) : str.Trim();
                case "LTRIM": return a.Count > 1 && A(1) is string t2 ? str.TrimStart(t2.ToCharArray()) : str.TrimStart();
                case "RTRIM": return a.Count > 1 && A(1) is string t3 ? str.TrimEnd(t3.ToCharArray()) : str.TrimEnd();
                case "CONTAINS": return A(1) is string sub ? str.Contains(sub, StringComparison.Ordinal) : null;
                case "POSITION": return A(1) is string sub2 ? (long)str.IndexOf(sub2, StringComparison.Ordinal) : null;
                case "REPLACE":
                    if (A(1) is not string from || A(2) is not string to) return null;
                    if (from.Length == 0) return str;
                    if (a.Count > 3 && V.IsNum(A(3)))
                    {
                        var n = (int)V.Num(A(3)); var res = str; var pos = 0;
                        while (n-- > 0 && (pos = res.IndexOf(from, pos, StringComparison.Ordinal)) >= 0)
                        { res = res[..pos] + to + res[(pos + from.Length)..]; pos += to.Length; }
                        return res;
                    }
                    return str.Replace(from, to, StringComparison.Ordinal);
                case "SUBSTR":
                    if (!V.IsNum(A(1))) return null;
                    var start = (int)V.Num(A(1));
                    if (start < 0) start += str.Length;
                    if (start < 0 || start > str.Length) return null;
                    var len = a.Count > 2 && V.IsNum(A(2)) ? (int)V.Num(A(2)) : str.Length - start;
                    if (len < 0) return null;
                    return str.Substring(start, Math.Min(len, str.Length - start));
            }
            return null;
        }

        private object? Aggregate(Ctx c)
        {
            var rows = c.Group ?? throw new CouchbaseLiteException($"Aggregate {Name}() used outside an aggregate query");
            if (Star) return (long)rows.Count;
            var vals = rows.Select(r => Args[0].Eval(new Ctx { Env = c.Env, Row = r, Locals = c.Locals }))
                .Where(v => v is not null and not Missing).ToList();
            if (Distinct) vals = vals.GroupBy(V.Key).Select(g => g.First()).ToList();
            switch (Name)
            {
                case "COUNT": return (long)vals.Count;
                case "MIN": return vals.Count == 0 ? null : vals.Aggregate((p, q) => V.Compare(q, p) < 0 ? q : p);
                case "MAX": return vals.Count == 0 ? null : vals.Aggregate((p, q) => V.Compare(q, p) > 0 ? q : p);
            }
            var nums = vals.Where(V.IsNum).ToList();
            if (nums.Count == 0) return null;
            if (Name == "SUM" && nums.All(n => n is long)) return nums.Sum(n => (long)n!);
            return Name == "SUM" ? V.Number(nums.Sum(V.Num)) : V.Number(nums.Average(V.Num));
        }
    }
}
