// Stand-in for Microsoft SQL Server: the T-SQL functions SQLite lacks, as SQLite user functions
// (getdate, dateadd, datediff, datalength, convert/cast).
using System;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Fn
    {
        public static void Register()
        {
            foreach (var t in typeof(Fn).Assembly.GetTypes())
                if (t.IsDefined(typeof(SqliteFunctionAttribute), false)) SqliteFunction.RegisterFunction(t);
        }

        public static bool Null(object[] a) { return a.Any(x => x == null || x is DBNull); }

        public static long Long(object v) { return (long)V.Coerce(v, TT.BigInt); }

        public static DateTime Add(string part, long n, DateTime d)
        {
            switch (part)
            {
                case "year": case "yy": case "yyyy": return d.AddYears((int)n);
                case "month": case "mm": case "m": return d.AddMonths((int)n);
                case "day": case "dd": case "d": return d.AddDays(n);
                case "hour": case "hh": return d.AddHours(n);
                case "minute": case "mi": case "n": return d.AddMinutes(n);
                case "second": case "ss": case "s": return d.AddSeconds(n);
            }
            // Only year, month, day, hour, minute and second parts are handled, so parts such as
            // quarter, week or millisecond give error 155 here, though SQL Server accepts them.
            throw new SqlErr(155, "'" + part + "' is not a recognized dateadd option.");
        }

        /// <summary>DATEDIFF counts the boundaries of the part crossed between a and b.</summary>
        public static long Diff(string part, DateTime a, DateTime b)
        {
            long unit;
            switch (part)
            {
                case "year": case "yy": case "yyyy": return b.Year - a.Year;
                case "month": case "mm": case "m": return b.Year * 12 + b.Month - a.Year * 12 - a.Month;
                case "day": case "dd": case "d": unit = TimeSpan.TicksPerDay; break;
                case "hour": case "hh": unit = TimeSpan.TicksPerHour; break;
                case "minute": case "mi": case "n": unit = TimeSpan.TicksPerMinute; break;
                case "second": case "ss": case "s": unit = TimeSpan.TicksPerSecond; break;
                default: throw new SqlErr(155, "'" + part + "' is not a recognized datediff option.");
            }
            return b.Ticks / unit - a.Ticks / unit;
        }

        /// <summary>CONVERT(type, v) and CAST(v AS type).</summary>
        public static object Convert(string type, object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            TT tt = V.TypeOf(type);
            if (tt == TT.None) throw new SqlErr(243, "Type " + type + " is not a defined system type.");
            v = V.Coerce(v, tt);
            int p = type.IndexOf('('), len;
            var s = v as string;
            if (tt == TT.NVarChar && p > 0 && int.TryParse(type.Substring(p + 1).TrimEnd(')'), out len) && s.Length > len) return s.Substring(0, len);
            return v;
        }
    }

    [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    class FGetDate : SqliteFunction { public override object Invoke(object[] a) { return V.Fmt(DateTime.Now); } }

    [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FDateAdd : SqliteFunction
    {
        public override object Invoke(object[] a) { return Fn.Null(a) ? (object)DBNull.Value : V.Fmt(Fn.Add((string)a[0], Fn.Long(a[1]), V.Date(a[2]))); }
    }

    [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    class FDateDiff : SqliteFunction
    {
        public override object Invoke(object[] a) { return Fn.Null(a) ? (object)DBNull.Value : Fn.Diff((string)a[0], V.Date(a[1]), V.Date(a[2])); }
    }

    [SqliteFunction(Name = "datalength", Arguments = 1, FuncType = FunctionType.Scalar)]
    class FDataLength : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            if (Fn.Null(a)) return DBNull.Value;
            if (a[0] is byte[]) return (long)((byte[])a[0]).Length;
            if (a[0] is string) return 2L * ((string)a[0]).Length;
            return a[0] is double ? 8L : 4L;
        }
    }

    [SqliteFunction(Name = "convert_", Arguments = -1, FuncType = FunctionType.Scalar)]
    class FConvert : SqliteFunction
    {
        public override object Invoke(object[] a)
        {
            // Only the first two arguments are read, so a CONVERT style code has no effect here,
            // whereas SQL Server formats dates and numbers by it.
            return Fn.Convert((string)a[0], a[1]);
        }
    }
}
