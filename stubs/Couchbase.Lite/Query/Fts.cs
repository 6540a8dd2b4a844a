// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Full-text MATCH(index, term) and RANK(index) over an index made with IndexBuilder.FullTextIndex.
// A document matches when every word of the term is a whole word found in the indexed properties
// (case-insensitive); a word written with a trailing * ("lovel*") matches as a prefix. RANK counts the hits.
using System.Text.RegularExpressions;

namespace Couchbase.Lite.Query
{
    internal static class Fts
    {
        internal sealed record Index(List<string> Paths);

        private static readonly Regex Word = new(@"[\p{L}\p{N}]+", RegexOptions.Compiled);
        private static readonly Regex TermWord = new(@"[\p{L}\p{N}]+\*?", RegexOptions.Compiled);

        public static object? Eval(Call call, Ctx c)
        {
            var name = ((Ident)call.Args[0]).Name;
            if (!c.Env.FtsCache.TryGetValue(name, out var index))
            {
                index = c.Env.Collection.GetIndex(name) is FullTextIndex fti
                    ? new Index(fti.Paths)
                    : throw new CouchbaseLiteException($"'{name}' is not a full-text index");
                c.Env.FtsCache[name] = index;
            }
            var doc = c.Row.Vars.GetValueOrDefault(c.Env.PrimaryAlias) as Dictionary<string, object?>;
            var words = doc == null ? new List<string>() : index.Paths.SelectMany(p => Words(Lookup(doc, p))).ToList();

            var term = call.Name == "MATCH" ? call.Args[1].Eval(c) as string : c.Row.Vars.GetValueOrDefault("$fts:" + name) as string;
            if (call.Name == "MATCH") c.Row.Vars["$fts:" + name] = term; // remembered for RANK() in the same row
            var terms = term == null ? new List<string>() : TermWord.Matches(term.ToLowerInvariant()).Select(m => m.Value).ToList();
            if (terms.Count == 0) return call.Name == "MATCH" ? false : 0L;

            long score = 0;
            foreach (var t in terms)
            {
                var hits = t.EndsWith('*') ? words.Count(w => w.StartsWith(t[..^1], StringComparison.Ordinal)) : words.Count(w => w == t);
                if (hits == 0) return call.Name == "MATCH" ? false : 0L;
                score += hits;
            }
            return call.Name == "MATCH" ? true : score;
        }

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
            long or double => Words(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)),
            _ => Enumerable.Empty<string>()
        };
    }
}
