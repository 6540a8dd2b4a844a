// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Runs a parsed SELECT over a snapshot of the collection:
// FROM -> JOIN/UNNEST -> WHERE -> GROUP BY/aggregates -> HAVING -> SELECT -> DISTINCT -> ORDER BY -> OFFSET/LIMIT.
//
// Row shapes: "alias.*" gives {alias: document}; "*" gives {alias: value} for every FROM/JOIN/UNNEST
// alias; a path gives its last step as the column name ("e.name" -> "name", "META().id" -> "id");
// "expr AS x" gives x; other expressions give "$1", "$2", ... . A MISSING value leaves its column out.
namespace Couchbase.Lite.Query
{
    internal static class Engine
    {
        public static List<Result> Run(Collection collection, SelectStmt s, Parameters parameters)
        {
            var env = new Env { Collection = collection, Parameters = parameters, PrimaryAlias = s.From.Alias };
            // Every query scans the whole snapshot in memory, including a pass over all documents
            // for each JOIN, and uses no value index. Couchbase Lite instead runs queries through
            // its SQLite-based engine, where indexes can serve WHERE and JOIN conditions.
            var docs = collection.Snapshot();
            Ctx C(Row r) => new() { Env = env, Row = r };

            // WHERE conjuncts that only look at the FROM document are applied before joins.
            var aliases = new HashSet<string> { s.From.Alias };
            foreach (var j in s.Joins) aliases.Add(j is JoinItem ji ? ji.Source.Alias : ((UnnestItem)j).Alias);
            var whereParts = Conjuncts(s.Where).ToList();
            var early = s.Joins.Count == 0 ? whereParts : whereParts.Where(p => OnlyUses(p, s.From.Alias, aliases, primary: true)).ToList();
            var late = whereParts.Except(early).ToList();

            var rows = new List<Row>();
            foreach (var (id, body) in docs)
            {
                var r = new Row(new() { [s.From.Alias] = body }, new() { [s.From.Alias] = id });
                if (early.All(p => True(p.Eval(C(r))))) rows.Add(r);
            }

            foreach (var j in s.Joins)
            {
                var next = new List<Row>();
                if (j is JoinItem join)
                {
                    var a = join.Source.Alias;
                    // ON conjuncts that only look at the joined document pick the candidates once.
                    var parts = Conjuncts(join.On).ToList();
                    var own = parts.Where(p => OnlyUses(p, a, aliases, primary: false)).ToList();
                    var rest = parts.Except(own).ToList();
                    var candidates = new List<(string Id, Dictionary<string, object?> Body)>();
                    foreach (var d in docs)
                    {
                        var probe = new Row(new() { [a] = d.Body }, new() { [a] = d.Id });
                        if (own.All(p => True(p.Eval(C(probe))))) candidates.Add(d);
                    }
                    foreach (var r in rows)
                    {
                        var hit = false;
                        foreach (var d in candidates)
                        {
                            var jr = r.With(a, d.Body, d.Id);
                            if (rest.All(p => True(p.Eval(C(jr))))) { next.Add(jr); hit = true; }
                        }
                        if (!hit && join.Left) next.Add(r); // alias stays unbound: its paths are MISSING
                    }
                }
                else
                {
                    var u = (UnnestItem)j;
                    foreach (var r in rows)
                    {
                        if (u.Source.Eval(C(r)) is List<object?> items)
                            foreach (var item in items) next.Add(r.With(u.Alias, item));
                    }
                }
                rows = next;
            }

            if (late.Count > 0) rows = rows.Where(r => late.All(p => True(p.Eval(C(r))))).ToList();

            // ---- aggregation ----
            var aggregate = s.GroupBy != null
                || s.Projections.Any(p => p.E != null && HasAggregate(p.E))
                || s.Having != null && HasAggregate(s.Having)
                || s.OrderBy != null && s.OrderBy.Any(o => HasAggregate(o.E));

            var units = new List<Ctx>(); // one context per output row before projection
            if (!aggregate) units.AddRange(rows.Select(C));
            else if (s.GroupBy == null)
                units.Add(new Ctx { Env = env, Row = rows.FirstOrDefault() ?? new Row(new(), new()), Group = rows });
            else
                foreach (var g in rows.GroupBy(r => string.Join("|", s.GroupBy.Select(e => V.Key(e.Eval(C(r)))))))
                    units.Add(new Ctx { Env = env, Row = g.First(), Group = g.ToList() });

            if (s.Having != null) units = units.Where(c => True(s.Having.Eval(c))).ToList();

            // ---- projection and sort keys ----
            var output = new List<(List<string> Keys, List<object?> Values, object?[] Sort)>();
            foreach (var c in units)
            {
                var keys = new List<string>(); var values = new List<object?>();
                foreach (var p in s.Projections)
                {
                    if (p.StarOf == "")
                    {
                        foreach (var a in c.Row.Vars.Keys.Where(k => !k.StartsWith('$'))) { keys.Add(a); values.Add(c.Row.Vars[a]); }
                    }
                    else if (p.StarOf != null)
                    {
                        keys.Add(p.StarOf);
                        values.Add(c.Row.Vars.TryGetValue(p.StarOf, out var v) ? v : Missing.Value);
                    }
                    else
                    {
                        keys.Add(p.Alias ?? "$" + (keys.Count + 1));
                        values.Add(p.E!.Eval(c));
                    }
                }
                object?[] sort = Array.Empty<object?>();
                if (s.OrderBy != null)
                {
                    var oc = c;
                    for (var i = 0; i < keys.Count; i++) if (!keys[i].StartsWith('$')) oc = oc.WithLocal(keys[i], values[i]);
                    // a SELECT alias must not hide the FROM alias of the same name
                    oc = oc.Locals == null ? oc : new Ctx { Env = env, Row = c.Row, Group = c.Group, Locals = oc.Locals.Where(kv => !aliases.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value) };
                    sort = s.OrderBy.Select(o => o.E.Eval(oc)).ToArray();
                }
                output.Add((keys, values, sort));
            }

            if (s.Distinct)
                output = output.GroupBy(o => string.Join("|", o.Values.Select(V.Key))).Select(g => g.First()).ToList();

            if (s.OrderBy != null)
            {
                var order = s.OrderBy;
                output = output.OrderBy(o => o, Comparer<(List<string> Keys, List<object?> Values, object?[] Sort)>.Create((x, y) =>
                {
                    for (var i = 0; i < order.Count; i++)
                    {
                        var cmp = V.Compare(x.Sort[i], y.Sort[i]);
                        if (cmp != 0) return order[i].Desc ? -cmp : cmp;
                    }
                    return 0;
                })).ToList(); // OrderBy is stable: ties keep their order
            }

            IEnumerable<(List<string> Keys, List<object?> Values, object?[] Sort)> final = output;
            var empty = C(new Row(new(), new()));
            if (s.Offset != null) final = final.Skip((int)Count(s.Offset.Eval(empty), "OFFSET"));
            if (s.Limit != null) final = final.Take((int)Count(s.Limit.Eval(empty), "LIMIT"));
            return final.Select(o => new Result(o.Keys, o.Values, s.Raw)).ToList();
        }

        private static long Count(object? v, string what) =>
            V.IsNum(v) ? Math.Max(0, (long)V.Num(v)) : throw new CouchbaseLiteException($"{what} must be a number");

        private static bool True(object? v) => v is bool b ? b : v is not null and not Missing && V.Truthy(v);

        private static IEnumerable<Expr> Conjuncts(Expr? e)
        {
            if (e == null) yield break;
            if (e is AndExpr a) { foreach (var x in Conjuncts(a.L)) yield return x; foreach (var x in Conjuncts(a.R)) yield return x; }
            else yield return e;
        }

        private static bool HasAggregate(Expr e) =>
            e is Call { IsAggregate: true } || e.Children.Any(HasAggregate);

        /// True when the expression reads no alias but the given one. Bare names read the FROM
        /// document, so they only count for the FROM alias itself (primary).
        private static bool OnlyUses(Expr e, string alias, HashSet<string> aliases, bool primary, HashSet<string>? locals = null)
        {
            switch (e)
            {
                case Ident i:
                    if (i.Unqualified) return primary;
                    if (locals != null && locals.Contains(i.Name) || i.Name == alias) return true;
                    return !aliases.Contains(i.Name) && primary;
                case MetaRef m: return (m.Alias ?? (primary ? alias : null)) == alias;
                case Call { Name: "MATCH" or "RANK" }: return primary;
                case Call { IsAggregate: true }: return false;
                case Quantified q:
                    return OnlyUses(q.Source, alias, aliases, primary, locals)
                        && OnlyUses(q.Cond, alias, aliases, primary, new HashSet<string>(locals ?? new()) { q.Var });
                default: return e.Children.All(c => OnlyUses(c, alias, aliases, primary, locals));
            }
        }
    }
}
