// Stand-in for Microsoft SQL Server: one SQLite database per catalog, created from schema.sql, and a small
// interpreter for T-SQL batches and stored procedures (DECLARE, SET, SELECT @v =, IF/ELSE, WHILE,
// BEGIN/END, RETURN) whose SQL statements run on SQLite with the @variables bound as parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    interface IOut
    {
        void Rows(Result r);
        void Done(bool inProc, ushort cmd, long count);
        void Error(SqlErr e);
    }

    class Result
    {
        public string[] Names;
        public TT[] Types;
        public List<object[]> Raw = new List<object[]>();
        public List<object[]> Rows;
    }

    class Db
    {
        public static string DataDir, SchemaFile;
        static readonly Dictionary<string, Db> all = new Dictionary<string, Db>(StringComparer.OrdinalIgnoreCase);
        readonly string file;
        Dictionary<string, Dictionary<string, TT>> cols;
        readonly Dictionary<string, Proc> procs = new Dictionary<string, Proc>();

        Db(string file) { this.file = file; }

        public static Db Get(string name)
        {
            lock (all)
            {
                Db d;
                if (!all.TryGetValue(name, out d))
                {
                    d = new Db(Path.Combine(DataDir, Regex.Replace(name, @"[^\w\-]", "_") + ".db"));
                    if (!File.Exists(d.file)) d.Create();
                    all[name] = d;
                }
                return d;
            }
        }

        public SqliteConnection Connect()
        {
            var c = new SqliteConnection("Data Source=" + file);
            c.Open();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "PRAGMA busy_timeout = 10000";
                cmd.ExecuteNonQuery();
            }
            return c;
        }

        /// <summary>Runs schema.sql (batches split at GO lines) into a new database file.</summary>
        void Create()
        {
            string tmp = file + ".new";
            File.Delete(tmp);
            var db = new Db(tmp);
            var e = new Engine(db, new Discard());
            try
            {
                e.RunBatch("CREATE TABLE __procs (name nvarchar(128) PRIMARY KEY, src nvarchar(max))");
                string text = File.ReadAllText(SchemaFile);
                int line = 1;
                foreach (string batch in Regex.Split(text, @"^[ \t]*GO[ \t]*(?:--[^\n]*)?(?=\r?$)", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    try { e.RunBatch(batch); }
                    catch (SqlErr x)
                    {
                        int at = x.Pos < 0 ? 0 : Math.Min(x.Pos, batch.Length);
                        Console.Error.WriteLine("schema.sql line {0}: {1}", line + batch.Take(at).Count(ch => ch == '\n'), x.Message);
                    }
                    line += batch.Count(ch => ch == '\n');
                }
            }
            finally { e.Close(); }
            File.Move(tmp, file);
        }

        class Discard : IOut
        {
            public void Rows(Result r) { }
            public void Done(bool inProc, ushort cmd, long count) { }
            public void Error(SqlErr e) { }
        }

        /// <summary>Column types of a table (null when there is none).</summary>
        public Dictionary<string, TT> Columns(string table)
        {
            lock (procs)
            {
                if (cols == null)
                {
                    cols = new Dictionary<string, Dictionary<string, TT>>();
                    using (var c = Connect())
                    using (var cmd = c.CreateCommand())
                    {
                        var names = new List<string>();
                        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                        using (var r = cmd.ExecuteReader()) while (r.Read()) names.Add(r.GetString(0));
                        foreach (var n in names)
                        {
                            var d = cols[n.ToLowerInvariant()] = new Dictionary<string, TT>();
                            cmd.CommandText = "PRAGMA table_info(\"" + n + "\")";
                            using (var r = cmd.ExecuteReader()) while (r.Read()) d[r.GetString(1).ToLowerInvariant()] = V.TypeOf(r.GetString(2));
                        }
                    }
                }
                Dictionary<string, TT> t;
                return cols.TryGetValue(table, out t) ? t : null;
            }
        }

        public void SchemaChanged() { lock (procs) cols = null; }

        public Proc GetProc(SqliteConnection cn, string name)
        {
            lock (procs)
            {
                Proc p;
                if (procs.TryGetValue(name, out p)) return p;
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT src FROM __procs WHERE name = @n";
                    cmd.Parameters.AddWithValue("@n", name);
                    var src = cmd.ExecuteScalar() as string;
                    if (src == null) return null;
                    p = ((CreateProc)new Parser(src).All()[0]).P;
                }
                return procs[name] = p;
            }
        }

        public void SaveProc(SqliteConnection cn, string name, string src)
        {
            lock (procs)
            {
                using (var cmd = cn.CreateCommand())
                {
                    // INSERT OR REPLACE lets CREATE PROCEDURE overwrite an existing procedure,
                    // where SQL Server fails with error 2714 unless the procedure is dropped or
                    // altered first.
                    cmd.CommandText = "INSERT OR REPLACE INTO __procs (name, src) VALUES (@n, @s)";
                    cmd.Parameters.AddWithValue("@n", name);
                    cmd.Parameters.AddWithValue("@s", src);
                    cmd.ExecuteNonQuery();
                }
                procs.Remove(name);
            }
        }
    }

    // ---------------- parsed statements ----------------

    /// <summary>A translated piece of SQL: a statement, or an expression wrapped in SELECT.</summary>
    class Ex
    {
        public List<Tok> T;
        public Tok Single;
        public string Sql;
        public HashSet<string> Vars;
        public TT[] Types;
        public Ex(List<Tok> t, Tok single = null) { T = t; Single = single; }
    }

    abstract class St { public int Pos = -1; }
    class Block : St { public List<St> L = new List<St>(); }
    class Decl { public string Name; public TT T; public int Len; public Ex Init; }
    class Declare : St { public List<Decl> L = new List<Decl>(); }
    class SetVar : St { public string Name; public Ex E; }
    class If : St { public Ex Cond; public St Then, Else; }
    class While : St { public Ex Cond; public St Body; }
    class Ret : St { public Ex E; }
    class NoCount : St { public bool On; }
    class SqlSt : St { public string Kind; public Ex E; public List<string> Assign; }
    class CreateProc : St { public Proc P; public string Src; }

    class PP { public string Name; public TT T; public int Len; public object Default = DBNull.Value; public bool HasDefault, Out; }
    class Proc { public string Name; public List<PP> Params; public Block Body; }

    class Parser
    {
        readonly List<Tok> t;
        readonly string src;
        int i;

        public Parser(string sql) { src = sql; t = Sql.Lex(sql); }

        Tok P(int k = 0) { return i + k < t.Count ? t[i + k] : Sql.Eof; }

        static readonly HashSet<string> Starts = new HashSet<string> { "select", "insert", "update", "delete", "declare", "set", "if", "else", "while",
            "begin", "end", "return", "create" };

        static bool IsStart(Tok k) { return k.K == K.Word && Starts.Contains(k.Id); }

        SqlErr Syntax() { return new SqlErr(102, "Incorrect syntax near '" + (i < t.Count ? P().S : "end of batch") + "'.") { Pos = i < t.Count ? P().Pos : src.Length }; }

        public List<St> All()
        {
            var l = new List<St>();
            while (i < t.Count) { var s = Stmt(); if (s != null) l.Add(s); }
            return l;
        }

        St Stmt()
        {
            int pos = P().Pos;
            var s = Stmt0();
            if (s != null) s.Pos = pos;
            return s;
        }

        St Body()
        {
            St s;
            do s = Stmt(); while (s == null && i < t.Count);
            if (s == null) throw Syntax();
            return s;
        }

        St Stmt0()
        {
            var k = P();
            if (k.O(";")) { i++; return null; }
            if (k.K != K.Word) throw Syntax();
            switch (k.Id)
            {
                case "begin":
                    {
                        i++;
                        var b = new Block();
                        while (!P().W("end")) { if (i >= t.Count) throw Syntax(); var s = Stmt(); if (s != null) b.L.Add(s); }
                        i++;
                        return b;
                    }
                case "declare": return Declare();
                case "set":
                    if (P(1).K == K.Var)
                    {
                        i++;
                        var v = P();
                        i++;
                        if (!P().O("=")) throw Syntax();
                        i++;
                        return new SetVar { Name = v.S, E = Eval(Expr(false)) };
                    }
                    {
                        i++;
                        var opt = P();
                        i++;
                        while (P().O(",")) i += 2;
                        bool on = P().W("on");
                        if (!IsStart(P()) && i < t.Count) i++;
                        // SET options other than NOCOUNT, such as XACT_ABORT or ANSI_NULLS, parse
                        // into an empty block and change nothing here, whereas SQL Server applies
                        // them.
                        return opt.W("nocount") ? new NoCount { On = on } : (St)new Block();
                    }
                case "if":
                    {
                        i++;
                        var c = Cond(Expr(false));
                        var s = new If { Cond = c, Then = Body() };
                        while (P().O(";")) i++;
                        if (P().W("else")) { i++; s.Else = Body(); }
                        return s;
                    }
                case "while":
                    {
                        i++;
                        var c = Cond(Expr(false));
                        return new While { Cond = c, Body = Body() };
                    }
                case "return":
                    i++;
                    return new Ret { E = i < t.Count && !IsStart(P()) && !P().O(";") ? Eval(Expr(false)) : null };
                case "select": case "insert": case "update": case "delete":
                    return SqlS(k.Id);
                case "create":
                    return P(1).W("procedure") || P(1).W("proc") ? CreateProc() : SqlS("ddl");
            }
            // A statement starting with any other word, such as EXEC, PRINT or RAISERROR, raises
            // error 102 in this stub, while SQL Server runs it.
            throw Syntax();
        }

        Ex Eval(List<Tok> e)
        {
            var l = new List<Tok> { new Tok(K.Word, "SELECT") };
            l.AddRange(e);
            return new Ex(l, e.Count == 1 ? e[0] : null);
        }

        Ex Cond(List<Tok> e)
        {
            var l = new List<Tok> { new Tok(K.Word, "SELECT"), new Tok(K.Word, "CASE"), new Tok(K.Word, "WHEN") };
            l.AddRange(e);
            l.AddRange(new[] { new Tok(K.Word, "THEN"), new Tok(K.Num, "1"), new Tok(K.Word, "ELSE"), new Tok(K.Num, "0"), new Tok(K.Word, "END") });
            return new Ex(l);
        }

        /// <summary>An expression: up to the next statement at depth 0 (or a comma).</summary>
        List<Tok> Expr(bool comma)
        {
            int st = i, d = 0, cs = 0;
            for (; i < t.Count; i++)
            {
                var k = t[i];
                if (k.O("(")) d++;
                else if (k.O(")")) { if (d == 0) break; d--; }
                else if (d == 0)
                {
                    if (k.W("case")) cs++;
                    else if (k.W("end") && cs > 0) cs--;
                    else if (cs == 0 && (k.O(";") || IsStart(k) || (comma && k.O(",")))) break;
                }
            }
            if (i == st) throw Syntax();
            return t.GetRange(st, i - st);
        }

        /// <summary>A SELECT/INSERT/UPDATE/DELETE (or DDL) statement: up to the next statement at depth 0.</summary>
        St SqlS(string kind)
        {
            int st = i++, d = 0, cs = 0;
            bool set = false, sel = false, values = false;
            for (; i < t.Count; i++)
            {
                var k = t[i];
                if (k.O("(")) { d++; continue; }
                if (k.O(")")) { if (d == 0) break; d--; continue; }
                if (d > 0) continue;
                if (k.W("case")) { cs++; continue; }
                if (k.W("end")) { if (cs == 0) break; cs--; continue; }
                if (cs > 0) continue;
                if (k.O(";")) break;
                if (k.W("values")) values = true;
                if (k.W("set") && kind == "update" && !set) { set = true; continue; }
                if (k.W("select") && ((kind == "insert" && !sel && !values) || t[i - 1].W("union") || t[i - 1].W("all") || t[i - 1].W("except") || t[i - 1].W("intersect")))
                {
                    sel = true;
                    continue;
                }
                if (IsStart(k)) break;
            }
            var toks = t.GetRange(st, i - st);
            var q = new SqlSt { Kind = kind, E = new Ex(toks) };
            if (kind == "select") SelectAssign(q);
            return q;
        }

        /// <summary>SELECT @v = expr, ... FROM ...: the variables to assign and the plain SELECT that feeds them.</summary>
        static void SelectAssign(SqlSt q)
        {
            var t = q.E.T;
            int a = 1;
            if (a < t.Count && (t[a].W("distinct") || t[a].W("all"))) a++;
            if (a < t.Count && t[a].W("top")) a += t[a + 1].O("(") ? Sql.Match(t, a + 1) - a + 1 : 2;
            if (a + 1 >= t.Count || t[a].K != K.Var || !t[a + 1].O("=")) return;
            int b = a;
            for (; b < t.Count; b++)
            {
                if (t[b].O("(")) b = Sql.Match(t, b);
                else if (t[b].W("from") || t[b].W("where") || t[b].W("group") || t[b].W("order") || t[b].W("union")) break;
            }
            var n = t.GetRange(0, a);
            q.Assign = new List<string>();
            foreach (var it in Sql.Split(t, a, b))
            {
                if (t[it[0]].K != K.Var || !t[it[0] + 1].O("=")) throw new SqlErr(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                q.Assign.Add(t[it[0]].S);
                if (q.Assign.Count > 1) n.Add(new Tok(K.Op, ","));
                n.AddRange(t.GetRange(it[0] + 2, it[1] - it[0] - 2));
            }
            n.AddRange(t.GetRange(b, t.Count - b));
            q.E = new Ex(n);
        }

        St Declare()
        {
            i++;
            var d = new Declare();
            while (P().K == K.Var)
            {
                var x = new Decl { Name = P().S };
                i++;
                if (P().W("as")) i++;
                Type(out x.T, out x.Len);
                if (P().O("=")) { i++; x.Init = Eval(Expr(true)); }
                d.L.Add(x);
                if (!P().O(",")) break;
                i++;
            }
            return d;
        }

        void Type(out TT tt, out int len)
        {
            var k = P();
            tt = V.TypeOf(k.S);
            if (tt == TT.None) throw new SqlErr(2715, "Column, parameter, or variable: Cannot find data type " + k.S + ".") { Pos = k.Pos };
            i++;
            len = 0;
            if (P().O("("))
            {
                int j = Sql.Match(t, i);
                // Only an nvarchar with a numeric length keeps a Len; a plain nvarchar keeps 0 and
                // is never truncated here, while SQL Server declares it as nvarchar(1).
                if (tt == TT.NVarChar && P(1).K == K.Num) len = int.Parse(P(1).S);
                i = j + 1;
            }
        }

        List<PP> Params()
        {
            var l = new List<PP>();
            bool paren = P().O("(");
            if (paren) i++;
            while (P().K == K.Var)
            {
                var p = new PP { Name = P().S };
                i++;
                if (P().W("as")) i++;
                Type(out p.T, out p.Len);
                if (P().O("="))
                {
                    bool neg = P(1).O("-");
                    i += neg ? 2 : 1;
                    var v = V.Literal(P());
                    if (v == null) throw Syntax();
                    i++;
                    if (neg) v = v is long ? (object)-(long)v : -(double)V.Coerce(v, TT.Float);
                    p.Default = V.Coerce(v, p.T);
                    p.HasDefault = true;
                }
                if (P().W("output") || P().W("out")) { p.Out = true; i++; }
                l.Add(p);
                if (P().O(",")) i++;
            }
            if (paren && P().O(")")) i++;
            return l;
        }

        public static List<PP> Params(string decl)
        {
            return new Parser(decl).Params();
        }

        St CreateProc()
        {
            int st = P().Pos;
            i += 2;
            string name = P().Id;
            i++;
            // Only the last part of a dotted name is kept, so procedures in different schemas
            // share one name here, unlike SQL Server, where the schema is part of the name.
            while (P().O(".")) { name = P(1).Id; i += 2; }
            var ps = Params();
            if (!P().W("as")) throw Syntax();
            i++;
            var body = new Block();
            while (i < t.Count) { var s = Stmt(); if (s != null) body.L.Add(s); }
            return new CreateProc { Src = src.Substring(st), P = new Proc { Name = name, Params = ps, Body = body } };
        }
    }

    // ---------------- execution ----------------

    class Var { public TT T; public int Len; public object V = DBNull.Value; }

    class Frame
    {
        public Dictionary<string, Var> Vars = new Dictionary<string, Var>();
        public bool InProc, NoCount;
        public long RowCount;
    }

    class RetEx : Exception { public int Value; }

    class Engine
    {
        readonly Db db;
        readonly SqliteConnection cn;
        readonly IOut o;

        public Engine(Db db, IOut o)
        {
            this.db = db;
            this.o = o;
            cn = db.Connect();
        }

        public void Close() { cn.Dispose(); }

        public void RunBatch(string sql)
        {
            Run(new Parser(sql).All(), new Frame());
        }

        void Run(List<St> l, Frame f)
        {
            try { foreach (var s in l) Exec(s, f); }
            catch (RetEx) { }
        }

        /// <summary>An RPC: sp_executesql or a stored procedure. Output parameters get their values back; returns the return status.</summary>
        public int Call(string name, List<Param> ps)
        {
            if (name == "sp_executesql")
            {
                var f = new Frame { InProc = true };
                if (ps.Count > 1 && ps[1].Value is string)
                    foreach (var pp in Parser.Params((string)ps[1].Value)) f.Vars[pp.Name] = new Var { T = pp.T, Len = pp.Len };
                foreach (var a in ps.Skip(2))
                {
                    string n = a.Name.Trim().ToLowerInvariant();
                    Var v;
                    if (!f.Vars.TryGetValue(n, out v)) f.Vars[n] = v = new Var { T = a.Type };
                    v.V = Fit(a.Value, v);
                }
                Run(new Parser((string)ps[0].Value).All(), f);
                foreach (var a in ps.Skip(2)) if (a.Output) a.Value = f.Vars[a.Name.Trim().ToLowerInvariant()].V;
                return 0;
            }
            string pn = name.Trim().TrimEnd(';');
            pn = pn.Substring(pn.LastIndexOf('.') + 1).Trim('[', ']').ToLowerInvariant();
            var p = db.GetProc(cn, pn);
            if (p == null) throw new SqlErr(2812, "Could not find stored procedure '" + name + "'.");
            return Invoke(p, ps);
        }

        int Invoke(Proc p, List<Param> ps)
        {
            var f = new Frame { InProc = true };
            foreach (var pp in p.Params) f.Vars[pp.Name] = new Var { T = pp.T, Len = pp.Len, V = pp.Default };
            var given = new Dictionary<Param, PP>();
            foreach (var a in ps)
            {
                string n = a.Name.Trim().ToLowerInvariant();
                // Arguments are matched by name only, so a positional argument with no name fails
                // with error 8145 here, though SQL Server binds it by position.
                var pp = p.Params.Find(x => x.Name == n);
                if (pp == null) throw new SqlErr(8145, n + " is not a parameter for procedure " + p.Name + ".") { Proc = p.Name };
                // An argument given twice simply overwrites the first here; SQL Server rejects
                // that with error 8143.
                f.Vars[pp.Name].V = Fit(a.Value, f.Vars[pp.Name]);
                given[a] = pp;
            }
            foreach (var pp in p.Params)
                if (!pp.HasDefault && !given.ContainsValue(pp))
                    throw new SqlErr(201, "Procedure or function '" + p.Name + "' expects parameter '" + pp.Name + "', which was not supplied.") { Proc = p.Name };
            int ret = 0;
            try { Exec(p.Body, f); }
            catch (RetEx r) { ret = r.Value; }
            catch (SqlErr e) { if (e.Proc == null) e.Proc = p.Name; throw; }
            // A value flows back only when the caller asks for output and the procedure declares
            // OUTPUT; if only the caller asks, this stub silently returns nothing, whereas SQL
            // Server raises error 8162.
            foreach (var g in given) if (g.Key.Output && g.Value.Out) g.Key.Value = f.Vars[g.Value.Name].V;
            return ret;
        }

        static object Fit(object v, Var var)
        {
            v = V.Coerce(v, var.T);
            var s = v as string;
            return var.Len > 0 && s != null && s.Length > var.Len ? s.Substring(0, var.Len) : v;
        }

        void Assign(Frame f, string name, object v)
        {
            Var var;
            if (!f.Vars.TryGetValue(name, out var)) throw new SqlErr(137, "Must declare the scalar variable \"" + name + "\".");
            var.V = Fit(v, var);
        }

        void Exec(St s, Frame f)
        {
            try
            {
                if (s is Block) foreach (var x in ((Block)s).L) Exec(x, f);
                else if (s is Declare)
                {
                    foreach (var d in ((Declare)s).L)
                    {
                        var v = new Var { T = d.T, Len = d.Len };
                        if (d.Init != null) v.V = Fit(Eval(d.Init, f), v);
                        // Declaring a name again replaces the old variable here, whereas SQL
                        // Server rejects a second DECLARE of the same name in a batch with error
                        // 134.
                        f.Vars[d.Name] = v;
                    }
                }
                else if (s is SetVar) Assign(f, ((SetVar)s).Name, Eval(((SetVar)s).E, f));
                else if (s is If)
                {
                    var x = (If)s;
                    if (Cond(x.Cond, f)) Exec(x.Then, f);
                    else if (x.Else != null) Exec(x.Else, f);
                }
                else if (s is While)
                {
                    var x = (While)s;
                    while (Cond(x.Cond, f)) Exec(x.Body, f);
                }
                else if (s is Ret)
                {
                    var e = ((Ret)s).E;
                    throw new RetEx { Value = e == null ? 0 : (int)(long)V.Coerce(Eval(e, f), TT.Int) };
                }
                else if (s is NoCount) f.NoCount = ((NoCount)s).On;
                else if (s is SqlSt) RunSql((SqlSt)s, f);
                else if (s is CreateProc) { var c = (CreateProc)s; db.SaveProc(cn, c.P.Name, c.Src); }
            }
            catch (SqlErr e) { if (e.Pos < 0) e.Pos = s.Pos; throw; }
            catch (SqliteException e) { throw Map(e, s.Pos); }
        }

        static SqlErr Map(SqliteException e, int pos)
        {
            string m = e.Message.Split('\n').Last().Trim();
            Match x;
            if ((x = Regex.Match(m, "no such table: (.*)")).Success) return new SqlErr(208, "Invalid object name '" + x.Groups[1].Value + "'.") { Pos = pos };
            if ((x = Regex.Match(m, "no such column: (.*)")).Success) return new SqlErr(207, "Invalid column name '" + x.Groups[1].Value + "'.") { Pos = pos };
            if ((x = Regex.Match(m, "NOT NULL constraint failed: (.*)")).Success) return new SqlErr(515, "Cannot insert the value NULL into column '" + x.Groups[1].Value + "'; column does not allow nulls.") { Pos = pos };
            // Every UNIQUE failure becomes 2627 with SQLite's own text; SQL Server words the
            // message differently and reports a duplicate in a unique index as 2601.
            if (m.Contains("UNIQUE constraint failed")) return new SqlErr(2627, "Violation of PRIMARY KEY or UNIQUE constraint: " + m) { Pos = pos };
            if ((x = Regex.Match(m, "near \"(.*)\": syntax error")).Success) return new SqlErr(102, "Incorrect syntax near '" + x.Groups[1].Value + "'.") { Pos = pos };
            // Any other SQLite message turns into error 50000 carrying SQLite's wording, where SQL
            // Server would raise its own error number.
            return new SqlErr(50000, m) { Pos = pos };
        }

        Ctx Ctx(Frame f)
        {
            return new Ctx { Db = db, VarType = n => { Var v; return f.Vars.TryGetValue(n, out v) ? v.T : TT.None; } };
        }

        /// <summary>Translates once; a procedure's statements are shared by the connections.</summary>
        void Prep(Ex x, Frame f, bool select)
        {
            lock (x)
            {
                if (x.Sql != null) return;
                var c = Ctx(f);
                string sql = Sql.Translate(x.T, c);
                x.Vars = c.Vars;
                if (select) x.Types = Sql.SelectTypes(x.T, c);
                x.Sql = sql;
            }
        }

        SqliteCommand Command(Ex x, Frame f)
        {
            var cmd = cn.CreateCommand();
            cmd.CommandText = x.Sql;
            foreach (var n in x.Vars)
            {
                Var v;
                object val;
                if (n == "@_rowcount") val = f.RowCount;
                else if (f.Vars.TryGetValue(n, out v)) val = v.V;
                else throw new SqlErr(137, "Must declare the scalar variable \"" + n + "\".");
                cmd.Parameters.AddWithValue(n, val);
            }
            return cmd;
        }

        object Eval(Ex x, Frame f)
        {
            var k = x.Single;
            if (k != null)
            {
                var lit = V.Literal(k);
                Var v;
                if (lit != null) return lit;
                if (k.S == "@@rowcount") return f.RowCount;
                if (k.K == K.Var && f.Vars.TryGetValue(k.S, out v)) return v.V;
            }
            Prep(x, f, false);
            using (var cmd = Command(x, f)) return V.FromDb(cmd.ExecuteScalar());
        }

        bool Cond(Ex x, Frame f)
        {
            return (long)V.Coerce(Eval(x, f), TT.Int) == 1;
        }

        void RunSql(SqlSt q, Frame f)
        {
            Prep(q.E, f, q.Kind == "select");
            if (q.Kind == "select")
            {
                var r = Query(q.E, f);
                f.RowCount = r.Raw.Count;
                if (q.Assign != null)
                {
                    if (r.Raw.Count > 0)
                        for (int k = 0; k < q.Assign.Count; k++) Assign(f, q.Assign[k], r.Raw[r.Raw.Count - 1][k]);
                    return;
                }
                r.Rows = r.Raw.Select(row => row.Select((v, k) => V.ToNet(v, r.Types[k])).ToArray()).ToList();
                o.Rows(r);
                // A SELECT reports its row count even under NOCOUNT ON, while SQL Server leaves
                // the count out in that case, as this method does for INSERT, UPDATE and DELETE.
                o.Done(f.InProc, 0xC1, r.Rows.Count);
                return;
            }
            int n;
            using (var cmd = Command(q.E, f)) n = cmd.ExecuteNonQuery();
            if (q.Kind == "ddl")
            {
                db.SchemaChanged();
                o.Done(f.InProc, 0, -1);
                return;
            }
            f.RowCount = n;
            o.Done(f.InProc, (ushort)(q.Kind == "insert" ? 0xC3 : q.Kind == "delete" ? 0xC4 : 0xC5), f.NoCount ? -1 : n);
        }

        Result Query(Ex x, Frame f)
        {
            var r = new Result();
            using (var cmd = Command(x, f))
            using (var rd = cmd.ExecuteReader())
            {
                int n = rd.FieldCount;
                r.Names = new string[n];
                r.Types = new TT[n];
                for (int k = 0; k < n; k++)
                {
                    string name = rd.GetName(k);
                    r.Names[k] = name.IndexOfAny(new[] { '(', ' ', '\'', '@' }) >= 0 ? "" : name;
                    r.Types[k] = V.TypeOf(rd.GetDataTypeName(k));
                    if (r.Types[k] == TT.None && x.Types != null && x.Types.Length == n) r.Types[k] = x.Types[k];
                }
                while (rd.Read())
                {
                    var row = new object[n];
                    for (int k = 0; k < n; k++)
                    {
                        try { row[k] = V.FromDb(rd.GetValue(k)); }
                        catch (FormatException) { throw new SqlErr(241, "Conversion failed when converting date and/or time from character string."); }
                    }
                    r.Raw.Add(row);
                }
            }
            for (int k = 0; k < r.Types.Length; k++)
            {
                var vals = r.Raw.Select(row => row[k]).Where(v => !(v is DBNull)).ToList();
                if (r.Types[k] == TT.None)
                    r.Types[k] = vals.Count == 0 ? TT.NVarChar : vals.Select(V.Of).Aggregate((a, b) => a == b ? a : (a == TT.NVarChar || b == TT.NVarChar) ? TT.NVarChar : (TT)Math.Max((int)a, (int)b));
                if (r.Types[k] == TT.Int && vals.Any(v => v is long && ((long)v < int.MinValue || (long)v > int.MaxValue))) r.Types[k] = TT.BigInt;
            }
            return r;
        }
    }
}
