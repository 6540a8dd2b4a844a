// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Full-text MATCH(index, term) and RANK(index) over an index made with IndexBuilder.FullTextIndex.
// A document matches when every word of the term is a word, or the prefix of a word, found in the
// indexed properties (case-insensitive). RANK counts whole-word hits double and prefix hits once.
using System.Text.RegularExpressions;

namespace Couchbase.Lite.Query
{
    internal static class Fts
    {
        internal sealed record Index(List<string> Paths);

        private static readonly Regex Word = new(@"[\p{L}\p{N}]+", RegexOptions.Compiled);

        public static object? Eval(Call call, Ctx c)
        {
            if (call.Args.Count < 1) throw new CouchbaseLiteException($"{call.Name}() needs an index name");
            var (alias, name) = IndexName(call.Args[0]);
            if (!c.Env.FtsCache.TryGetValue(name, out var index))
            {
                index = c.Env.Collection.GetIndex(name) is FullTextIndex fti
                    ? new Index(fti.Paths)
                    : throw new CouchbaseLiteException($"'{name}' is not a full-text index");
                c.Env.FtsCache[name] = index;
            }
            var doc = c.Row.Vars.GetValueOrDefault(alias ?? c.Env.PrimaryAlias) as Dictionary<string, object?>;
            var words = doc == null ? new List<string>() : index.Paths.SelectMany(p => Words(Lookup(doc, p))).ToList();

            var term = call.Name == "MATCH" ? call.Args.Count > 1 ? call.Args[1].Eval(c) as string : null : c.Row.Vars.GetValueOrDefault("$fts:" + name) as string;
            if (call.Name == "MATCH") c.Row.Vars["$fts:" + name] = term; // remembered for RANK() in the same row
            var terms = Words(term).ToList();
            if (terms.Count == 0) return call.Name == "MATCH" ? false : 0L;

            long score = 0;
            foreach (var t in terms)
            {
                var whole = words.Count(w => w == t);
                var prefix = words.Count(w => w != t && w.StartsWith(t, StringComparison.Ordinal));
                if (whole + prefix == 0) return call.Name == "MATCH" ? false : 0L;
                score += 2 * whole + prefix;
            }
            return call.Name == "MATCH" ? true : score;
        }

        private static (string? Alias, string Name) IndexName(Expr e) => e switch
        {
            Ident i => (null, i.Name),
            Field { Target: Ident a } f => (a.Name, f.Name),
            Literal { V: string s } => (null, s),
            _ => throw new CouchbaseLiteException("MATCH/RANK needs an index name")
        };

        private static object? Lookup(Dictionary<string, object?> doc, string path)
        {
            object? cur = doc;
            foreach (var p in path.Split('.'))
                cur = cur switch
                {
                    Dictionary<string, object?> d => d.GetValueOrDefault(p),
                    List<object?> l => l.Select(x => x is Dictionary<string, object?> xd ? xd.GetValueOrDefault(p) : null).ToList(),
                    _ => null
                };
            return cur;
        }

        private static IEnumerable<string> Words(object? v) => v switch
        {
            string s => Word.Matches(s.ToLowerInvariant()).Select(m => m.Value),
            List<object?> l => l.SelectMany(Words),
            long or double => Words(V.ToStr(v)),
            _ => Enumerable.Empty<string>()
        };
    }
}
