// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Function calls and aggregates used by the project's queries.
using System.Globalization;

namespace Couchbase.Lite.Query
{
    internal sealed class Call : Expr
    {
        public readonly string Name; public readonly List<Expr> Args; public readonly bool Star;

        public static readonly HashSet<string> Aggregates = new() { "COUNT", "SUM", "MIN" };
        /// <summary>
        /// Only these nine names are accepted, and any other name throws here. Couchbase Lite's
        /// SQL++ also has functions such as AVG, MAX and UPPER, which this stub does not know.
        /// </summary>
        private static readonly HashSet<string> Known = new()
        {
            "COUNT", "SUM", "MIN", "LOWER", "TONUMBER", "ARRAY_COUNT", "ARRAY_MAX", "MATCH", "RANK"
        };

        public Call(string name, List<Expr> args, bool star = false)
        {
            Name = name.ToUpperInvariant(); Args = args; Star = star;
            if (!Known.Contains(Name)) throw new CouchbaseLiteException($"Unknown function '{name}'");
        }

        public bool IsAggregate => Aggregates.Contains(Name);
        public override IEnumerable<Expr> Children => Args;

        public override object? Eval(Ctx c)
        {
            if (IsAggregate) return Aggregate(c);
            if (Name is "MATCH" or "RANK") return Fts.Eval(this, c);
            var a = Args[0].Eval(c);
            if (a is Missing) return Missing.Value;

            switch (Name)
            {
                case "TONUMBER":
                    return a switch
                    {
                        long or double => a,
                        string s when long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) => n,
                        string s when double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => V.Number(d),
                        _ => null
                    };
                case "ARRAY_COUNT":
                    return a is List<object?> l ? (long)l.Count(v => v is not null) : null;
                case "ARRAY_MAX":
                    var vals = (a as List<object?>)?.Where(v => v is not null).ToList();
                    return vals == null || vals.Count == 0 ? null : vals.Aggregate((p, q) => V.Compare(q, p) > 0 ? q : p);
                default: // LOWER
                    return a is string lower ? lower.ToLowerInvariant() : null;
            }
        }

        private object? Aggregate(Ctx c)
        {
            var rows = c.Group ?? throw new CouchbaseLiteException($"Aggregate {Name}() used outside an aggregate query");
            if (Star) return (long)rows.Count;
            var vals = rows.Select(r => Args[0].Eval(new Ctx { Env = c.Env, Row = r, Locals = c.Locals }))
                .Where(v => v is not null and not Missing).ToList();
            switch (Name)
            {
                case "COUNT": return (long)vals.Count;
                case "MIN": return vals.Count == 0 ? null : vals.Aggregate((p, q) => V.Compare(q, p) < 0 ? q : p);
            }
            var nums = vals.Where(V.IsNum).ToList();
            if (nums.Count == 0) return null;
            if (nums.All(n => n is long)) return nums.Sum(n => (long)n!);
            return V.Number(nums.Sum(V.Num));
        }
    }
}
