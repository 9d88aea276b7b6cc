/*
 * Runs a real MessageServer on free loopback ports and Service1 clients configured through files
 * under the application folder, then checks that uploads are stored DES-encrypted in the
 * configured upload folder, that a repeated name gets a numbered copy, that parallel uploads stay
 * apart, that a request split across sends is still read, and that failures return false while the
 * server's threads end as logged.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Fetch.Common.FileTransport;
using Xunit;

namespace Fetch.Common.Tests
{
    public class FileUploadTests
    {
        private const string FileKey = "filekey1";

        // Starts a MessageServer on free loopback ports; returns its message port
        private static int StartServer(string root)
        {
            int port = TestConfig.FreePort();
            LogMessage log = new LogMessage(Path.Combine(root, "server.log"));
            SysConfigurationVector configs = new SysConfigurationVector(TestConfig.Write(Path.Combine(root, "server.xml"),
                "ServerIP", "System.String", "127.0.0.1",
                "ListenerPort", "System.Int32", port.ToString(),
                "FileReceivePort", "System.Int32", TestConfig.FreePort().ToString(),
                "ListenerNum", "System.Int32", "5",
                "127.0.0.1_UploadFilePath", "System.String", Path.Combine(root, "upload"),
                "127.0.0.1_MessageDecKey", "System.String", "c2s-key1",
                "127.0.0.1_MessageEncKey", "System.String", "s2c-key1"), log);
            Assert.True(new MessageServer(new DESSecret(), configs, log).listen());
            return port;
        }

        // A Service1 whose configuration, under the application's folder, points at the port
        private static Service1 NewClient(string root, int port, string encKey, string decKey)
        {
            // A fresh name per client keeps parallel tests and clients from sharing a
            // configuration file.
            string name = Guid.NewGuid().ToString("N");
            TestConfig.Write(TestConfig.ClientConfigPath("文件传输客户端配置文件", name),
                "ServerIP", "System.String", "127.0.0.1",
                "ServerPort", "System.Int32", port.ToString(),
                "TempFileDir", "System.String", root,
                "EncMessageKey", "System.String", encKey,
                "DecMessageKey", "System.String", decKey,
                "EncFileKey", "System.String", FileKey,
                "LogFilePath", "System.String", Path.Combine(root, "client.log"));
            return new Service1(name);
        }

        private static string NewFile(string root, string name, string text)
        {
            string path = Path.Combine(root, name);
            File.WriteAllText(path, text, Encoding.UTF8);
            return path;
        }

        // Decrypts an uploaded file and checks that it holds the original
        private static void AssertHolds(Service1 client, string uploaded, string original)
        {
            // The stored bytes must differ from the original, showing the server keeps the file
            // encrypted, and must decrypt back with the clients' EncFileKey.
            Assert.NotEqual(File.ReadAllBytes(original), File.ReadAllBytes(uploaded));
            string decrypted = uploaded + ".decrypted";
            Assert.True(client.DesDecrypt(uploaded, decrypted, FileKey));
            Assert.Equal(File.ReadAllBytes(original), File.ReadAllBytes(decrypted));
        }

        [Fact]
        public void UploadStoresFileEncryptedAndASecondFileOfTheSameNameBeside()
        {
            string root = TestFolders.New();
            int port = StartServer(root);
            Service1 client = NewClient(root, port, "c2s-key1", "s2c-key1");
            string file = NewFile(root, "工资.txt", "二〇二六年十二月工资表：张三 5000 元");
            Assert.True(client.uploadFile(file));

            Directory.CreateDirectory(Path.Combine(root, "other"));
            string second = NewFile(Path.Combine(root, "other"), "工资.txt", "二〇二六年十一月工资表：李四 4000 元");
            Assert.True(client.uploadFile(second));
            AssertHolds(client, Path.Combine(root, "upload", "工资.txt"), file);
            // The second file with the same name is stored as 工资(1).txt beside the first rather
            // than over it.
            AssertHolds(client, Path.Combine(root, "upload", "工资(1).txt"), second);
        }

        [Fact]
        public void ClientsUploadingAtOnceEachStoreTheirOwnFile()
        {
            string root = TestFolders.New();
            int port = StartServer(root);
            for (int round = 0; round < 5; round++)
            {
                // Each round makes four files, such as 0a.txt holding 100000 'a' characters; the
                // round number keeps names unique so none gets a numbered copy.
                string[] files = "abcd".Select(c => NewFile(root, round + c.ToString() + ".txt", new string(c, 100000))).ToArray();
                Task<bool>[] uploads = files.Select(f => Task.Run(() => NewClient(root, port, "c2s-key1", "s2c-key1").uploadFile(f))).ToArray();
                // Result blocks until each upload has finished on its own client and thread.
                Assert.True(uploads.All(u => u.Result));
                foreach (string f in files)
                    AssertHolds(NewClient(root, port, "c2s-key1", "s2c-key1"), Path.Combine(root, "upload", Path.GetFileName(f)), f);
            }
        }

        [Fact]
        public void ServerReadsAMessageSentInPartsAnswersAndClosesTheConnection()
        {
            string root = TestFolders.New();
            int port = StartServer(root);
            DESSecret des = new DESSecret();
            // A request is framed as <MSG>, the DES text, </MSG> and <EOF>.
            byte[] msg = Encoding.UTF8.GetBytes("<MSG>" + des.DesEncrypt("<CODE>UPLOAD001</CODE><ARG>a.txt</ARG>", "c2s-key1") + "</MSG><EOF>");
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.ReceiveTimeout = 10000;
                socket.Connect(IPAddress.Loopback, port);
                // The first ten bytes go alone and the rest 300 ms later, so the server must keep
                // reading until <EOF>.
                socket.Send(msg, 0, 10, SocketFlags.None);
                Thread.Sleep(300);
                socket.Send(msg, 10, msg.Length - 10, SocketFlags.None);
                byte[] buf = new byte[4096];
                string reply = Encoding.UTF8.GetString(buf, 0, socket.Receive(buf));
                // The reply decrypts with the server's encryption key; an UPLOAD001 carrying only
                // a file name is answered with ERROR002.
                Assert.Equal("ERROR002", Tools.getCode(des.DesDecrypt(Tools.getArgs(reply, "MSG")[0], "s2c-key1")));
                // Receive returning 0 shows the server closed the connection after answering.
                Assert.Equal(0, socket.Receive(buf));
            }
        }

        [Fact]
        public void UploadFailsWithoutServerMissingFileOrWrongKeys()
        {
            string root = TestFolders.New();
            string file = NewFile(root, "a.txt", "data");
            // Nothing listens on a fresh free port, so the upload fails.
            Assert.False(NewClient(root, TestConfig.FreePort(), "c2s-key1", "s2c-key1").uploadFile(file));

            int port = StartServer(root);
            Service1 client = NewClient(root, port, "c2s-key1", "s2c-key1");
            Assert.False(client.uploadFile(Path.Combine(root, "missing.txt")));
            // Keys the server can't decrypt with fail the upload, and no file appears in the
            // upload folder.
            Assert.False(NewClient(root, port, "wrongkey", "wrongkey").uploadFile(file));
            Assert.False(File.Exists(Path.Combine(root, "upload", "a.txt")));

            // the client's next upload releases its earlier connection; each of the three server
            // threads ends once, and one new thread takes its place
            Assert.True(client.uploadFile(file));
            // the log is read as the server's threads write it
            Func<string, int> count = text =>
            {
                // FileShare.ReadWrite lets the test read the log while the server still holds it
                // open for writing.
                using (StreamReader r = new StreamReader(new FileStream(Path.Combine(root, "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return r.ReadToEnd().Split('\n').Count(l => l.Contains(text));
            };
            // Polls for up to 100 rounds of 100 ms, ten seconds in all, until three end entries
            // appear.
            for (int i = 0; i < 100 && count("正常结束") < 3; i++)
                Thread.Sleep(100);
            // A further pause lets any extra entries arrive, so the equal counts below are exact.
            Thread.Sleep(300);
            Assert.Equal(3, count("正常结束"));
            Assert.Equal(3, count("正常启动"));
        }
    }
}
