// Replacement of the Couchbase.Lite library for this project, written from its callers in src/.
// Tokenizer and recursive-descent parser for the SQL++ subset the project's queries use.
using System.Globalization;
using System.Text;

namespace Couchbase.Lite.Query
{
    internal static class Parser
    {
        private enum T { Ident, QIdent, Number, String, Param, Sym, End }
        private sealed record Tok(T Type, string Text, object? Value, int Pos);

        private static readonly HashSet<string> Reserved = new()
        {
            "SELECT", "DISTINCT", "RAW", "AS", "FROM", "JOIN", "LEFT", "ON", "UNNEST", "WHERE", "GROUP", "BY",
            "HAVING", "ORDER", "ASC", "DESC", "LIMIT", "OFFSET", "AND", "OR", "NOT", "IN", "BETWEEN", "END",
            "ANY", "SATISFIES"
        };

        public static SelectStmt Parse(string sql)
        {
            try { return new State(sql, Lex(sql)).Statement(); }
            catch (CouchbaseLiteException e) { throw new CouchbaseLiteException($"{e.Message} in query: {sql.Trim()}"); }
        }

        private static List<Tok> Lex(string s)
        {
            var toks = new List<Tok>();
            var i = 0;
            while (true)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                if (i >= s.Length) { toks.Add(new Tok(T.End, "", null, i)); return toks; }
                var c = s[i]; var start = i;
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    toks.Add(new Tok(T.Ident, s[start..i], null, start));
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                    // Only digits are read, so a decimal such as 1.5 lexes as 1, '.', 5 and then
                    // fails where a field name is expected, whereas SQL++ accepts decimal
                    // literals.
                    toks.Add(new Tok(T.Number, s[start..i], long.Parse(s[start..i], CultureInfo.InvariantCulture), start));
                }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    var sb = new StringBuilder(); i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new CouchbaseLiteException($"Unterminated {c}...{c} at position {start}");
                        if (s[i] == c) { i++; break; }
                        sb.Append(s[i++]);
                    }
                    toks.Add(new Tok(c == '`' ? T.QIdent : T.String, sb.ToString(), sb.ToString(), start));
                }
                else if (c == '$')
                {
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    if (i == start + 1) throw new CouchbaseLiteException($"Bad parameter name at position {start}");
                    toks.Add(new Tok(T.Param, s[(start + 1)..i], null, start));
                }
                else
                {
                    var two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    if (two is "==" or "!=" or "<>" or "<=" or ">=") { toks.Add(new Tok(T.Sym, two, null, i)); i += 2; }
                    else if ("()[],.*-=<>".IndexOf(c) >= 0) { toks.Add(new Tok(T.Sym, c.ToString(), null, i)); i++; }
                    else throw new CouchbaseLiteException($"Unexpected character '{c}' at position {i}");
                }
            }
        }

        private sealed class State
        {
            private readonly string _sql;
            private readonly List<Tok> _t;
            private int _p;
            private int _unnamed;

            public State(string sql, List<Tok> toks) { _sql = sql; _t = toks; }

            private Tok Cur => _t[_p];
            private Tok Peek(int n = 1) => _t[Math.Min(_p + n, _t.Count - 1)];
            private static bool IsKw(Tok t, string kw) => t.Type == T.Ident && t.Text.Equals(kw, StringComparison.OrdinalIgnoreCase);
            private bool Kw(string kw) => IsKw(Cur, kw);
            private bool Sym(string s) => Cur.Type == T.Sym && Cur.Text == s;
            private bool AcceptKw(string kw) { if (!Kw(kw)) return false; _p++; return true; }
            private bool AcceptSym(string s) { if (!Sym(s)) return false; _p++; return true; }

            private CouchbaseLiteException Error(string what)
            {
                var near = Cur.Type == T.End ? "end of query" : $"'{_sql.Substring(Cur.Pos, Math.Min(30, _sql.Length - Cur.Pos)).Split('\n')[0]}'";
                return new CouchbaseLiteException($"Query syntax error: {what} near {near} (position {Cur.Pos})");
            }
            private void ExpectKw(string kw) { if (!AcceptKw(kw)) throw Error($"expected {kw}"); }
            private void ExpectSym(string s) { if (!AcceptSym(s)) throw Error($"expected '{s}'"); }

            private bool IsName(Tok t) => t.Type == T.QIdent || t.Type == T.Ident && !Reserved.Contains(t.Text.ToUpperInvariant());
            private string Name()
            {
                if (!IsName(Cur)) throw Error("expected a name");
                return _t[_p++].Text;
            }

            public SelectStmt Statement()
            {
                var s = new SelectStmt();
                ExpectKw("SELECT");
                s.Distinct = AcceptKw("DISTINCT");
                s.Raw = AcceptKw("RAW");
                do s.Projections.Add(ProjectionItem()); while (AcceptSym(","));
                if (s.Raw && (s.Projections.Count != 1 || s.Projections[0].E == null)) throw Error("SELECT RAW takes one expression");

                ExpectKw("FROM");
                s.From = Source();
                while (true)
                {
                    // LEFT OUTER JOIN fails here with "expected JOIN", though SQL++ in Couchbase
                    // Lite accepts it.
                    var left = AcceptKw("LEFT");
                    if (AcceptKw("JOIN"))
                    {
                        var src = Source();
                        ExpectKw("ON");
                        s.Joins.Add(new JoinItem(src, Expression(), left));
                    }
                    else if (!left && AcceptKw("UNNEST"))
                    {
                        var e = Expression();
                        ExpectKw("AS");
                        s.Joins.Add(new UnnestItem(e, Name()));
                    }
                    else if (left) throw Error("expected JOIN");
                    else break;
                }
                if (AcceptKw("WHERE")) s.Where = Expression();
                if (AcceptKw("GROUP")) { ExpectKw("BY"); s.GroupBy = new(); do s.GroupBy.Add(Expression()); while (AcceptSym(",")); }
                if (AcceptKw("HAVING")) s.Having = Expression();
                if (AcceptKw("ORDER"))
                {
                    ExpectKw("BY"); s.OrderBy = new();
                    do
                    {
                        var e = Expression();
                        var desc = AcceptKw("DESC");
                        if (!desc) AcceptKw("ASC");
                        s.OrderBy.Add(new OrderItem(e, desc));
                    } while (AcceptSym(","));
                }
                if (AcceptKw("LIMIT")) s.Limit = Expression();
                if (AcceptKw("OFFSET")) s.Offset = Expression();
                if (Cur.Type != T.End) throw Error("unexpected text");
                return s;
            }

            private FromItem Source()
            {
                var name = Name();
                if (AcceptKw("AS")) return new FromItem(name, Name());
                return new FromItem(name, IsName(Cur) ? Name() : name);
            }

            private Projection ProjectionItem()
            {
                if (AcceptSym("*")) return new Projection(null, null, "");
                if (IsName(Cur) && Peek().Type == T.Sym && Peek().Text == "." && Peek(2).Type == T.Sym && Peek(2).Text == "*")
                {
                    var alias = Name(); _p += 2;
                    return new Projection(null, null, alias);
                }
                var e = Expression();
                string? name = null;
                if (AcceptKw("AS")) name = Name();
                else if (IsName(Cur)) name = Name();
                name ??= Expr.ColumnName(e) ?? "$" + ++_unnamed;
                return new Projection(e, name, null);
            }

            public Expr Expression() => Or();

            private Expr Or()
            {
                var e = And();
                while (AcceptKw("OR")) e = new OrExpr(e, And());
                return e;
            }

            private Expr And()
            {
                var e = NotExpr();
                while (AcceptKw("AND")) e = new AndExpr(e, NotExpr());
                return e;
            }

            private Expr NotExpr() => AcceptKw("NOT") ? new Not(NotExpr()) : Comparison();

            private Expr Comparison()
            {
                var e = Product();
                while (true)
                {
                    if (Cur.Type == T.Sym && Cur.Text is "=" or "==" or "!=" or "<>" or "<" or "<=" or ">" or ">=")
                    {
                        var op = _t[_p++].Text;
                        e = new Binary(op, e, Product());
                        continue;
                    }
                    if (AcceptKw("BETWEEN"))
                    {
                        var lo = Product(); ExpectKw("AND"); var hi = Product();
                        e = new Between(e, lo, hi); continue;
                    }
                    if (AcceptKw("IN")) { e = new InExpr(e, Product()); continue; }
                    // LIKE, IS NULL and NOT IN are not parsed. The expression ends before them and
                    // the query then fails to parse, whereas SQL++ supports all three.
                    break;
                }
                return e;
            }

            private Expr Product()
            {
                // Multiplication is the only binary arithmetic operator parsed. SQL++ also has +,
                // -, / and %.
                var e = Postfix(Primary());
                while (AcceptSym("*")) e = new Binary("*", e, Postfix(Primary()));
                return e;
            }

            private Expr Postfix(Expr e)
            {
                while (Sym("."))
                {
                    _p++;
                    if (Cur.Type is not (T.Ident or T.QIdent)) throw Error("expected a name"); // a keyword may name a field
                    e = new Field(e, _t[_p++].Text);
                }
                return e;
            }

            private Expr Primary()
            {
                var t = Cur;
                switch (t.Type)
                {
                    case T.Number: _p++; return new Literal(t.Value);
                    case T.Sym when t.Text == "-" && Peek().Type == T.Number: _p += 2; return new Literal(-(long)Peek(-1).Value!);
                    case T.String: _p++; return new Literal(t.Value);
                    case T.Param: _p++; return new Param(t.Text);
                    case T.QIdent: _p++; return new Ident(t.Text);
                    case T.Sym when t.Text == "(":
                        _p++; var inner = Expression(); ExpectSym(")"); return inner;
                    case T.Sym when t.Text == "[":
                        _p++;
                        var items = new List<Expr>();
                        if (!Sym("]")) do items.Add(Expression()); while (AcceptSym(","));
                        ExpectSym("]");
                        return new ArrayLit(items);
                    case T.Ident:
                        var up = t.Text.ToUpperInvariant();
                        // Only ANY ... SATISFIES ... END is parsed as a quantifier. EVERY, which
                        // SQL++ also has, is not reserved, so here it is read as a plain name.
                        if (up == "ANY") { _p++; return Quantified(); }
                        if (Reserved.Contains(up)) throw Error("unexpected keyword");
                        if (Peek().Type == T.Sym && Peek().Text == "(") return Call();
                        _p++;
                        return new Ident(t.Text);
                }
                throw Error("expected an expression");
            }

            private Expr Call()
            {
                var name = _t[_p].Text; _p += 2;
                if (name.Equals("META", StringComparison.OrdinalIgnoreCase))
                {
                    string? alias = Sym(")") ? null : Name();
                    ExpectSym(")");
                    return new MetaRef(alias);
                }
                var args = new List<Expr>();
                var star = false;
                if (AcceptSym("*")) star = true;
                else if (!Sym(")")) do args.Add(Expression()); while (AcceptSym(","));
                ExpectSym(")");
                var upper = name.ToUpperInvariant().Replace("TO_", "TO");
                if (star && upper != "COUNT") throw Error($"{name}(*) is not allowed");
                if (Query.Call.Aggregates.Contains(upper) && !star && args.Count != 1) throw Error($"{name}() takes one argument");
                return new Query.Call(upper, args, star);
            }

            /// <summary>ANY var IN array SATISFIES cond END.</summary>
            private Expr Quantified()
            {
                var v = Name();
                ExpectKw("IN");
                var src = Postfix(Primary());
                ExpectKw("SATISFIES");
                var cond = Expression();
                ExpectKw("END");
                return new Quantified(v, src, cond);
            }
        }
    }
}
