// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Query AST and expression evaluation with SQL++ semantics (MISSING, NULL, collation).
using System.Globalization;
using System.Text;

namespace Couchbase.Lite.Query
{
    /// <summary>The SQL++ MISSING value (a path that leads nowhere). Never stored in documents.</summary>
    internal sealed class Missing
    {
        public static readonly Missing Value = new();
        public override string ToString() => "MISSING";
    }

    internal sealed record Projection(Expr? E, string? Alias, string? StarOf); // StarOf: "" = *, "x" = x.*
    internal sealed record FromItem(string Collection, string Alias);
    internal sealed record JoinItem(FromItem Source, Expr On, bool Left);
    internal sealed record UnnestItem(Expr Source, string Alias);
    internal sealed record OrderItem(Expr E, bool Desc);

    internal sealed class SelectStmt
    {
        public bool Distinct, Raw;
        public List<Projection> Projections = new();
        public FromItem From = new("_", "_");
        public List<object> Joins = new(); // JoinItem or UnnestItem, in written order
        public Expr? Where, Having, Limit, Offset;
        public List<Expr>? GroupBy;
        public List<OrderItem>? OrderBy;
    }

    /// <summary>One row while a query runs: the bound aliases and the document ids behind them.</summary>
    internal sealed class Row
    {
        public readonly Dictionary<string, object?> Vars;
        public readonly Dictionary<string, string> Ids;
        public Row(Dictionary<string, object?> vars, Dictionary<string, string> ids) { Vars = vars; Ids = ids; }
        public Row With(string alias, object? value, string? id = null)
        {
            var r = new Row(new(Vars), id == null ? Ids : new(Ids));
            r.Vars[alias] = value;
            if (id != null) r.Ids[alias] = id;
            return r;
        }
    }

    internal sealed class Ctx
    {
        public required Env Env;
        public required Row Row;
        public List<Row>? Group;                       // set while evaluating an aggregate query
        public Dictionary<string, object?>? Locals;   // ANY/EVERY variables, SELECT aliases in ORDER BY

        public Ctx WithLocal(string name, object? value)
        {
            var l = Locals == null ? new Dictionary<string, object?>() : new Dictionary<string, object?>(Locals);
            l[name] = value;
            return new Ctx { Env = Env, Row = Row, Group = Group, Locals = l };
        }
        public Ctx ForRow(Row row) => new() { Env = Env, Row = row, Locals = Locals };
    }

    internal sealed class Env
    {
        public required Collection Collection;
        public required Parameters Parameters;
        public required string PrimaryAlias;
        public readonly Dictionary<string, Fts.Index> FtsCache = new();
    }

    internal abstract class Expr : IExpression
    {
        public abstract object? Eval(Ctx c);

        /// Child expressions, for finding aggregates.
        public virtual IEnumerable<Expr> Children => Array.Empty<Expr>();

        public static Expr PropertyPath(string path)
        {
            var parts = path.Split('.');
            Expr e = new Ident(parts[0], Unqualified: true);
            foreach (var p in parts.Skip(1)) e = new Field(e, p);
            return e;
        }

        /// The column name SQL++ gives an unaliased expression: the last path step, else none.
        public static string? ColumnName(Expr e) => e switch
        {
            Ident i => i.Name,
            Field f => f.Name,
            _ => null
        };

        public IExpression EqualTo(IExpression e) => new Binary("=", this, (Expr)e);
        public IExpression And(IExpression e) => new AndExpr(this, (Expr)e);
        public IExpression Or(IExpression e) => new OrExpr(this, (Expr)e);
    }

    internal sealed class Literal : Expr
    {
        public readonly object? V;
        public Literal(object? v) => V = v;
        public override object? Eval(Ctx c) => V;
    }

    internal sealed class Param : Expr
    {
        public readonly string Name;
        public Param(string name) => Name = name;
        public override object? Eval(Ctx c) =>
            c.Env.Parameters.Values.TryGetValue(Name, out var v) ? v : Missing.Value;
    }

    /// <summary>A bare name: a local variable, a FROM/JOIN/UNNEST alias, or else a property of the FROM document.</summary>
    internal sealed class Ident : Expr
    {
        public readonly string Name;
        public readonly bool Unqualified; // from Expression.Property: always a document property
        public Ident(string name, bool Unqualified = false) { Name = name; this.Unqualified = Unqualified; }
        public override object? Eval(Ctx c)
        {
            if (!Unqualified)
            {
                if (c.Locals != null && c.Locals.TryGetValue(Name, out var l)) return l;
                if (c.Row.Vars.TryGetValue(Name, out var v)) return v;
            }
            return c.Row.Vars.GetValueOrDefault(c.Env.PrimaryAlias) is Dictionary<string, object?> doc && doc.TryGetValue(Name, out var f)
                ? f : Missing.Value;
        }
    }

    internal sealed class Field : Expr
    {
        public readonly Expr Target; public readonly string Name;
        public Field(Expr target, string name) { Target = target; Name = name; }
        public override IEnumerable<Expr> Children => new[] { Target };
        public override object? Eval(Ctx c) => Target.Eval(c) switch
        {
            Dictionary<string, object?> d => d.TryGetValue(Name, out var v) ? v : Missing.Value,
            null => null,
            _ => Missing.Value
        };
    }

    /// <summary>META() or META(alias): an object with the document id.</summary>
    internal sealed class MetaRef : Expr
    {
        public readonly string? Alias;
        public MetaRef(string? alias) => Alias = alias;
        public override object? Eval(Ctx c) =>
            c.Row.Ids.TryGetValue(Alias ?? c.Env.PrimaryAlias, out var id)
                ? new Dictionary<string, object?> { ["id"] = id } : Missing.Value;
    }

    internal sealed class Not : Expr
    {
        public readonly Expr E;
        public Not(Expr e) => E = e;
        public override IEnumerable<Expr> Children => new[] { E };
        public override object? Eval(Ctx c)
        {
            var v = E.Eval(c);
            return v is null or Missing ? v : !V.Truthy(v);
        }
    }

    internal sealed class AndExpr : Expr
    {
        public readonly Expr L, R;
        public AndExpr(Expr l, Expr r) { L = l; R = r; }
        public override IEnumerable<Expr> Children => new[] { L, R };
        public override object? Eval(Ctx c)
        {
            var a = L.Eval(c);
            if (a is not null and not Missing && !V.Truthy(a)) return false;
            var b = R.Eval(c);
            if (b is not null and not Missing && !V.Truthy(b)) return false;
            if (a is Missing || b is Missing) return Missing.Value;
            if (a is null || b is null) return null;
            return true;
        }
    }

    internal sealed class OrExpr : Expr
    {
        public readonly Expr L, R;
        public OrExpr(Expr l, Expr r) { L = l; R = r; }
        public override IEnumerable<Expr> Children => new[] { L, R };
        public override object? Eval(Ctx c)
        {
            var a = L.Eval(c);
            if (a is not null and not Missing && V.Truthy(a)) return true;
            var b = R.Eval(c);
            if (b is not null and not Missing && V.Truthy(b)) return true;
            if (a is null || b is null) return null;
            if (a is Missing || b is Missing) return Missing.Value;
            return false;
        }
    }

    internal sealed class Binary : Expr
    {
        public readonly string Op; public readonly Expr L, R;
        public Binary(string op, Expr l, Expr r) { Op = op; L = l; R = r; }
        public override IEnumerable<Expr> Children => new[] { L, R };
        public override object? Eval(Ctx c)
        {
            var a = L.Eval(c); var b = R.Eval(c);
            if (a is Missing || b is Missing) return Missing.Value;
            if (a is null || b is null) return null;
            if (Op == "*")
                return !V.IsNum(a) || !V.IsNum(b) ? null : a is long la && b is long lb ? la * lb : V.Number(V.Num(a) * V.Num(b));
            // comparisons: only values of the same kind compare; others are false (NULL for = / !=
            // would also be falsy, so false is fine).
            if (V.TypeRank(a) != V.TypeRank(b)) return Op is "!=" or "<>";
            var cmp = V.Compare(a, b);
            return Op switch
            {
                "=" or "==" => cmp == 0,
                "!=" or "<>" => cmp != 0,
                "<" => cmp < 0,
                "<=" => cmp <= 0,
                ">" => cmp > 0,
                _ => cmp >= 0
            };
        }
    }

    internal sealed class Between : Expr
    {
        public readonly Expr E, Lo, Hi;
        public Between(Expr e, Expr lo, Expr hi) { E = e; Lo = lo; Hi = hi; }
        public override IEnumerable<Expr> Children => new[] { E, Lo, Hi };
        public override object? Eval(Ctx c) => new AndExpr(new Binary(">=", E, Lo), new Binary("<=", E, Hi)).Eval(c);
    }

    internal sealed class InExpr : Expr
    {
        public readonly Expr E, List;
        public InExpr(Expr e, Expr list) { E = e; List = list; }
        public override IEnumerable<Expr> Children => new[] { E, List };
        public override object? Eval(Ctx c)
        {
            var v = E.Eval(c); var l = List.Eval(c);
            if (v is Missing || l is Missing) return Missing.Value;
            if (v is null || l is not List<object?> items) return null;
            return items.Any(x => x is not null && V.TypeRank(x) == V.TypeRank(v) && V.Compare(x, v) == 0);
        }
    }

    /// <summary>ANY var IN array SATISFIES cond END.</summary>
    internal sealed class Quantified : Expr
    {
        public readonly string Var; public readonly Expr Source, Cond;
        public Quantified(string var, Expr source, Expr cond) { Var = var; Source = source; Cond = cond; }
        public override IEnumerable<Expr> Children => new[] { Source, Cond };
        public override object? Eval(Ctx c)
        {
            var src = Source.Eval(c);
            if (src is Missing) return Missing.Value;
            if (src is not List<object?> items) return null;
            bool Sat(object? x) { var r = Cond.Eval(c.WithLocal(Var, x)); return r is bool b ? b : r is not null and not Missing && V.Truthy(r); }
            return items.Any(Sat);
        }
    }

    internal sealed class ArrayLit : Expr
    {
        public readonly List<Expr> Items;
        public ArrayLit(List<Expr> items) => Items = items;
        public override IEnumerable<Expr> Children => Items;
        public override object? Eval(Ctx c) => Items.Select(i => i.Eval(c)).Select(v => v is Missing ? null : v).ToList();
    }

    /// <summary>Value helpers: numbers, truthiness and SQL++ collation.</summary>
    internal static class V
    {
        public static bool IsNum(object? v) => v is long or double;
        public static double Num(object? v) => v is long l ? l : v is double d ? d : double.NaN;

        /// A computed double stays a double, as a stored one does; NaN and infinities are NULL.
        public static object? Number(double d) => double.IsNaN(d) || double.IsInfinity(d) ? null : d;

        public static bool Truthy(object? v) => v switch
        {
            null or Missing => false,
            bool b => b,
            long l => l != 0,
            double d => d != 0 && !double.IsNaN(d),
            string s => s.Length > 0,
            List<object?> l => l.Count > 0,
            Dictionary<string, object?> o => o.Count > 0,
            _ => true
        };

        /// missing < null < false < true < numbers < strings < arrays < objects
        public static int TypeRank(object? v) => v switch
        {
            Missing => 0,
            null => 1,
            bool => 2,
            long or double => 4,
            string => 5,
            List<object?> => 6,
            _ => 7
        };

        public static int Compare(object? a, object? b)
        {
            int ra = TypeRank(a), rb = TypeRank(b);
            if (ra != rb) return ra.CompareTo(rb);
            switch (a)
            {
                case bool x: return x.CompareTo((bool)b!);
                case long x when b is long y: return x.CompareTo(y);
                case long or double: return Num(a).CompareTo(Num(b));
                case string x: return string.CompareOrdinal(x, (string)b!) switch { < 0 => -1, > 0 => 1, _ => 0 };
                case List<object?> x:
                    var y2 = (List<object?>)b!;
                    for (var i = 0; i < Math.Min(x.Count, y2.Count); i++)
                    {
                        var c = Compare(x[i], y2[i]);
                        if (c != 0) return c;
                    }
                    return x.Count.CompareTo(y2.Count);
                case Dictionary<string, object?> x:
                    var yd = (Dictionary<string, object?>)b!;
                    if (x.Count != yd.Count) return x.Count.CompareTo(yd.Count);
                    foreach (var k in x.Keys.Union(yd.Keys).OrderBy(k => k, StringComparer.Ordinal))
                    {
                        var c = Compare(x.TryGetValue(k, out var xv) ? xv : Missing.Value, yd.TryGetValue(k, out var yv) ? yv : Missing.Value);
                        if (c != 0) return c;
                    }
                    return 0;
            }
            return 0;
        }

        /// Key for DISTINCT / GROUP BY / COUNT(DISTINCT).
        public static string Key(object? v)
        {
            var sb = new StringBuilder();
            void W(object? x)
            {
                switch (x)
                {
                    case Missing: sb.Append('M'); break;
                    case null: sb.Append('N'); break;
                    case bool b: sb.Append(b ? 'T' : 'F'); break;
                    case long or double: sb.Append('#').Append(Num(x).ToString("R", CultureInfo.InvariantCulture)).Append(';'); break;
                    case string s: sb.Append('"').Append(s.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"'); break;
                    case List<object?> l: sb.Append('['); foreach (var i in l) { W(i); sb.Append(','); } sb.Append(']'); break;
                    case Dictionary<string, object?> d:
                        sb.Append('{');
                        foreach (var k in d.Keys.OrderBy(k => k, StringComparer.Ordinal)) { W(k); sb.Append(':'); W(d[k]); sb.Append(','); }
                        sb.Append('}');
                        break;
                }
            }
            W(v);
            return sb.ToString();
        }
    }
}
