using System;
using System.IO;
using Fetch.Common.GZXTSQLRemoteExcute;
using Mono.Data.Sqlite;
using Xunit;

namespace Fetch.Common.Tests
{
    public class SQLSenderExcTests
    {
        // Starts the SQL executor stand-in on a free loopback port over the database file, and
        // returns a SQLSenderExc whose configuration points at it
        private static SQLSenderExc Connect(string root, string database, bool startExecutor)
        {
            int port = TestConfig.FreePort();
            // Without the executor the free port stays unanswered, which gives the connection
            // failure case.
            if (startExecutor)
            {
                // The executor decrypts with the client's EncMessageKey and encrypts with its
                // DecMessageKey.
                SQLExecutor.Program.Start(TestConfig.Write(Path.Combine(root, "executor.xml"),
                    "ServerIP", "System.String", "127.0.0.1",
                    "ServerPort", "System.Int32", port.ToString(),
                    "MessageDecKey", "System.String", "c2s-key1",
                    "MessageEncKey", "System.String", "s2c-key1",
                    "DatabaseFile", "System.String", database));
            }
            // A fresh name gives each sender its own configuration file under the application
            // folder.
            string name = Guid.NewGuid().ToString("N");
            TestConfig.Write(TestConfig.ClientConfigPath("SQL传输客户端配置文件", name),
                "ServerIP", "System.String", "127.0.0.1",
                "ServerPort", "System.Int32", port.ToString(),
                "TempFileDir", "System.String", root,
                "EncMessageKey", "System.String", "c2s-key1",
                "DecMessageKey", "System.String", "s2c-key1",
                "EncFileKey", "System.String", "filekey1",
                "LogFilePath", "System.String", Path.Combine(root, "client.log"));
            return new SQLSenderExc(name);
        }

        private static long Count(string database, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                // SQLite returns COUNT(*) as a long.
                return (long)new SqliteCommand(sql, connection).ExecuteScalar();
            }
        }

        [Fact]
        public void SendSqlRunsStatementsAndReturnsTheRowsEachAffected()
        {
            string root = TestFolders.New();
            string database = Path.Combine(root, "salary.db");
            SQLSenderExc sender = Connect(root, database, true);

            // The single-statement overload returns one count as a plain string, not an array.
            Assert.Equal("1", sender.sendSQL("CREATE TABLE pay(name TEXT, amount INTEGER); INSERT INTO pay VALUES('张三', 5000)"));
            Assert.Equal(1, Count(database, "SELECT COUNT(*) FROM pay WHERE name = '张三' AND amount = 5000"));

            string[] counts = sender.sendSQL(new string[] {
                "INSERT INTO pay VALUES('李四', 4000)",
                "INSERT INTO pay VALUES('王五', 3000)",
                "UPDATE pay SET amount = amount + 100" });
            // The UPDATE touches all three rows, so its count is 3.
            Assert.Equal(new string[] { "1", "1", "3" }, counts);
        }

        [Fact]
        public void SendSqlReportsFailuresAsNegativeCodes()
        {
            string root = TestFolders.New();
            string database = Path.Combine(root, "salary.db");
            SQLSenderExc sender = Connect(root, database, true);
            sender.sendSQL("CREATE TABLE pay(name TEXT)");

            string[] failed = sender.sendSQL(new string[] { "INSERT INTO pay VALUES('张三')", "INSERT INTO nothing VALUES(1)" });
            // The second insert fails, so one -3 replaces all counts and the rollback removes the
            // first insert too.
            Assert.Equal(new string[] { "-3" }, failed);
            Assert.Equal(0, Count(database, "SELECT COUNT(*) FROM pay"));

            // SQLite can't create a file in a folder that doesn't exist, which yields -2.
            Assert.Equal("-2", Connect(root, Path.Combine(root, "no-such-folder", "x.db"), true).sendSQL("SELECT 1"));
            Assert.Equal("-1", Connect(root, database, false).sendSQL("SELECT 1"));
        }

        [Fact]
        public void MissingConfigurationIsLoggedBesideTheConfigurationsAndThrows()
        {
            string name = Guid.NewGuid().ToString("N");
            // The configuration folder exists but holds no file of that name, so the constructor
            // throws after writing the name to Error.log there.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "基本配置", "SQL传输客户端配置文件");
            Directory.CreateDirectory(folder);
            Assert.Throws<FileNotFoundException>(() => new SQLSenderExc(name));
            string errorLog = Path.Combine(folder, "Error.log");
            Assert.Contains(name + ".xml", File.ReadAllText(errorLog));
        }
    }
}
