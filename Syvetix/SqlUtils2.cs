/*
 * Runs SQL against SQL Server and turns the results into plain .NET values or a DataTable. Each
 * scalar helper pair takes either SQL text with a connection, which it wraps in a disposable
 * SqlCommand and passes to the SqlCommand overload, or the command itself. The Nullable form maps
 * a missing row or NULL to null, and the plain form replaces that null with the per-type fallback
 * from DefaultParameterValues. The nested reader wrapper copies each row into a dictionary keyed
 * by column name on Read, so its getters can fetch by name with the same null-to-fallback rules.
 * ExecuteToDataTable drives that wrapper, and any Get call needs a prior Read that returned true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace Syvetix
{
	public class SqlUtils2
	{
        /// <summary>
        /// Stays null until the DefaultParameterValues getter first runs and fills it; after that
        /// the same dictionary is shared by every helper and by the nested reader.
        /// </summary>
        private static Dictionary<Type, object> defaultParameterValues = null;

        /// <summary>
        /// Fallback for NULL or missing DateTime results; each get builds a new 1900-01-01 value
        /// with Kind Unspecified.
        /// </summary>
        public static DateTime DateMinValue
        {
            get { return new DateTime(1900, 1, 1); }
        }
		/// <summary>
		/// Rewrites a SELECT into a row count by swapping the select list for COUNT(*) and cutting
		/// any ORDER BY.
		/// </summary>
		public static string GetCountSql(string sql)
		{
			// Keeps everything from the first "FROM" on, so "SELECT a, b FROM T WHERE x=1 ORDER BY
			// a" becomes "SELECT COUNT(*) FROM T WHERE x=1 ORDER BY a" at this point; the search
			// is case-sensitive, and text with no upper-case FROM makes IndexOf return -1 and
			// Substring throw ArgumentOutOfRangeException.
			sql = "SELECT COUNT(*) " + sql.Substring( sql.IndexOf("FROM") );
			// Cuts from the first "ORDER BY" to the end, so the example finishes as "SELECT
			// COUNT(*) FROM T WHERE x=1 " with its trailing space; text without ORDER BY is
			// returned as built above.
			if( sql.IndexOf("ORDER BY") != -1 )
				sql = sql.Substring( 0, sql.IndexOf("ORDER BY") );
			return sql;
		}
        /// <summary>
        /// Copies the rows of every result set the command returns into one DataTable whose columns
        /// come from the first result set.
        /// </summary>
        public static DataTable ExecuteToDataTable(SqlCommand cmd)
        {
            DataTable dt = new DataTable();
            // The cast goes through the implicit operator on GSSqlDataReader2, which wraps the
            // SqlDataReader; leaving the using block closes it through the wrapper's Dispose.
            using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
            {
                // Create columns
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    // Appends dots until the name is unused, so three columns all named Id become
                    // Id, Id. and Id..; adding a second column with the same name would make
                    // DataTable throw DuplicateNameException.
                    while (dt.Columns.Contains(name))
                        name = name + ".";
                    // Column types come from the first result set only, since this loop runs once
                    // before any rows are read.
                    DataColumn col = new DataColumn(name, reader.GetFieldType(i));
                    dt.Columns.Add(col);
                }

                // Add rows
                do
                {
                    // Runs once per result set through the surrounding do/while on NextResult;
                    // rows of later sets are written into the first set's columns by position.
                    // Read must succeed before the indexer is used, because Get throws while no
                    // row is cached.
                    while (reader.Read())
                    {
                        DataRow row = dt.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // The int indexer goes through Get(int), which reads the live reader
                            // by position and has already turned DBNull into null; this stores
                            // DBNull.Value again, the DataTable marker for an empty cell.
                            if (reader[i] == null)
                                row[i] = DBNull.Value;
                            else
                                row[i] = reader[i];
                        }
                        dt.Rows.Add(row);
                    }
                }
                while (reader.NextResult());
            }
            return dt;
        }

		/// <summary>
		/// Maps each supported value type to the value returned instead of NULL or a missing row:
		/// zero for the numeric types, false for bool, Guid.Empty, a space for char and 1900-01-01
		/// for DateTime. It is built on the first get and reused afterwards; a type with no entry
		/// would make the indexer throw KeyNotFoundException.
		/// </summary>
		protected static Dictionary<Type, object> DefaultParameterValues
		{
			get
			{
				if( defaultParameterValues == null )
				{
					defaultParameterValues = new Dictionary<Type,object>();
					defaultParameterValues.Add( typeof(int), default(int) );
					defaultParameterValues.Add( typeof(Int16), default(Int16) );
					defaultParameterValues.Add( typeof(Int64), default(Int64) );
					// DateMinValue is used instead of default(DateTime), which is year 1, a date
					// below the lowest value the SQL Server datetime type accepts.
					defaultParameterValues.Add( typeof(DateTime), DateMinValue );
					defaultParameterValues.Add( typeof(decimal), default(decimal) );
					defaultParameterValues.Add( typeof(double), default(double) );
					defaultParameterValues.Add( typeof(bool), default(bool) );
					// A space, not default(char), which is the NUL character.
					defaultParameterValues.Add( typeof(char), ' ' );
					defaultParameterValues.Add( typeof(Guid), default(Guid) );
					defaultParameterValues.Add( typeof(byte), default(byte) );
				}
				return defaultParameterValues;
			}
		}

		#region ExecuteScalarString
		public static string ExecuteScalarString( string sql , SqlConnection con )
		{
			// The command is disposed once the result is returned; the connection is left as it is
			// and must already be open for ExecuteScalar to run.
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarString( cmd );
		}
		public static string ExecuteScalarString( SqlCommand cmd )
		{
			// ExecuteScalar gives null when the query returns no rows and DBNull.Value when the
			// first column of the first row is NULL; both become null here.
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// No conversion is done, so a non-string result such as a number throws
			// InvalidCastException.
			return (string)o;
		}
		#endregion

		#region ExecuteScalarInt
		public static int ExecuteScalarInt( string sql , SqlConnection con )
		{
			// A null from the Nullable form becomes 0, so callers cannot tell a stored 0 from no
			// row or NULL; use ExecuteScalarIntNullable when that matters.
			return ExecuteScalarIntNullable(sql, con) ?? (int)DefaultParameterValues[typeof(int)];
		}
		public static int ExecuteScalarInt( SqlCommand cmd )
		{
			return ExecuteScalarIntNullable(cmd) ?? (int)DefaultParameterValues[typeof(int)];
		}
		public static int? ExecuteScalarIntNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarIntNullable( cmd );
		}
		public static int? ExecuteScalarIntNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// Unboxing needs the boxed value to be exactly int, so a bigint, smallint or decimal
			// result, for example from COUNT_BIG or SUM over decimals, throws InvalidCastException
			// instead of converting.
			return (int)o;
		}
		#endregion

		#region ExecuteScalarDateTime
		public static DateTime ExecuteScalarDateTime( string sql , SqlConnection con )
		{
			// No row or NULL gives 1900-01-01 from DateMinValue.
			return ExecuteScalarDateTimeNullable(sql, con) ?? (DateTime)DefaultParameterValues[typeof(DateTime)];
		}
		public static DateTime ExecuteScalarDateTime( SqlCommand cmd )
		{
			return ExecuteScalarDateTimeNullable(cmd) ?? (DateTime)DefaultParameterValues[typeof(DateTime)];
		}
		public static DateTime? ExecuteScalarDateTimeNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarDateTimeNullable( cmd );
		}
		public static DateTime? ExecuteScalarDateTimeNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			return (DateTime)o;
		}
		#endregion

		#region ExecuteScalarDecimal
		public static decimal ExecuteScalarDecimal( string sql , SqlConnection con )
		{
			return ExecuteScalarDecimalNullable(sql, con) ?? (decimal)DefaultParameterValues[typeof(decimal)];
		}
		public static decimal ExecuteScalarDecimal( SqlCommand cmd )
		{
			return ExecuteScalarDecimalNullable(cmd) ?? (decimal)DefaultParameterValues[typeof(decimal)];
		}
		public static decimal? ExecuteScalarDecimalNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarDecimalNullable( cmd );
		}
		public static decimal? ExecuteScalarDecimalNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// SQL Server decimal, numeric and money columns arrive boxed as decimal; an int or
			// float result fails this unboxing.
			return (decimal)o;
		}
		#endregion

		#region ExecuteScalarBool
		public static bool ExecuteScalarBool( string sql , SqlConnection con )
		{
			return ExecuteScalarBoolNullable(sql, con) ?? (bool)DefaultParameterValues[typeof(bool)];
		}
		public static bool ExecuteScalarBool( SqlCommand cmd )
		{
			return ExecuteScalarBoolNullable(cmd) ?? (bool)DefaultParameterValues[typeof(bool)];
		}
		public static bool? ExecuteScalarBoolNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarBoolNullable( cmd );
		}
		public static bool? ExecuteScalarBoolNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// A SQL Server bit column arrives as bool; an int 0 or 1 result throws
			// InvalidCastException.
			return (bool)o;
		}
		#endregion

		#region ExecuteScalarChar
		public static char ExecuteScalarChar( string sql , SqlConnection con )
		{
			// No row or NULL gives a space character.
			return ExecuteScalarCharNullable(sql, con) ?? (char)DefaultParameterValues[typeof(char)];
		}
		public static char ExecuteScalarChar( SqlCommand cmd )
		{
			return ExecuteScalarCharNullable(cmd) ?? (char)DefaultParameterValues[typeof(char)];
		}
		public static char? ExecuteScalarCharNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarCharNullable( cmd );
		}
		public static char? ExecuteScalarCharNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// SqlClient returns char and nchar columns as string, so this cast needs a value that
			// is already a boxed char.
			return (char)o;
		}
		#endregion

		#region ExecuteScalarShort
		public static short ExecuteScalarShort( string sql , SqlConnection con )
		{
			// typeof(short) is the same Type as typeof(Int16), so this finds the Int16 entry.
			return ExecuteScalarShortNullable(sql, con) ?? (short)DefaultParameterValues[typeof(short)];
		}
		public static short ExecuteScalarShort( SqlCommand cmd )
		{
			return ExecuteScalarShortNullable(cmd) ?? (short)DefaultParameterValues[typeof(short)];
		}
		public static short? ExecuteScalarShortNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarShortNullable( cmd );
		}
		public static short? ExecuteScalarShortNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// A SQL Server smallint arrives boxed as short; tinyint arrives as byte and fails
			// here.
			return (short)o;
		}
		#endregion

		#region ExecuteScalarLong
		public static long ExecuteScalarLong( string sql , SqlConnection con )
		{
			// typeof(long) and typeof(Int64) are the same key, so the fallback is 0.
			return ExecuteScalarLongNullable(sql, con) ?? (long)DefaultParameterValues[typeof(long)];
		}
		public static long ExecuteScalarLong( SqlCommand cmd )
		{
			return ExecuteScalarLongNullable(cmd) ?? (long)DefaultParameterValues[typeof(long)];
		}
		public static long? ExecuteScalarLongNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarLongNullable( cmd );
		}
		public static long? ExecuteScalarLongNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			return (long)o;
		}
		#endregion

		#region ExecuteScalarDouble
		public static double ExecuteScalarDouble( string sql , SqlConnection con )
		{
			return ExecuteScalarDoubleNullable(sql, con) ?? (double)DefaultParameterValues[typeof(double)];
		}
		public static double ExecuteScalarDouble( SqlCommand cmd )
		{
			return ExecuteScalarDoubleNullable(cmd) ?? (double)DefaultParameterValues[typeof(double)];
		}
		public static double? ExecuteScalarDoubleNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarDoubleNullable( cmd );
		}
		public static double? ExecuteScalarDoubleNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			// A SQL Server float arrives as double; real arrives as float and decimal as decimal,
			// and both throw InvalidCastException here.
			return (double)o;
		}
		#endregion

		#region ExecuteScalarGuid
		public static Guid ExecuteScalarGuid( string sql , SqlConnection con )
		{
			// No row or NULL gives Guid.Empty, all zero bits.
			return ExecuteScalarGuidNullable(sql, con) ?? (Guid)DefaultParameterValues[typeof(Guid)];
		}
		public static Guid ExecuteScalarGuid( SqlCommand cmd )
		{
			return ExecuteScalarGuidNullable(cmd) ?? (Guid)DefaultParameterValues[typeof(Guid)];
		}
		public static Guid? ExecuteScalarGuidNullable( string sql , SqlConnection con )
		{
			using( SqlCommand cmd = new SqlCommand( sql , con ) )
				return ExecuteScalarGuidNullable( cmd );
		}
		public static Guid? ExecuteScalarGuidNullable( SqlCommand cmd )
		{
			Object o = cmd.ExecuteScalar();
			if( o==null || o==DBNull.Value )
				return null;
			return (Guid)o;
		}
		#endregion

        #region ExecuteScalarFile
        public static byte[] ExecuteScalarFile(string sql, SqlConnection con)
        {
            using (SqlCommand cmd = new SqlCommand(sql, con))
                return ExecuteScalarFile(cmd);
        }
        /// <summary>
        /// No fallback value exists for byte arrays: no row or NULL gives null, and varbinary or
        /// image data arrives as byte[].
        /// </summary>
        public static byte[] ExecuteScalarFile(SqlCommand cmd)
        {
            Object o = cmd.ExecuteScalar();
            if (o == null || o == DBNull.Value)
                return null;
            return (byte[])o;
        }
        #endregion
        
        #region GSSqlDataReader2
        /// <summary>
        /// Wraps a SqlDataReader and, on each successful Read, copies the row into a dictionary
        /// keyed by column name, so name lookups use the cached row while index lookups read the
        /// live reader. The plain typed getters turn NULL into the DefaultParameterValues fallback,
        /// and the Nullable getters return null.
        /// </summary>
        public class GSSqlDataReader2 : IDisposable
        {
            private SqlDataReader dataReader = null;
            /// <summary>
            /// Holds the last row read; it is null before the first Read, after a Read that
            /// returned false and after NextResult, and Get throws while it is null.
            /// </summary>
            private Dictionary<string, object> currentRow = null;
            /// <summary>
            /// Column name to type, filled either by GetFieldType(string) or by the first
            /// successful Read, whichever comes first; NextResult does not clear it.
            /// </summary>
            private Dictionary<string, Type> dataTypes = null;

            public GSSqlDataReader2(SqlDataReader sqlDataReader)
            {
                this.dataReader = sqlDataReader;
            }

            /// <summary>
            /// Lets a SqlDataReader, such as the result of cmd.ExecuteReader(), be assigned
            /// directly to a GSSqlDataReader2 variable.
            /// </summary>
            public static implicit operator GSSqlDataReader2(SqlDataReader sdr)
            {
                return new GSSqlDataReader2(sdr);
            }

            public int GetOrdinal(string name) { return dataReader.GetOrdinal(name); }
            public int RecordsAffected { get { return dataReader.RecordsAffected; } }
            public int FieldCount { get { return dataReader.FieldCount; } }
            public Type GetFieldType(int index) { return dataReader.GetFieldType(index); }
            public Type GetFieldType(string name)
            {
                // Builds the name-to-type map from the reader's current columns the first time it
                // is needed, then answers from the map; an unknown name throws with the name in
                // the message.
                if (dataTypes == null)
                {
                    dataTypes = new Dictionary<string, Type>();
                    for (int i = 0; i < dataReader.FieldCount; i++)
                    {
                        string key = dataReader.GetName(i);
                        Type value = dataReader.GetFieldType(i);
                        dataTypes.Add(key, value);
                    }
                }
                if (dataTypes.ContainsKey(name))
                    return dataTypes[name];
                else
                    throw new Exception(string.Format("The column '{0}' does not exist in the GSSqlDataReader2.", name));
            }
            public object[] GetValues(object[] values) { return currentRow.Values.ToArray(); }
            public DataTable GetSchemaTable() { return dataReader.GetSchemaTable(); }
            /// <summary>
            /// Drops the cached row, so Get fails until Read succeeds on the new result set.
            /// </summary>
            public bool NextResult() { currentRow = null; return dataReader.NextResult(); }
            public string GetName(int index) { return dataReader.GetName(index); }
            public void Close() { dataReader.Close(); }
            /// <summary>
            /// Advances the reader and, when a row exists, copies every column into a fresh
            /// currentRow dictionary. It returns the SqlDataReader.Read result unchanged, and
            /// leaves currentRow null when there is no row.
            /// </summary>
            public bool Read()
            {
                // Attempt to just read the datareader.
                bool throw_error = dataReader.Read();

                // Clear last read row.
                currentRow = null;

                // Check to see if a row was read.
                if (throw_error)
                {
                    // Check to see if we're creating a new data type object.
                    bool createdNewDataTypes = false;
                    // The type map is only filled during this read when nothing built it earlier;
                    // createdNewDataTypes stops later reads from adding the keys again, which
                    // Dictionary.Add would reject.
                    if (dataTypes == null)
                    {
                        dataTypes = new Dictionary<string, Type>();
                        createdNewDataTypes = true;
                    }

                    // Grab the row of data and slam it into the currentRow dictionary.
                    currentRow = new Dictionary<string, object>();
                    for (int i = 0; i < dataReader.FieldCount; i++)
                    {
                        string key = dataReader.GetName(i);
                        // With duplicate column names, such as two Id columns from a join, only
                        // the first is kept for name lookups; Get(int) still reaches the second by
                        // position.
                        if (!currentRow.ContainsKey(key))
                        {
                            // Create the type list if we need to.
                            if (createdNewDataTypes)
                            {
                                // Add the column's type to the type list.
                                Type type = dataReader.GetFieldType(i);
                                dataTypes.Add(key, type);
                            }

                            // Next port of call.  Grab the data and hydrate the dictionary.
                            object value = null;
                            // NULL is stored as null instead of DBNull.Value, so the typed getters
                            // only have to test for null.
                            if (!dataReader.IsDBNull(i))
                            {
                                value = dataReader.GetValue(i);
                            }

                            currentRow.Add(key, value);
                        }
                    }
                }

                // Return the status of the last row grabbed from the DataReader row.
                return throw_error;
            }
            /// <summary>
            /// Looks up the cached row by exact column name, using the default case-sensitive
            /// string comparer of Dictionary.
            /// </summary>
            public object Get(string name)
            {
                if (currentRow == null)
                {
                    throw new Exception("The GSSqlDataReader2 did not retrieve a row of data on the last Read().  "
                        + "Either you have not called Read() or there are no more rows of data available.");
                }
                if (currentRow.ContainsKey(name))
                    return currentRow[name];
                else
                    throw new Exception(string.Format("The column '{0}' does not exist in the GSSqlDataReader2.", name));
            }
            public object Get(int index)
            {
                if (currentRow == null)
                {
                    throw new Exception("The GSSqlDataReader2 did not retrieve a row of data on the last Read().  "
                        + "Either you have not called Read() or there are no more rows of data available.");
                }
                // Index reads skip currentRow and go to the live reader, though they still need a
                // prior successful Read; with FieldCount 3, index 3 or -1 throws here.
                if (index >= dataReader.FieldCount || index < 0)
                    throw new Exception(string.Format("The index '{0}' does not exist in the GSSqlDataReader2.", index));
                object value = dataReader.GetValue(index);
                if (value == DBNull.Value)
                    return null;
                return value;
            }
            public object this[string name] { get { return Get(name); } }
            public object this[int index] { get { return Get(index); } }

            /// <summary>
            /// The name overload trims leading and trailing whitespace, so a char(10) value stored
            /// as "ab" with padding returns "ab"; the index overload below returns the text
            /// untrimmed.
            /// </summary>
            public string GetString(string name)
            {
                object value = Get(name);
                if (value == null)
                    return null;
                else if (value is string)
                {
                    return ((string)value).Trim();
                }
                else
                    return value.ToString().Trim();
            }
            public string GetString(int index)
            {
                object value = Get(index);
                if (value == null)
                    return null;
                else if (value is string)
                    return (string)value;
                else
                    return value.ToString();
            }
            public int GetInt(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (int)DefaultParameterValues[typeof(int)];
                // A NULL column gives 0; any value that is not a boxed int throws
                // InvalidCastException on unboxing.
                return (int)value;
            }
            public int GetInt(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (int)DefaultParameterValues[typeof(int)];
                return (int)value;
            }
            /// <summary>
            /// Null passes through as null; a non-null value must be a boxed int or the cast
            /// throws.
            /// </summary>
            public int? GetIntNullable(string name) { return (int?)Get(name); }
            public int? GetIntNullable(int index) { return (int?)Get(index); }
            /// <summary>
            /// A SQL Server tinyint arrives boxed as byte; NULL gives 0.
            /// </summary>
            public byte GetByte(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (byte)DefaultParameterValues[typeof(byte)];
                return (byte)value;
            }
            public byte GetByte(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (byte)DefaultParameterValues[typeof(byte)];
                return (byte)value;
            }
            public byte? GetByteNullable(string name) { return (byte?)Get(name); }
            public byte? GetByteNullable(int index) { return (byte?)Get(index); }
            public DateTime GetDateTime(string name)
            {
                object value = Get(name);
                // A NULL column gives 1900-01-01 from DateMinValue.
                if (value == null)
                    return (DateTime)DefaultParameterValues[typeof(DateTime)];
                return (DateTime)value;
            }
            public DateTime GetDateTime(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (DateTime)DefaultParameterValues[typeof(DateTime)];
                return (DateTime)value;
            }
            public DateTime? GetDateTimeNullable(string name) { return (DateTime?)Get(name); }
            public DateTime? GetDateTimeNullable(int index) { return (DateTime?)Get(index); }
            public decimal GetDecimal(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (decimal)DefaultParameterValues[typeof(decimal)];
                return (decimal)value;
            }
            public decimal GetDecimal(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (decimal)DefaultParameterValues[typeof(decimal)];
                return (decimal)value;
            }
            public decimal? GetDecimalNullable(string name) { return (decimal?)Get(name); }
            public decimal? GetDecimalNullable(int index) { return (decimal?)Get(index); }
            public bool GetBool(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (bool)DefaultParameterValues[typeof(bool)];
                return (bool)value;
            }
            public bool GetBool(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (bool)DefaultParameterValues[typeof(bool)];
                return (bool)value;
            }
            public bool? GetBoolNullable(string name) { return (bool?)Get(name); }
            public bool? GetBoolNullable(int index) { return (bool?)Get(index); }
            public char GetChar(string name)
            {
                object value = Get(name);
                // A NULL column gives a space character.
                if (value == null)
                    return (char)DefaultParameterValues[typeof(char)];
                return (char)value;
            }
            public char GetChar(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (char)DefaultParameterValues[typeof(char)];
                return (char)value;
            }
            public char? GetCharNullable(string name) { return (char?)Get(name); }
            public char? GetCharNullable(int index) { return (char?)Get(index); }
            /// <summary>
            /// Reads a SQL Server smallint; NULL gives 0.
            /// </summary>
            public Int16 GetShort(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (Int16)DefaultParameterValues[typeof(Int16)];
                return (Int16)value;
            }
            public Int16 GetShort(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (Int16)DefaultParameterValues[typeof(Int16)];
                return (Int16)value;
            }
            public Int16? GetShortNullable(string name) { return (Int16?)Get(name); }
            public Int16? GetShortNullable(int index) { return (Int16?)Get(index); }
            /// <summary>
            /// Reads a SQL Server bigint; NULL gives 0.
            /// </summary>
            public Int64 GetLong(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (Int64)DefaultParameterValues[typeof(Int64)];
                return (Int64)value;
            }
            public Int64 GetLong(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (Int64)DefaultParameterValues[typeof(Int64)];
                return (Int64)value;
            }
            public Int64? GetLongNullable(string name) { return (Int64?)Get(name); }
            public Int64? GetLongNullable(int index) { return (Int64?)Get(index); }
            public double GetDouble(string name)
            {
                object value = Get(name);
                if (value == null)
                    return (double)DefaultParameterValues[typeof(double)];
                return (double)value;
            }
            public double GetDouble(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (double)DefaultParameterValues[typeof(double)];
                return (double)value;
            }
            public double? GetDoubleNullable(string name) { return (double?)Get(name); }
            public double? GetDoubleNullable(int index) { return (double?)Get(index); }
            public Guid GetGuid(string name)
            {
                object value = Get(name);
                // A NULL column gives Guid.Empty.
                if (value == null)
                    return (Guid)DefaultParameterValues[typeof(Guid)];
                return (Guid)value;
            }
            public Guid GetGuid(int index)
            {
                object value = Get(index);
                if (value == null)
                    return (Guid)DefaultParameterValues[typeof(Guid)];
                return (Guid)value;
            }
            public Guid? GetGuidNullable(string name) { return (Guid?)Get(name); }
            public Guid? GetGuidNullable(int index) { return (Guid?)Get(index); }
            public byte[] GetFile(string name)
            {
                object value = Get(name);
                // No fallback value: a NULL column gives null, since casting a null object to
                // byte[] yields null.
                return (byte[])value;
            }
            public byte[] GetFile(int index)
            {
                object value = Get(index);
                return (byte[])value;
            }

            /// <summary>
            /// Closes the wrapped reader and discards any exception from Close, so leaving a using
            /// block after an earlier exception does not replace it with a new one.
            /// </summary>
            public void Dispose()
            {
                if (dataReader != null)
                {
                    try
                    {
                        dataReader.Close();
                    }
                    catch { }
                }
            }
        }
        #endregion
    }
}
