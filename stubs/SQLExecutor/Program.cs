// Stand-in for the remote SQL executor that SQLTransportAndExc.SQLSender sends SQL to, which is
// not part of this library and can't be had. It runs the statements it is sent, in one
// transaction, on a SQLite database through Mono.Data.Sqlite, and answers in SQLSender's protocol.
// Usage: SQLExecutor.exe CONFIG.xml, with the items ServerIP, ServerPort, MessageDecKey (the
// client's EncMessageKey), MessageEncKey (the client's DecMessageKey) and DatabaseFile.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fetch.Common.FileTransport;
using Mono.Data.Sqlite;

namespace SQLExecutor
{
    public class Program
    {
        private readonly Secret secret = new DESSecret();
        private readonly ConfigurationLoader configs;
        private readonly TcpListener listener;

        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("SQL executor listening; press Ctrl+C to stop");
            Thread.Sleep(Timeout.Infinite);
        }

        // Listens as the configuration says and answers each connection on a background thread
        public static void Start(string configPath)
        {
            Program executor = new Program(new SysConfigurationVector(configPath, new LogMessage()));
            Thread thread = new Thread(executor.Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private Program(ConfigurationLoader configs)
        {
            this.configs = configs;
            listener = new TcpListener(IPAddress.Parse((string)configs.getConfigValue("ServerIP")), (int)configs.getConfigValue("ServerPort"));
            listener.Start();
        }

        private void Serve()
        {
            while (true)
            {
                using (Socket client = listener.AcceptSocket())
                {
                    string request = Receive(client);
                    string answer = Execute(Tools.getArgs(request, "ARG") ?? new string[0]);
                    answer = secret.DesEncrypt(answer, (string)configs.getConfigValue("MessageEncKey"));
                    client.Send(Encoding.UTF8.GetBytes("<MSG>" + answer + "</MSG><EOF>"));
                }
            }
        }

        private string Receive(Socket client)
        {
            byte[] buf = new byte[64 * 1024];
            StringBuilder sb = new StringBuilder();
            int l;
            while (!sb.ToString().EndsWith("<EOF>") && (l = client.Receive(buf)) > 0)
                sb.Append(Encoding.UTF8.GetString(buf, 0, l));
            return secret.DesDecrypt(Tools.getArgs(sb.ToString(), "MSG")[0], (string)configs.getConfigValue("MessageDecKey"));
        }

        // SQL002 with the rows each statement affected; ERROR101 when the database can't be
        // opened; ERROR102 with the reason when a statement fails, the whole batch rolled back
        private string Execute(string[] statements)
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + configs.getConfigValue("DatabaseFile"));
            try
            {
                connection.Open();
            }
            catch (Exception)
            {
                return "<CODE>ERROR101</CODE>";
            }
            using (connection)
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                StringBuilder answer = new StringBuilder("<CODE>SQL002</CODE>");
                try
                {
                    foreach (string sql in statements)
                    {
                        SqliteCommand command = new SqliteCommand(sql, connection, transaction);
                        answer.Append("<ARG>").Append(command.ExecuteNonQuery()).Append("</ARG>");
                    }
                    transaction.Commit();
                    return answer.ToString();
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    return "<CODE>ERROR102</CODE><ARG>" + e.Message + "</ARG>";
                }
            }
        }
    }
}
