// Stand-in for Microsoft SQL Server: T-SQL tokens, value conversions, and the translation of the
// T-SQL the code sends into SQLite SQL (names, TOP, date functions, CONVERT, UPDATE ... FROM, CREATE TABLE).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>SQL Server types as the client sees them (in order of type precedence, lowest first).</summary>
    enum TT { None, VarBinary, NVarChar, Bit, Int, BigInt, Float, DateTime }

    /// <summary>
    /// Unlike SQL Server, which parses and runs T-SQL itself, this code splits T-SQL into tokens
    /// and rewrites each statement as SQLite SQL, keeping datetimes as text and guessing result
    /// types from the shape of expressions.
    /// </summary>
    class SqlErr : Exception
    {
        public int Number, Pos = -1;
        public byte Class;
        public string Proc;
        public SqlErr(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
    }

    enum K { Word, Name, Str, Num, Var, Op }

    class Tok
    {
        public K K;
        public string S;
        public int Pos;
        public Tok(K k, string s, int pos = 0) { K = k; S = s; Pos = pos; }
        public bool W(string w) { return K == K.Word && string.Equals(S, w, StringComparison.OrdinalIgnoreCase); }
        public bool O(string o) { return K == K.Op && S == o; }
        public bool IsName { get { return K == K.Word || K == K.Name; } }
        public string Id { get { return S.ToLowerInvariant(); } }
        public override string ToString() { return S; }
    }

    /// <summary>Value conversions. Inside the engine values are in SQLite form: long, double, string,
    /// byte[] or DBNull; datetimes are strings 'yyyy-MM-dd HH:mm:ss.fff' everywhere.</summary>
    static class V
    {
        /// <summary>
        /// Values are cut to whole milliseconds by this format. SQL Server's datetime instead
        /// rounds to steps of .000, .003 and .007 seconds, so stored times can differ in the last
        /// digit.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex Iso = new Regex(@"^\d{4}-\d{2}-\d{2}([ T]\d{2}:\d{2}(:\d{2}(\.\d{1,7})?)?)?Z?$");
        static readonly Regex Norm = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");
        static readonly string[] Formats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd" };

        public static string Fmt(DateTime d) { return d.ToString(DateFormat, Inv); }

        /// <summary>The value of a literal token (number, string, NULL), or null when it is none.</summary>
        public static object Literal(Tok k)
        {
            long l;
            if (k.K == K.Num) return long.TryParse(k.S, out l) ? (object)l : double.Parse(k.S, Inv);
            if (k.K == K.Str) return NormText(k.S);
            return k.W("null") ? DBNull.Value : null;
        }

        public static bool IsDate(string s) { return Norm.IsMatch(s); }

        /// <summary>A string that is an ISO date literal becomes the one stored datetime format.</summary>
        public static string NormText(string s)
        {
            DateTime d;
            // Any string that looks like an ISO date is rewritten, even where it is used as plain
            // text. For example, '2020-01-02' comes back as '2020-01-02 00:00:00.000', while SQL
            // Server returns a string literal unchanged.
            return Iso.IsMatch(s) && TryDate(s, out d) ? Fmt(d) : s;
        }

        public static bool TryDate(object v, out DateTime d)
        {
            d = default(DateTime);
            if (v is DateTime) { d = (DateTime)v; return true; }
            var s = v as string;
            if (s == null) return false;
            s = s.Trim().TrimEnd('Z');
            // Parsing always uses the invariant culture. SQL Server reads ambiguous date strings
            // according to the session's DATEFORMAT and language settings, so a string such as
            // '01/02/2020' can give a different date there.
            return DateTime.TryParseExact(s, Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)
                || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        public static DateTime Date(object v)
        {
            DateTime d;
            if (TryDate(v, out d)) return d;
            throw new SqlErr(241, "Conversion failed when converting date and/or time from character string.");
        }

        /// <summary>Turns what Mono.Data.Sqlite hands back (it types columns by their declared type) into SQLite form.</summary>
        public static object FromDb(object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (v is DateTime) return Fmt((DateTime)v);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is int || v is short || v is byte) return Convert.ToInt64(v);
            if (v is float || v is decimal) return Convert.ToDouble(v);
            return v;
        }

        static long ToLong(object v, string type)
        {
            if (v is long) return (long)v;
            if (v is double) return (long)Math.Truncate((double)v);
            var s = Convert.ToString(v, Inv).Trim();
            long l;
            if (long.TryParse(s, NumberStyles.Integer, Inv, out l)) return l;
            if (type == "bit" && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase)))
                return s.Length == 4 ? 1 : 0;
            throw new SqlErr(245, "Conversion failed when converting the nvarchar value '" + s + "' to data type " + type + ".");
        }

        /// <summary>Converts a SQLite-form value to the given type, still in SQLite form.</summary>
        public static object Coerce(object v, TT t)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            switch (t)
            {
                case TT.Int: case TT.BigInt:
                    return ToLong(v, t == TT.Int ? "int" : "bigint");
                case TT.Bit:
                    return ToLong(v, "bit") != 0 ? 1L : 0L;
                case TT.Float:
                    double f;
                    if (v is long || v is double) return Convert.ToDouble(v);
                    if (double.TryParse(Convert.ToString(v, Inv), NumberStyles.Float, Inv, out f)) return f;
                    throw new SqlErr(8114, "Error converting data type nvarchar to float.");
                case TT.DateTime:
                    return Fmt(Date(v));
                case TT.NVarChar:
                    // Here a float becomes its round-trip text, so 123456789.0 gives "123456789".
                    // SQL Server's default float-to-string conversion keeps at most six
                    // significant digits and switches to exponent form, for example 1.23457e+008.
                    if (v is double) return ((double)v).ToString("R", Inv);
                    if (v is byte[]) return Encoding.GetEncoding(28591).GetString((byte[])v);
                    return Convert.ToString(v, Inv);
                case TT.VarBinary:
                    return v is byte[] ? v : Encoding.GetEncoding(28591).GetBytes(Convert.ToString(v, Inv));
            }
            return v;
        }

        /// <summary>Converts a SQLite-form value to the .NET value that the TDS writer sends for the type.</summary>
        public static object ToNet(object v, TT t)
        {
            v = Coerce(v, t);
            if (v is DBNull) return null;
            switch (t)
            {
                case TT.Int:
                    long l = (long)v;
                    if (l < int.MinValue || l > int.MaxValue) throw new SqlErr(8115, "Arithmetic overflow error converting expression to data type int.");
                    return (int)l;
                case TT.Bit: return (long)v != 0;
                case TT.DateTime: return Date(v);
                default: return v;
            }
        }

        /// <summary>The type of a value when nothing declares one.</summary>
        public static TT Of(object v)
        {
            if (v is long) return (long)v < int.MinValue || (long)v > int.MaxValue ? TT.BigInt : TT.Int;
            if (v is double) return TT.Float;
            if (v is byte[]) return TT.VarBinary;
            if (v is string) return IsDate((string)v) ? TT.DateTime : TT.NVarChar;
            return TT.None;
        }

        /// <summary>Maps a T-SQL (or SQLite declared) type name to the client type.</summary>
        public static TT TypeOf(string name)
        {
            if (string.IsNullOrEmpty(name)) return TT.None;
            name = name.ToLowerInvariant();
            int p = name.IndexOf('(');
            if (p >= 0) name = name.Substring(0, p);
            switch (name.Trim())
            {
                case "int": case "integer": case "smallint": case "tinyint": return TT.Int;
                case "bigint": return TT.BigInt;
                case "bit": return TT.Bit;
                // Exact types (decimal, numeric, money, smallmoney) become binary floating point
                // here. SQL Server keeps them as exact decimals, so sums and comparisons of such
                // values can differ in the last digits.
                case "float": case "real": case "double": case "decimal": case "numeric": case "money": case "smallmoney": return TT.Float;
                // All of these share one millisecond text format. In SQL Server, date has no time
                // part, smalldatetime has minute precision, and datetime2 keeps up to seven
                // fractional digits.
                case "datetime": case "datetime2": case "smalldatetime": case "date": return TT.DateTime;
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname": case "uniqueidentifier": case "xml": case "time": return TT.NVarChar;
                case "binary": case "varbinary": case "image": case "blob": case "timestamp": case "rowversion": return TT.VarBinary;
            }
            return TT.None;
        }
    }

    /// <summary>What the translation needs to know: variable types and the column types of the database.</summary>
    class Ctx
    {
        public Func<string, TT> VarType = n => TT.None;
        public Db Db;
        public List<string> Tables = new List<string>();
        public HashSet<string> Vars = new HashSet<string>();

        public TT ColType(string table, string col)
        {
            var order = table != null && Tables.Contains(table) ? new[] { table } : Tables.ToArray();
            foreach (var t in order)
            {
                var cols = Db.Columns(t);
                TT r;
                if (cols != null && cols.TryGetValue(col, out r)) return r;
            }
            return TT.None;
        }
    }

    static class Sql
    {
        public static readonly Tok Eof = new Tok(K.Op, "");

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            Func<int, char> at = k => k < n ? s[k] : '\0';
            while (i < n)
            {
                char c = s[i];
                int st = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && at(i + 1) == '-') { while (i < n && s[i] != '\n') i++; continue; }
                if (c == '/' && at(i + 1) == '*')
                {
                    // A block comment ends at the first closing marker here. SQL Server allows
                    // nested block comments and needs one closing marker for each opening one.
                    int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = e < 0 ? n : e + 2;
                    continue;
                }
                if (c == '\'' || ((c == 'N' || c == 'n') && at(i + 1) == '\''))
                {
                    if (c != '\'') i++;
                    i++;
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= n) throw new SqlErr(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (s[i] == '\'') { if (at(i + 1) == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(K.Str, sb.ToString(), st));
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) throw new SqlErr(105, "Unclosed quotation mark in a name.");
                        if (s[i] == close) { if (at(i + 1) == close) { sb.Append(close); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    r.Add(new Tok(K.Name, sb.ToString(), st));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || "_@#$".IndexOf(s[i]) >= 0)) i++;
                    r.Add(new Tok(K.Var, s.Substring(st, i - st).ToLowerInvariant(), st));
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(at(i + 1))))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    // Only digits and dots are taken, so 1e5 lexes as the number 1 followed by the
                    // word e5. SQL Server reads it as a single float literal. Dotted runs such as
                    // 1.2.3 also stay one token here.
                    r.Add(new Tok(K.Num, s.Substring(st, i - st), st));
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < n && (char.IsLetterOrDigit(s[i]) || "_$#@".IndexOf(s[i]) >= 0)) i++;
                    r.Add(new Tok(K.Word, s.Substring(st, i - st), st));
                }
                else
                {
                    string two = s.Substring(i, Math.Min(2, n - i));
                    if (Array.IndexOf(new[] { "<=", ">=", "<>", "!=" }, two) >= 0) i += 2; else i++;
                    r.Add(new Tok(K.Op, s.Substring(st, i - st), st));
                }
            }
            return r;
        }

        /// <summary>Index of the ')' that closes the '(' at i.</summary>
        public static int Match(List<Tok> t, int i)
        {
            for (int d = 0; i < t.Count; i++)
            {
                if (t[i].O("(")) d++;
                else if (t[i].O(")") && --d == 0) return i;
            }
            throw new SqlErr(102, "Incorrect syntax: missing ')'.");
        }

        /// <summary>Splits [a,b) at commas outside parentheses.</summary>
        public static List<int[]> Split(List<Tok> t, int a, int b)
        {
            var r = new List<int[]>();
            int st = a;
            for (int i = a; i < b; i++)
            {
                if (t[i].O("(")) i = Match(t, i);
                else if (t[i].O(",")) { r.Add(new[] { st, i }); st = i + 1; }
            }
            if (b > a) r.Add(new[] { st, b });
            return r;
        }

        public static int Find(List<Tok> t, int a, int b, string word)
        {
            for (int i = a; i < b; i++)
            {
                if (t[i].O("(")) i = Match(t, i);
                else if (t[i].W(word)) return i;
            }
            return -1;
        }

        static Tok Wd(string s) { return new Tok(K.Word, s); }
        static Tok Op(string s) { return new Tok(K.Op, s); }

        /// <summary>Removes dbo. qualifiers.</summary>
        public static List<Tok> Clean(List<Tok> t)
        {
            return t.Where((x, i) => !(x.IsName && x.Id == "dbo" && i + 1 < t.Count && t[i + 1].O("."))
                && !(x.O(".") && i > 0 && t[i - 1].IsName && t[i - 1].Id == "dbo")).ToList();
        }

        // ---------------- statement translation ----------------

        /// <summary>Translates one T-SQL statement (or expression) into SQLite SQL; referenced variables go into c.Vars.</summary>
        public static string Translate(List<Tok> toks, Ctx c)
        {
            var t = Clean(toks);
            c.Tables = t.Where(x => x.IsName && c.Db != null && c.Db.Columns(x.Id) != null).Select(x => x.Id).Distinct().ToList();
            if (t.Count > 0)
            {
                if (t[0].W("update")) t = Update(t);
                else if (t[0].W("create")) return CreateTable(t, c);
            }
            var concat = Concat(t, c);
            return Emit(t, 0, t.Count, c, concat);
        }

        static List<Tok> Update(List<Tok> t)
        {
            int set = Find(t, 1, t.Count, "set");
            int from = set < 0 ? -1 : Find(t, set, t.Count, "from");
            if (from < 0) return t;
            int where = Find(t, from, t.Count, "where");
            if (where < 0) where = t.Count;
            string target = t[1].Id;
            var refs = Refs(t, from + 1, where);
            int k = refs.FindIndex(r => r.Table == target || r.Alias == target);
            if (k < 0) return t;
            var me = refs[k];
            var cond = new List<Tok>();
            if (k == 0 && refs.Count > 1) { cond = refs[1].On; refs[1].Pre.Clear(); refs[1].On = new List<Tok>(); }
            else cond = me.On;
            refs.RemoveAt(k);
            var r2 = new List<Tok> { t[0], new Tok(K.Name, me.Table) };
            if (me.Alias != null) { r2.Add(Wd("AS")); r2.Add(new Tok(K.Name, me.Alias)); }
            for (int i = set; i < from; i++)
            {
                // SQLite takes no qualifier on the assigned column
                if ((t[i - 1].W("set") || t[i - 1].O(",")) && i + 3 < from && t[i + 1].O(".") && t[i + 3].O("=")) i += 2;
                r2.Add(t[i]);
            }
            if (refs.Count > 0)
            {
                r2.Add(Wd("FROM"));
                foreach (var r in refs) { r2.AddRange(r.Pre); r2.AddRange(r.Toks); if (r.On.Count > 0) { r2.Add(Wd("ON")); r2.AddRange(r.On); } }
            }
            AddWhere(r2, cond, t, where);
            return r2;
        }

        static void AddWhere(List<Tok> r, List<Tok> cond, List<Tok> t, int where)
        {
            bool has = where < t.Count;
            if (cond.Count == 0 && !has) return;
            r.Add(Wd("WHERE"));
            if (cond.Count > 0) { r.Add(Op("(")); r.AddRange(cond); r.Add(Op(")")); if (has) r.Add(Wd("AND")); }
            if (has) { r.Add(Op("(")); r.AddRange(t.GetRange(where + 1, t.Count - where - 1)); r.Add(Op(")")); }
        }

        class Ref { public List<Tok> Pre = new List<Tok>(), Toks = new List<Tok>(), On = new List<Tok>(); public string Table, Alias; }

        static readonly string[] JoinWords = { "inner", "left", "right", "full", "cross", "join", "outer" };

        /// <summary>The table references of a FROM clause in [a,b).</summary>
        static List<Ref> Refs(List<Tok> t, int a, int b)
        {
            var refs = new List<Ref>();
            Ref cur = null;
            int part = 0;   // 0 = join words, 1 = table, 2 = ON condition
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                bool joinWord = k.K == K.Word && JoinWords.Contains(k.Id);
                if (cur == null || ((joinWord || k.O(",")) && part != 0))
                {
                    cur = new Ref();
                    refs.Add(cur);
                    part = 0;
                }
                if (part == 0 && (joinWord || k.O(","))) { cur.Pre.Add(k); continue; }
                if (part == 0) part = 1;
                if (part == 1 && k.W("on")) { part = 2; continue; }
                if (part == 1)
                {
                    if (k.O("(")) { int j = Match(t, i); cur.Toks.AddRange(t.GetRange(i, j - i + 1)); i = j; continue; }
                    cur.Toks.Add(k);
                    if (k.IsName && !k.W("as"))
                    {
                        if (cur.Table == null) cur.Table = k.Id;
                        else if (cur.Toks.Count >= 2 && !cur.Toks[cur.Toks.Count - 2].O(".")) cur.Alias = k.Id;
                        else cur.Table = k.Id;
                    }
                    continue;
                }
                if (k.O("(")) { int j = Match(t, i); cur.On.AddRange(t.GetRange(i, j - i + 1)); i = j; continue; }
                cur.On.Add(k);
            }
            return refs;
        }

        // ---------------- DDL ----------------

        static string CreateTable(List<Tok> t, Ctx c)
        {
            // Only CREATE TABLE is translated, and every other CREATE form (view, index, procedure
            // and so on) fails with error number 0. SQL Server accepts all of these.
            if (!t[1].W("table")) throw new SqlErr(0, "Statement not supported by the stand-in: " + string.Join(" ", t.Take(3)));
            int open = 2;
            while (!t[open].O("(")) open++;
            string table = t[open - 1].S;
            int close = Match(t, open);
            var items = new List<string>();
            string identity = null;
            foreach (var it in Split(t, open + 1, close))
            {
                int a = it[0], b = it[1];
                if (a >= b) continue;
                if (t[a].W("constraint")) a += 2;
                if (t[a].W("primary") || t[a].W("unique"))
                {
                    int g = a;
                    while (!t[g].O("(")) g++;
                    var cols = Split(t, g + 1, Match(t, g)).Select(x => t[x[0]].Id).ToList();
                    if (cols.Count == 1 && cols[0] == identity) continue;
                    items.Add((t[a].W("primary") ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", cols.Select(Quote)) + ")");
                    continue;
                }
                // Table-level FOREIGN KEY and CHECK constraints are dropped without any notice,
                // and the column-level REFERENCES and CHECK clauses below are skipped as well. SQL
                // Server enforces all of them.
                if (t[a].W("foreign") || t[a].W("check")) continue;
                items.Add(Column(t, a, b, c, ref identity));
            }
            return "CREATE TABLE " + Quote(table) + " (" + string.Join(", ", items) + ")";
        }

        /// <summary>A column definition of CREATE TABLE.</summary>
        static string Column(List<Tok> t, int a, int b, Ctx c, ref string identity)
        {
            string name = t[a].S;
            int i = a + 1;
            string type = t[i++].S;
            // A computed column (name AS expression) or a user-defined type fails here with this
            // error, because the word after the name must be a known type. SQL Server accepts
            // both.
            if (V.TypeOf(type) == TT.None) throw new SqlErr(2715, "Column, parameter, or variable #" + name + ": Cannot find data type " + type + ".");
            if (i < b && t[i].O("("))
            {
                int j = Match(t, i);
                if (!t[i + 1].W("max")) type += string.Concat(t.GetRange(i, j - i + 1).Select(x => x.S));
                i = j + 1;
            }
            var sb = new StringBuilder(Quote(name));
            bool pk = false, ident = false;
            var rest = new StringBuilder();
            while (i < b)
            {
                var k = t[i];
                if (k.W("identity")) { ident = true; i++; if (i < b && t[i].O("(")) i = Match(t, i) + 1; }
                else if (k.W("not") && t[i + 1].W("null")) { rest.Append(" NOT NULL"); i += 2; }
                else if (k.W("null") || k.W("clustered") || k.W("nonclustered") || k.W("asc") || k.W("desc")) i++;
                else if (k.W("primary")) { pk = true; i += 2; }
                else if (k.W("unique")) { rest.Append(" UNIQUE"); i++; }
                else if (k.W("constraint") || k.W("collate")) i += 2;
                else if (k.W("check")) i = Match(t, i + 1) + 1;
                else if (k.W("references"))
                {
                    i += 2;
                    if (i < b && t[i].O("(")) i = Match(t, i) + 1;
                    while (i < b && t[i].W("on")) i += t[i + 2].W("no") || t[i + 2].W("set") ? 4 : 3;
                }
                else if (k.W("default"))
                {
                    int s = ++i;
                    if (t[i].O("-") || t[i].O("+")) i++;
                    if (t[i].O("(")) i = Match(t, i) + 1;
                    else if (i + 1 < b && t[i].K == K.Word && t[i + 1].O("(")) i = Match(t, i + 1) + 1;
                    else i++;
                    rest.Append(" DEFAULT (" + Emit(t, s, i, c, new HashSet<int>()) + ")");
                }
                else throw new SqlErr(102, "Incorrect syntax near '" + k.S + "' in the definition of column " + name + ".");
            }
            if (ident)
            {
                identity = name.ToLowerInvariant();
                // The seed and increment in IDENTITY(seed, increment) are skipped above, and the
                // column always becomes SQLite's rowid counter, which starts at 1 and steps by 1.
                // SQL Server honours the given seed and step.
                return sb + " INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            sb.Append(" " + type);
            // Every text column compares case-insensitively here, and any COLLATE clause in the
            // definition is skipped. SQL Server uses the declared collation or, without one, the
            // database default, which may be case-sensitive.
            if (V.TypeOf(type) == TT.NVarChar) sb.Append(" COLLATE NOCASE");
            if (pk) sb.Append(" PRIMARY KEY");
            return sb.Append(rest).ToString();
        }

        static string Quote(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }

        // ---------------- expressions ----------------

        static readonly HashSet<string> Bound = new HashSet<string> { "select", "from", "where", "and", "or", "not", "when", "then", "else", "end", "case",
            "as", "on", "set", "order", "by", "group", "having", "is", "in", "like", "between", "values", "into", "join", "inner", "left", "right",
            "outer", "cross", "union", "all", "distinct", "top", "asc", "desc", "exists" };

        static bool IsBound(Tok k)
        {
            if (k.K == K.Op) return k.S != "+" && k.S != "-" && k.S != "*" && k.S != "/" && k.S != "%" && k.S != "." && k.S != "(" && k.S != ")";
            return k.K == K.Word && Bound.Contains(k.Id);
        }

        /// <summary>The '+' tokens that join strings (T-SQL concatenation), to become '||'.</summary>
        static HashSet<int> Concat(List<Tok> t, Ctx c)
        {
            var marks = new HashSet<int>();
            MarkConcat(t, 0, t.Count, c, marks);
            return marks;
        }

        static void MarkConcat(List<Tok> t, int a, int b, Ctx c, HashSet<int> marks)
        {
            int seg = a;
            for (int i = a; i <= b; i++)
            {
                if (i < b && t[i].O("("))
                {
                    int j = Match(t, i);
                    MarkConcat(t, i + 1, j, c, marks);
                    i = j;
                    continue;
                }
                if (i == b || IsBound(t[i]))
                {
                    // segment [seg, i): terms split by + and -
                    var pluses = new List<int>();
                    bool str = false;
                    int st = seg;
                    for (int k = seg; k <= i; k++)
                    {
                        if (k < i && t[k].O("(")) { k = Match(t, k); continue; }
                        if (k == i || t[k].O("+") || t[k].O("-"))
                        {
                            if (k < i && t[k].O("+")) pluses.Add(k);
                            if (Infer(t, st, k, c) == TT.NVarChar) str = true;
                            st = k + 1;
                        }
                    }
                    // A single string-typed term turns every '+' in the segment into
                    // concatenation. For example, 1 + '2' becomes 1 || '2' and yields '12'. SQL
                    // Server converts the string to int, the higher-precedence type, and yields 3.
                    if (str) foreach (int p in pluses) marks.Add(p);
                    seg = i + 1;
                }
            }
        }

        static int CaseEnd(List<Tok> t, int k, int limit)
        {
            for (int d = 0; k < limit; k++)
            {
                if (t[k].O("(")) { k = Match(t, k); continue; }
                if (t[k].W("case")) d++;
                else if (t[k].W("end") && --d == 0) return k;
            }
            return limit - 1;
        }

        /// <summary>The SQL Server type of the expression [a,b), or None when it can't be told.</summary>
        public static TT Infer(List<Tok> t, int a, int b, Ctx c)
        {
            if (a >= b) return TT.None;
            if (t[a].O("(") && Match(t, a) == b - 1)
                return t[a + 1].W("select") ? TT.None : Infer(t, a + 1, b - 1, c);
            if (b - a == 1)
            {
                var k = t[a];
                switch (k.K)
                {
                    case K.Str: return TT.NVarChar;
                    case K.Num:
                        long l;
                        return long.TryParse(k.S, out l) ? V.Of(l) : TT.Float;
                    case K.Var: return k.S == "@@rowcount" ? TT.Int : k.S == "@@identity" ? TT.Int : c.VarType(k.S);
                    case K.Word: return k.W("null") ? TT.None : c.ColType(null, k.Id);
                    case K.Name: return c.ColType(null, k.Id);
                }
                return TT.None;
            }
            if (b - a == 3 && t[a + 1].O(".")) return c.ColType(t[a].Id, t[a + 2].Id);
            if (b - a == 5 && t[a + 1].O(".") && t[a + 3].O(".")) return c.ColType(t[a + 2].Id, t[a + 4].Id);
            if (t[a].K == K.Word && t[a + 1].O("(") && Match(t, a + 1) == b - 1)
            {
                var args = Split(t, a + 2, b - 1);
                Func<int, TT> arg = n => n < args.Count ? Infer(t, args[n][0], args[n][1], c) : TT.None;
                switch (t[a].Id)
                {
                    case "isnull": case "coalesce": case "ifnull": case "nullif":
                        foreach (var x in args) { var r = Infer(t, x[0], x[1], c); if (r != TT.None) return r; }
                        return TT.None;
                    case "min": case "max": case "sum": case "avg": case "abs": case "round": return arg(0);
                    // SCOPE_IDENTITY() is typed as int here. In SQL Server it, like @@IDENTITY,
                    // returns numeric(38,0), so clients there receive a decimal value.
                    case "count": case "datediff": case "datalength": case "scope_identity": return TT.Int;
                    case "getdate": case "dateadd": return TT.DateTime;
                    case "convert": return V.TypeOf(TypeText(t, args[0][0], args[0][1]));
                    case "cast": { int asAt = LastAs(t, a + 2, b - 1); return V.TypeOf(TypeText(t, asAt + 1, b - 1)); }
                    case "substring": case "ltrim": case "rtrim": case "upper": case "lower": case "replace": return TT.NVarChar;
                }
                return TT.None;
            }
            if (t[a].W("case") && CaseEnd(t, a, b) == b - 1)
            {
                TT r = TT.None;
                for (int i = a + 1; i < b - 1; i++)
                {
                    if (t[i].O("(")) { i = Match(t, i); continue; }
                    if (t[i].W("case")) { i = CaseEnd(t, i, b); continue; }
                    if (t[i].W("then") || t[i].W("else"))
                    {
                        int j = i + 1;
                        while (j < b - 1 && !(t[j].W("when") || t[j].W("else")))
                        {
                            if (t[j].O("(")) j = Match(t, j);
                            else if (t[j].W("case")) j = CaseEnd(t, j, b);
                            j++;
                        }
                        var x = Infer(t, i + 1, j, c);
                        if (x > r) r = x;
                        i = j - 1;
                    }
                }
                return r;
            }
            // arithmetic: max type of the terms; '+' with a string term is concatenation
            TT res = TT.None;
            bool plus = false, str = false;
            int st = a;
            for (int i = a; i <= b; i++)
            {
                if (i < b && t[i].O("(")) { i = Match(t, i); continue; }
                if (i < b && t[i].W("case")) { i = CaseEnd(t, i, b); continue; }
                if (i < b && t[i].O(".")) { i++; continue; }
                if (i < b && IsBound(t[i])) return TT.None;
                if (i == b || "+-*/%".Contains(t[i].S) && t[i].K == K.Op)
                {
                    if (i == b && st == a) return TT.None;
                    if (i < b && t[i].O("+")) plus = true;
                    var x = Infer(t, st, i, c);
                    if (x == TT.NVarChar) str = true;
                    else if (x > res) res = x;
                    st = i + 1;
                }
            }
            return plus && str ? TT.NVarChar : res;
        }

        static int LastAs(List<Tok> t, int a, int b)
        {
            int r = -1;
            for (int i = a; i < b; i++)
            {
                if (t[i].O("(")) i = Match(t, i);
                else if (t[i].W("as")) r = i;
            }
            if (r < 0) throw new SqlErr(102, "Incorrect syntax near 'CAST'.");
            return r;
        }

        static string TypeText(List<Tok> t, int a, int b)
        {
            return string.Concat(t.GetRange(a, b - a).Select(x => x.S)).ToLowerInvariant();
        }

        /// <summary>Writes [a,b) as SQLite SQL.</summary>
        static string Emit(List<Tok> t, int a, int b, Ctx c, HashSet<int> concat)
        {
            var sb = new StringBuilder();
            string limit = null;
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                string s = null;
                if (k.O("("))
                {
                    int j = Match(t, i);
                    s = "(" + Emit(t, i + 1, j, c, concat) + ")";
                    i = j;
                }
                else if (k.W("select"))
                {
                    s = "SELECT";
                    int n = i + 1;
                    if (n < b && (t[n].W("distinct") || t[n].W("all"))) { s += " " + t[n].S; n++; }
                    if (n < b && t[n].W("top"))
                    {
                        if (t[n + 1].O("(")) { int j = Match(t, n + 1); limit = Emit(t, n + 2, j, c, concat); n = j + 1; }
                        else { limit = Emit(t, n + 1, n + 2, c, concat); n += 2; }
                    }
                    i = n - 1;
                }
                else if (k.K == K.Word && i + 1 < b && t[i + 1].O("("))
                {
                    int j = Match(t, i + 1);
                    s = Function(t, i, j, c, concat);
                    i = j;
                }
                else if (k.K == K.Word)
                    s = k.S;
                else if (k.K == K.Name)
                    s = Quote(k.S);
                else if (k.K == K.Str)
                    s = "'" + V.NormText(k.S).Replace("'", "''") + "'";
                else if (k.K == K.Var)
                {
                    switch (k.S)
                    {
                        case "@@identity": s = "last_insert_rowid()"; break;
                        case "@@rowcount": s = "@_rowcount"; c.Vars.Add("@_rowcount"); break;
                        default: s = k.S; c.Vars.Add(k.S); break;
                    }
                }
                else if (k.O("+") && concat.Contains(i)) s = "||";
                else s = k.S;
                if (sb.Length > 0 && !k.O(".") && !k.O(",") && !(i > a && t[i - 1].O("."))) sb.Append(' ');
                sb.Append(s);
            }
            if (limit != null) sb.Append(" LIMIT " + limit);
            return sb.ToString();
        }

        static string Function(List<Tok> t, int i, int j, Ctx c, HashSet<int> concat)
        {
            string name = t[i].Id;
            Func<int, int, string> e = (x, y) => Emit(t, x, y, c, concat);
            switch (name)
            {
                case "dateadd": case "datediff":
                    return name + "('" + t[i + 2].Id + "'" + (i + 3 < j ? ", " + e(i + 4, j) : "") + ")";
                case "convert":
                    {
                        var args = Split(t, i + 2, j);
                        return "convert_('" + TypeText(t, args[0][0], args[0][1]) + "', " + e(args[1][0], args[1][1]) + (args.Count > 2 ? ", " + e(args[2][0], args[2][1]) : "") + ")";
                    }
                case "cast":
                    {
                        int asAt = LastAs(t, i + 2, j);
                        return "convert_('" + TypeText(t, asAt + 1, j) + "', " + e(i + 2, asAt) + ")";
                    }
                case "isnull": return "ifnull(" + e(i + 2, j) + ")";
                case "scope_identity": return "last_insert_rowid()";
            }
            return t[i].S + "(" + e(i + 2, j) + ")";
        }

        /// <summary>Types of the select-list items of a SELECT statement, as far as they can be told.</summary>
        public static TT[] SelectTypes(List<Tok> toks, Ctx c)
        {
            var t = Clean(toks);
            int s = 0;
            while (s < t.Count && !t[s].W("select")) s++;
            int a = s + 1;
            if (a < t.Count && (t[a].W("distinct") || t[a].W("all"))) a++;
            if (a < t.Count && t[a].W("top")) a += t[a + 1].O("(") ? Match(t, a + 1) - a + 1 : 2;
            int b = a;
            for (; b < t.Count; b++)
            {
                if (t[b].O("(")) b = Match(t, b);
                else if (t[b].W("from") || t[b].W("into") || t[b].W("where") || t[b].W("group") || t[b].W("order") || t[b].W("union") || t[b].O(";")) break;
            }
            var items = Split(t, a, b);
            var r = new TT[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                int x = items[i][0], y = items[i][1];
                int asAt = Find(t, x, y, "as");
                if (asAt > 0) y = asAt;
                else if (y - x > 1 && (t[y - 1].K == K.Name || t[y - 1].K == K.Str || (t[y - 1].K == K.Word && !t[y - 1].W("end")))
                    && !t[y - 2].O(".") && !IsBound(t[y - 2]) && !"+-*/%".Contains(t[y - 2].S)) y--;
                r[i] = Infer(t, x, y, c);
            }
            return r;
        }
    }
}
