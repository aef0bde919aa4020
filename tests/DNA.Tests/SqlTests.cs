/*
 * Tests the SQL helpers against a SQLite file registered under the name Oracle, plus an MSSQL
 * connection string aimed at a port where nothing answers. Every test first calls UseDatabase,
 * which writes config.json, drops SQL's cached connection strings and creates tables in a new
 * scratch file, so no test sees another's rows. The ExecuteData callbacks run Dapper's Execute and
 * ExecuteScalar, while GetData, GetJSON and GetCSharpClass are given a query string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dapper;
using DNA.IO;
using DNA.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DNA.Tests
{
    public class SqlTests
    {
        /// <summary>
        /// ID and Created come from SQLRecord; Upsert fills ID and the table fills Created.
        /// </summary>
        public class Widget : SQLRecord
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// The field names match the Rows columns, which is how GetData fills them.
        /// </summary>
        public class Row
        {
            public long ID;
            public double Price;
            public string Name;
        }

        /// <summary>
        /// A SQLite database named "Oracle" in config.json, as the Oracle stand-in opens it, and an
        /// "MSSQL" string that no server answers.
        /// </summary>
        static void UseDatabase()
        {
            var file = Path.Combine(TestEnv.Scratch(), "test.db");
            // Port 1 with a two-second Connect Timeout makes any MSSQL connection fail quickly.
            TestEnv.WriteConfig(new
            {
                SQLConnectionStrings = new Dictionary<string, string>
                {
                    ["Oracle"] = $"Data Source={file}",
                    ["MSSQL"] = "Data Source=127.0.0.1,1;Initial Catalog={0};User ID=sa;Password=none;Connect Timeout=2"
                }
            });
            // Setting this to null makes SQL reload its connection strings from the config.json
            // just written.
            SQL.SQLConnectionString = null;
            // Without a name, ExecuteData uses the Oracle entry. Widgets has an integer primary
            // key for Upsert and a Created column filled by its default.
            SQL.ExecuteData(con => con.Execute("create table Rows (ID integer, Price real, Name text); create table Widgets (ID integer primary key, Name text, Created text default current_timestamp)"));
        }

        [Fact]
        public void OracleQueriesAnswerFromTheConfiguredDatabase()
        {
            UseDatabase();
            // The action overload returns 0 on success, and the function overload returns the
            // callback's value.
            Assert.Equal(0, SQL.ExecuteData(con => { con.Execute("insert into Rows values (1, 2.5, 'one'), (2, 4.0, null)"); }));
            Assert.Equal(2L, SQL.ExecuteData(con => con.ExecuteScalar<long>("select count(*) from Rows")));
            var rows = SQL.GetData<Row>("select * from Rows order by ID");
            // A NULL column maps to a null string.
            Assert.Equal(new[] { "one", null }, rows.Select(r => r.Name));
            Assert.Equal(2.5, rows[0].Price);
            Assert.Equal("one", (string)JArray.Parse(SQL.GetJSON("select * from Rows order by ID"))[0]["Name"]);

            // ID comes out as int, the real column Price as float, and Name as string, even though
            // the first row in this order has a null Name. Properties are tab-indented and lines
            // end in \n.
            var code = SQL.GetCSharpClass("Row", "select * from Rows order by ID desc", DBType: "Oracle");
            Assert.Equal("public class Row\n{\n\tpublic int ID { get; set; }\n\tpublic float Price { get; set; }\n\tpublic string Name { get; set; }\n}", code);
            // Leaving out DBType gives the same text as "Oracle".
            Assert.Equal(code, SQL.GetCSharpClass("Row", "select * from Rows order by ID desc"));
            // With acessors: false the output has public fields instead of properties.
            Assert.Contains("public string Name;", SQL.GetCSharpClass("Row", "select * from Rows order by ID", DBType: "Oracle", acessors: false));
        }

        [Fact]
        public void ConnectionStringsFallBackToTheFirst()
        {
            UseDatabase();
            Assert.StartsWith("Data Source=127.0.0.1,1", SQL.GetConnectionString("MSSQL"));
            // An unknown name still returns one of the configured strings.
            Assert.Contains(SQL.GetConnectionString("Unknown"), SQL.SQLConnectionString.Values);
            // With no strings configured the lookup returns null; the next UseDatabase call resets
            // this.
            SQL.SQLConnectionString = new Dictionary<string, string>();
            Assert.Null(SQL.GetConnectionString());
        }

        [Fact]
        public void FailuresGiveEmptyResultsOrThrowAsConfigured()
        {
            UseDatabase();
            try
            {
                // With errors swallowed, GetData returns an empty list, the action overload
                // returns -1, and the function overload returns default, here 0 for int.
                SQL.ThrowSQLErrors = false;
                Assert.Empty(SQL.GetData<Row>("select * from Missing"));
                // The calls given "Db" go to the MSSQL server that never answers, as the
                // SqlException asserts below show.
                Assert.Empty(SQL.GetData<Row>("select 1", "Db", "MSSQL"));
                Assert.Equal(-1, SQL.ExecuteData("Db", con => { }));
                Assert.Equal(0, SQL.ExecuteData<int>("Db", con => 5));
                Assert.Equal(-1, SQL.ExecuteData(con => { con.Execute("bad sql"); }));
                SQL.ThrowSQLErrors = true;
                Assert.ThrowsAny<SqlException>(() => SQL.GetData<Row>("select 1", "Db", "MSSQL"));
                Assert.ThrowsAny<SqlException>(() => SQL.ExecuteData("Db", con => { }));
                Assert.ThrowsAny<SqlException>(() => SQL.ExecuteData<int>("Db", con => 5));
                Assert.ThrowsAny<Exception>(() => SQL.ExecuteData<long>(con => con.ExecuteScalar<long>("bad sql")));
            }
            finally { SQL.ThrowSQLErrors = true; }
        }

        [Fact]
        public void UpsertInsertsThenUpdatesRecords()
        {
            UseDatabase();
            var widget = new Widget { Name = "first" };
            // The first Upsert inserts, returns one affected row and writes the new key, 1, back
            // into the record.
            Assert.Equal(1L, SQL.ExecuteData(con => con.Upsert(widget)));
            Assert.Equal(1, widget.ID);
            widget.Name = "renamed";
            // Now that the record has an ID, the same call updates instead of inserting.
            Assert.Equal(1L, SQL.ExecuteData(con => con.Upsert(widget)));
            Assert.Equal(2L, SQL.ExecuteData(con => con.Upsert(new List<Widget> { new Widget { Name = "b" }, new Widget { Name = "c" } })));
            // A list holding the same stored record twice updates it twice, which counts 2 but
            // adds no rows, as the three stored names confirm.
            Assert.Equal(2L, SQL.ExecuteData(con => con.Upsert(new List<Widget> { widget, widget })));
            // A null record or a null list does nothing and counts 0.
            Assert.Equal(0L, SQL.ExecuteData(con => con.Upsert((Widget)null) + con.Upsert((List<Widget>)null)));

            var stored = SQL.GetData<Widget>("select * from Widgets order by ID");
            Assert.Equal(new[] { "renamed", "b", "c" }, stored.Select(w => w.Name));
            Assert.NotNull(stored[0].Created);
        }
    }
}
