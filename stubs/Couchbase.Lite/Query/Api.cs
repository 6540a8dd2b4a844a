// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Public query surface: SQL++ queries, parameters, results, the fluent QueryBuilder and indexes.
// Both SQL++ text and QueryBuilder chains become the same AST (Ast.cs), run by Engine.cs.
using System.Collections;
using System.Globalization;

namespace Couchbase.Lite.Query
{
    public interface IQuery : IDisposable
    {
        Parameters Parameters { get; set; }
        IResultSet Execute();
    }

    public interface IResultSet : IEnumerable<Result>, IDisposable
    {
    }

    public class Parameters
    {
        internal readonly Dictionary<string, object?> Values = new();

        public Parameters SetValue(string name, object? value) { Values[name] = Couchbase.Lite.Values.Plain(value); return this; }
        public Parameters SetString(string name, string? value) => SetValue(name, value);
        public Parameters SetInt(string name, int value) => SetValue(name, value);
        public Parameters SetDouble(string name, double value) => SetValue(name, value);
    }

    /// <summary>One column of a result row, as returned by the row's indexers.</summary>
    public class ResultFragment
    {
        internal ResultFragment(object? value) => Value = value;
        public object? Value { get; }
        public override string? ToString() => Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Value?.ToString();
    }

    /// <summary>One query row: named columns in SELECT order. A MISSING column is left out.</summary>
    public class Result
    {
        private readonly List<string> _keys;
        private readonly List<object?> _values; // plain values; Missing.Value for a missing column
        private readonly bool _raw;

        internal Result(List<string> keys, List<object?> values, bool raw = false)
        {
            _keys = keys; _values = values; _raw = raw;
        }

        private object? At(int i) => i >= 0 && i < _values.Count && _values[i] is not Missing ? _values[i] : null;
        private object? Of(string key) => At(_keys.IndexOf(key));

        public ResultFragment this[int index] => new(Couchbase.Lite.Values.Plain(At(index)));
        public ResultFragment this[string key] => new(Couchbase.Lite.Values.Plain(Of(key)));
        public string? GetString(string key) => Of(key) as string;
        public int GetInt(string key) => (int)Couchbase.Lite.Values.ToLong(Of(key));
        public double GetDouble(string key) => Couchbase.Lite.Values.ToDouble(Of(key));
        public ArrayObject? GetArray(string key) => Couchbase.Lite.Values.AsArrayObject(Couchbase.Lite.Values.Plain(Of(key)));


        /// The row as plain data. A SELECT RAW row that holds an object gives that object itself.
        public Dictionary<string, object?> ToDictionary()
        {
            if (_raw && At(0) is Dictionary<string, object?> d) return (Dictionary<string, object?>)Couchbase.Lite.Values.Plain(d)!;
            var r = new Dictionary<string, object?>();
            for (var i = 0; i < _keys.Count; i++)
                if (_values[i] is not Missing) r[_keys[i]] = Couchbase.Lite.Values.Plain(_values[i]);
            return r;
        }

    }

    internal sealed class ResultSet : IResultSet
    {
        private readonly List<Result> _rows;
        internal ResultSet(List<Result> rows) => _rows = rows;
        /// <summary>
        /// Unlike Couchbase Lite, whose result set can be enumerated only once, this one returns
        /// the same rows every time.
        /// </summary>
        public IEnumerator<Result> GetEnumerator() => _rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    /// <summary>A query written as SQL++ text; parsed when created, so a syntax error throws there.</summary>
    internal sealed class SqlQuery : IQuery
    {
        private readonly Collection _collection;
        private readonly SelectStmt _stmt;

        internal SqlQuery(Collection collection, string sql)
        {
            _collection = collection;
            _stmt = Parser.Parse(sql);
        }

        public Parameters Parameters { get; set; } = new();
        public IResultSet Execute() => new ResultSet(Engine.Run(_collection, _stmt, Parameters));
        public void Dispose() { }
    }

    // ---------------- fluent builder ----------------

    public interface IExpression
    {
        IExpression EqualTo(IExpression e);
        IExpression And(IExpression e);
        IExpression Or(IExpression e);
    }

    public interface ISelectResult { }
    public interface IDataSource { }
    public interface IOrdering { }

    public static class Expression
    {
        public static IExpression Property(string path) => Expr.PropertyPath(path);
        public static IExpression Value(object? value) => new Literal(Couchbase.Lite.Values.Plain(value));
        public static IExpression String(string? value) => new Literal(value);
        public static IExpression Int(int value) => new Literal((long)value);
    }

    public static class Function
    {
        public static IExpression Lower(IExpression e) => new Call("LOWER", new() { (Expr)e });
    }

    public sealed class SelectResult : ISelectResult
    {
        internal Projection P;
        private SelectResult(Projection p) => P = p;
        public static SelectResult Expression(IExpression e) => new(new Projection((Expr)e, Expr.ColumnName((Expr)e), null));
    }

    public sealed class DataSource : IDataSource
    {
        internal readonly Collection Source;
        private DataSource(Collection c) => Source = c;
        public static DataSource Collection(Collection collection) => new(collection);
    }

    public sealed class Ordering : IOrdering
    {
        internal OrderItem Item;
        private Ordering(Expr e) => Item = new OrderItem(e, false);
        public static Ordering Expression(IExpression e) => new((Expr)e);
        public Ordering Ascending() { Item = Item with { Desc = false }; return this; }
    }

    /// <summary>The fluent chain QueryBuilder.Select(...).From(...).Where(...).OrderBy(...).Limit(...).</summary>
    public sealed class BuiltQuery : IQuery
    {
        private readonly SelectStmt _stmt = new();
        private Collection? _collection;

        internal BuiltQuery(bool distinct, ISelectResult[] results)
        {
            _stmt.Distinct = distinct;
            _stmt.Projections.AddRange(results.Select(r => ((SelectResult)r).P));
        }

        public BuiltQuery From(IDataSource source)
        {
            var ds = (DataSource)source;
            _collection = ds.Source;
            _stmt.From = new FromItem("_", "_");
            return this;
        }
        public BuiltQuery Where(IExpression e) { _stmt.Where = (Expr)e; return this; }
        public BuiltQuery OrderBy(params IOrdering[] o) { _stmt.OrderBy = o.Select(x => ((Ordering)x).Item).ToList(); return this; }
        public BuiltQuery Limit(IExpression limit) { _stmt.Limit = (Expr)limit; return this; }

        public Parameters Parameters { get; set; } = new();
        public IResultSet Execute() =>
            new ResultSet(Engine.Run(_collection ?? throw new CouchbaseLiteException("Query has no From()"), _stmt, Parameters));
        public void Dispose() { }
    }

    public static class QueryBuilder
    {
        public static BuiltQuery Select(params ISelectResult[] results) => new(false, results);
    }

    // ---------------- indexes ----------------

    public interface IIndex { }
    public interface IValueIndexItem { }
    public interface IFullTextIndexItem { }

    public sealed class ValueIndexItem : IValueIndexItem
    {
        internal readonly Expr E;
        private ValueIndexItem(Expr e) => E = e;
        public static ValueIndexItem Expression(IExpression e) => new((Expr)e);
    }

    public sealed class FullTextIndexItem : IFullTextIndexItem
    {
        internal readonly string Path;
        private FullTextIndexItem(string path) => Path = path;
        public static FullTextIndexItem Property(string path) => new(path);
    }

    public sealed class ValueIndex : IIndex
    {
        internal readonly List<Expr> Items;
        internal ValueIndex(IEnumerable<IValueIndexItem> items) => Items = items.Select(i => ((ValueIndexItem)i).E).ToList();
    }

    public sealed class FullTextIndex : IIndex
    {
        internal readonly List<string> Paths;
        internal FullTextIndex(IEnumerable<IFullTextIndexItem> items) => Paths = items.Select(i => ((FullTextIndexItem)i).Path).ToList();
    }

    public static class IndexBuilder
    {
        public static ValueIndex ValueIndex(params IValueIndexItem[] items) => new(items);
        public static FullTextIndex FullTextIndex(params IFullTextIndexItem[] items) => new(items);
    }
}
