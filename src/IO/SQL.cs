/*
 * Runs queries and commands against Oracle or SQL Server through Dapper. It picks a connection
 * string by database-type key from the lazily loaded SQLConnectionStrings setting. Overloads
 * without a table open an Oracle connection, and those with a table open a SqlConnection whose
 * connection string gets the table formatted into it. Each call opens its own connection and
 * disposes it when done. All calls share the static ShowSQLErrors and ThrowSQLErrors switches,
 * which decide whether a failure is logged, rethrown, or turned into an empty or default result.
 * Query results can also be serialized to JSON or turned into the text of a C# class whose
 * property types are inferred from the returned values.
 */
using DefLogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace DNA.IO
{
    public class SQL
    {
        /// <summary>
        /// Cache for the setting; it stays null while the setting is missing, so each access tries
        /// to load it again.
        /// </summary>
        private static Dictionary<string, string> sqlconnectionstring = null;
        public static bool ShowSQLErrors = true;
        public static bool ThrowSQLErrors = true;
        public static Dictionary<string, string> SQLConnectionString
        {
            get
            {
                if (sqlconnectionstring == null)
                {
                    sqlconnectionstring = Settings.GetConfigValue<Dictionary<string, string>>("SQLConnectionStrings");
                }
                // When nothing loaded, a new empty dictionary is handed out on each access, so
                // entries added to it are not kept.
                return sqlconnectionstring ?? new Dictionary<string, string>();
            }
            set
            {
                sqlconnectionstring = value;
            }
        }

        /// <summary>
        /// Returns the string stored under DBType. An empty or unknown DBType falls back to the
        /// first value the dictionary enumerates, and no configured strings gives null.
        /// </summary>
        public static string GetConnectionString(string DBType = "")
        {
            if(SQLConnectionString.Count > 0)
            {
                if( !string.IsNullOrEmpty(DBType) && SQLConnectionString.ContainsKey(DBType))
                    return SQLConnectionString[DBType];
                else
                    return SQLConnectionString.Values?.FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Returns the whole text of SqlScripts/&lt;filename&gt;.sql at the path resolved by
        /// Disk.MapPath; a missing file makes File.ReadAllText throw.
        /// </summary>
        public static string GetSql(string filename)
        {
            return File.ReadAllText(Disk.MapPath($"SqlScripts/{filename}.sql", true));
        }

        public static List<T> GetData<T>(string query, string DBType = "Oracle")
        {
            try
            {
                // DBType only chooses the connection string; this overload always uses the Oracle
                // provider.
                using (Oracle.ManagedDataAccess.Client.OracleConnection con = new Oracle.ManagedDataAccess.Client.OracleConnection(GetConnectionString(DBType)))
                {
                    // A newly constructed connection starts Closed, so Open always runs here.
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // ToList pulls every row into memory before the using block disposes the
                    // connection.
                    return Dapper.SqlMapper.Query<T>(con, query).ToList();
                }
            }
            catch(Exception ex)
            {
                // With both switches at their default of true, the error is logged and then
                // rethrown; the empty list is returned only when ThrowSQLErrors is false.
                if (ShowSQLErrors)
                    Log.E("DNASQL ERROR", ex.ToString());
                if (ThrowSQLErrors)
                    throw ex;
                return new List<T>();
            }
        }


        public static List<T> GetData<T>(string query, string table, string DBType = "MSSQL")
        {
            try
            {
                // The table value fills the {0} placeholder of the chosen connection string, e.g.
                // a string containing Database={0} with table Sales becomes Database=Sales. A null
                // connection string makes string.Format throw, and the catch below handles that.
                using (SqlConnection con = new SqlConnection(string.Format(GetConnectionString(DBType), table)))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    return Dapper.SqlMapper.Query<T>(con, query).ToList();
                }
            }
            catch (Exception ex)
            {
                if (ShowSQLErrors)
                    Log.E("DNASQL ERROR", ex.ToString());
                if (ThrowSQLErrors)
                    throw ex;
                return new List<T>();
            }
        }

        /// <returns>
        /// -1 : Failure
        /// 0 : Success
        /// </returns>
        public static int ExecuteData(Action<IDbConnection> act, string DBType = "Oracle")
        {
            try
            {
                using (IDbConnection con = new Oracle.ManagedDataAccess.Client.OracleConnection(GetConnectionString(DBType)))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // The callback runs on the open connection and must finish its work before
                    // leaving the block disposes it.
                    act(con);
                }
            }
            catch (Exception ex)
            {
                if (ShowSQLErrors)
                    Log.E("DNASQL ERROR", ex.ToString());
                if (ThrowSQLErrors)
                    throw ex;
                return -1;
            }
            return 0;
        }

        public static T ExecuteData<T>(Func<IDbConnection, T> act, string DBType = "Oracle")
        {
            try
            {
                using (IDbConnection con = new Oracle.ManagedDataAccess.Client.OracleConnection(GetConnectionString(DBType)))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    return act(con);
                }
            }
            catch (Exception ex)
            {
                if (ShowSQLErrors)
                    Log.E("DNASQL ERROR", ex.ToString());
                if (ThrowSQLErrors)
                    throw ex;
            }
            // Reached only after a swallowed error, so callers cannot tell it apart from act
            // itself returning default(T).
            return default(T);
        }



        public static int ExecuteData(string table, Action<IDbConnection> act, string DBType = "MSSQL")
        {
            try
            {
                using (IDbConnection con = new SqlConnection(string.Format(GetConnectionString(DBType), table)))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    act(con);
                }
            }
            catch (Exception ex)
            {
                if (ShowSQLErrors)
                    Log.E("DNASQL ERROR", ex.ToString());
                if (ThrowSQLErrors)
                    throw ex;
                return -1;
            }
            return 0;
        }

        public static T ExecuteData<T>(string table, Func<IDbConnection, T> act, string DBType = "MSSQL")
        {
            try
            {
                using (IDbConnection con = new SqlConnection(string.Format(GetConnectionString(DBType), table)))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    return act(con);
                }
            }
            catch (Exception ex)
            {
                if (ShowSQLErrors)
                    Log.E("DNASQL ERROR", ex.ToString());
                if (ThrowSQLErrors)
                    throw ex;
            }
            return default(T);
        }

        public static string GetJSON(string query, string DBType = "Oracle")
        {
            // Each Dapper dynamic row becomes a JSON object keyed by column name, giving an
            // indented array; when an error is swallowed, the empty list serializes as [].
            return JsonConvert.SerializeObject(GetData<dynamic>(query, DBType), Formatting.Indented);
        }

        public static string GetJSON(string query, string table, string DBType = "MSSQL")
        {
            return JsonConvert.SerializeObject(GetData<dynamic>(query, table, DBType), Formatting.Indented);
        }

        /// <summary>
        /// Maps the JSON token type of a column value to the C# type name written into the
        /// generated class. Every JTokenType member has an entry, and Date and TimeSpan both map to
        /// DateTime?.
        /// </summary>
        private static Dictionary<JTokenType, string> TokenConversion = new Dictionary<JTokenType, string>
        {
            {JTokenType.None, "object" }, //None
            {JTokenType.Object, "object" }, //Object
            {JTokenType.Array, "object" }, //Array
            {JTokenType.Constructor, "string" }, //Constructor
            {JTokenType.Property, "string" },//Property
            {JTokenType.Comment, "string" }, //Comment
            {JTokenType.Integer, "int" }, //Integer
            {JTokenType.Float, "float" }, //Float
            {JTokenType.String, "string" }, //String
            {JTokenType.Boolean, "bool" }, //Boolean
            {JTokenType.Null, "object" }, //Null
            {JTokenType.Undefined, "object" }, //Undefined,
            {JTokenType.Date, "DateTime?" }, //Date
            {JTokenType.Raw, "object" }, //Raw
            {JTokenType.Bytes, "byte[]" }, //Bytes
            {JTokenType.Guid, "string" }, //Guid
            {JTokenType.Uri, "string" }, //Uri
            {JTokenType.TimeSpan, "DateTime?" } //TimeSpan
        };

        public static string GetCSharpClass(string className, string query, string DBType = "Oracle", bool acessors = true, bool hideWarnings = true)
        {
            return GetCSharpClass(className, query, null, DBType, acessors, hideWarnings);
        }

        public static string GetCSharpClass(string className, string query, string table, string DBType = "MSSQL", bool acessors = true, bool hideWarnings = true)
        {
            // A null table selects the Oracle overload, the one the overload without a table uses.
            string json = table == null ? GetJSON(query, DBType) : GetJSON(query, table, DBType);
            // Rows are read back as JObjects so that the token type of each column value can be
            // inspected.
            List<JObject> rows = JsonConvert.DeserializeObject<List<JObject>>(json);

            Dictionary<string, string> cSharpProperties = new Dictionary<string, string>();
            // Columns whose current type was inferred from a null value, which a later non-null
            // value may still replace.
            HashSet<string> typedFromNull = new HashSet<string>();
            // Every row is examined so that a column that is null in one row can still be typed
            // from another; otherwise the first row seen for a column decides its type.
            for (int i = 0; i < rows.Count; i++)
            {
                foreach (JToken child in rows[i].Children())
                {
                    string path = child.Path;
                    JValue value = rows[i].Value<JValue>(path);
                    // Builds the complete property line, so two rows agree only when both type and
                    // accessor form match, e.g. public int ID { get; set; } versus public int ID;.
                    var prop = $"public {TokenConversion[value.Type]} {path}{(acessors ? " { get; set; }" : ";")}";
                    // Trace for a column NAME: row 1 holds null, so object is stored and the
                    // column is marked. Row 2 holds "x", so the mark is found and removed, and the
                    // line becomes string. Row 3 holds 5; the column is already typed and
                    // unmarked, so it only warns, and only when hideWarnings is false and the
                    // lines differ.
                    if (cSharpProperties.ContainsKey(path) && !typedFromNull.Remove(path))
                    {
                        if (!hideWarnings && cSharpProperties[path] != prop)
                            Log.W($"Warning, unable to determine correct type for key: {path}");
                    }
                    else
                    {
                        cSharpProperties[path] = prop;
                        // A null keeps the column marked, including when it replaces an earlier
                        // null.
                        if (value.Type == JTokenType.Null) typedFromNull.Add(path);
                    }

                }
            }

            // With no rows the result is a class with only its braces; properties are tab-indented
            // and lines are joined with \n.
            List<string> lines = new List<string>() { $"public class {className}", "{" };
            lines.AddRange(cSharpProperties.Values.Select(o => $"\t{o}"));
            lines.Add("}");
            return string.Join("\n", lines);
        }

    }
}
