// Stand-in for SQL Server: T-SQL column types, the CLR values they arrive as, and how values are kept in SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    static class Types
    {
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Families from the highest to the lowest data type precedence of T-SQL.</summary>
        static readonly string[] Precedence = { "datetime", "float", "decimal", "bigint", "int", "smallint", "tinyint", "bit", "nvarchar", "varbinary" };

        static readonly Dictionary<string, Type> Clr = new Dictionary<string, Type>
        {
            { "bit", typeof(bool) }, { "tinyint", typeof(byte) }, { "smallint", typeof(short) }, { "int", typeof(int) },
            { "bigint", typeof(long) }, { "float", typeof(double) },
        };

        /// <summary>The family a T-SQL type name belongs to ("money" and "numeric(9,2)" are decimal), or null for none.</summary>
        public static string Family(string type)
        {
            string name = Regex.Match((type ?? "").ToLowerInvariant(), "[a-z0-9_]+").Value;
            switch (name)
            {
                case "": return null;
                case "bit": case "tinyint": case "smallint": case "int": case "bigint": case "float": return name;
                case "integer": return "int";
                case "decimal": case "numeric": case "money": return "decimal";
                case "datetime": case "smalldatetime": return "datetime";
                case "varbinary": return "varbinary";
                default: return "nvarchar";
            }
        }

        /// <summary>The type of an expression over two operands: the one of higher precedence.</summary>
        public static string Higher(string a, string b)
        {
            if (Family(a) == null) return b;
            if (Family(b) == null) return a;
            return Array.IndexOf(Precedence, Family(a)) <= Array.IndexOf(Precedence, Family(b)) ? a : b;
        }

        /// <summary>The type SQLite computes with for a CAST to a T-SQL type.</summary>
        public static string SqliteType(string type)
        {
            switch (Family(type))
            {
                case "decimal": case "float": return "REAL";
                case "datetime": case "nvarchar": return "TEXT";
                case "varbinary": return "BLOB";
                default: return "INTEGER";
            }
        }

        /// <summary>A result column: the declared type of a table column, else the inferred type of its expression,
        /// else the type of its values. A decimal keeps its declared scale, else the largest scale of its values.</summary>
        public static Column Describe(string name, string declared, string inferred, List<object[]> rows, int i)
        {
            string type = Family(declared) != null ? declared : inferred;
            var column = new Column { Name = name, Type = Family(type) ?? OfValues(rows.Select(r => r[i])) };
            Match scale = Regex.Match(type ?? "", @"\(\s*\d+\s*,\s*(\d+)\s*\)");
            if (column.Type != "decimal") return column;
            column.Scale = scale.Success ? int.Parse(scale.Groups[1].Value)
                : Regex.IsMatch(type ?? "", "money", RegexOptions.IgnoreCase) ? 4
                : Family(declared) != null ? 0
                : Math.Min(10, rows.Select(r => r[i] == null ? 0 : decimal.GetBits((decimal)Convert(r[i], "decimal"))[3] >> 16 & 0xFF).DefaultIfEmpty().Max());
            return column;
        }

        static string OfValues(IEnumerable<object> values)
        {
            var present = values.Where(v => v != null).ToList();
            if (present.Count == 0) return "int";
            if (present.Any(v => v is double)) return "decimal";
            if (present.All(v => v is long)) return present.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? "int" : "bigint";
            return Family(present[0].GetType() == typeof(byte[]) ? "varbinary" : present[0] is DateTime ? "datetime" : present[0] is decimal ? "decimal" : "nvarchar");
        }

        /// <summary>A value read from SQLite as the CLR type of its column's family, or null for NULL.</summary>
        public static object Convert(object value, string family)
        {
            if (value == null || value is DBNull) return null;
            switch (family)
            {
                case "nvarchar": return value is DateTime d ? Canonical(d) : value is byte[] b ? Encoding.UTF8.GetString(b) : System.Convert.ToString(value, Invariant);
                case "varbinary": return value as byte[] ?? Encoding.UTF8.GetBytes(value.ToString());
                case "datetime": return value is DateTime ? value : DateTime.Parse(value.ToString(), Invariant);
                case "decimal": return System.Convert.ToDecimal(value, Invariant);
                default: return System.Convert.ChangeType(value, Clr[family], Invariant);
            }
        }

        /// <summary>A parameter value as SQLite keeps it: dates as canonical text, booleans as 1/0, numbers as
        /// 64-bit integers or doubles.</summary>
        public static object ToSqlite(object value)
        {
            switch (value)
            {
                case null: return DBNull.Value;
                case DateTime d: return Canonical(d);
                case bool b: return b ? 1L : 0L;
                case decimal m: return (double)m;
                case float f: return (double)f;
                case byte _: case short _: case int _: return System.Convert.ToInt64(value);
                default: return value;
            }
        }

        /// <summary>A parameter value converted to the declared type of a procedure's parameter.</summary>
        public static object Coerce(object value, string type)
        {
            if (value == null) return null;
            switch (Family(type))
            {
                case "bit": case "tinyint": case "smallint": case "int": case "bigint": return System.Convert.ToInt64(value, Invariant);
                case "decimal": case "float": return System.Convert.ToDouble(value, Invariant);
                case "datetime": return System.Convert.ToDateTime(value, Invariant);
                case "nvarchar": return value is DateTime d ? Canonical(d) : System.Convert.ToString(value, Invariant);
                default: return value;
            }
        }

        /// <summary>Dates are kept as text that sorts and compares like the dates: "yyyy-MM-dd" at midnight, else
        /// with the time ("yyyy-MM-dd HH:mm:ss" and milliseconds when there are any).</summary>
        public static string Canonical(DateTime d)
        {
            return d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", Invariant) : d.ToString("yyyy-MM-dd HH:mm:ss.FFF", Invariant);
        }
    }
}
