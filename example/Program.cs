using System;
using System.IO;
using System.Linq;
using Fetch.Common.FileTransport;

namespace Example
{
    // Uploads the file named on the command line to a MessageServer started here, through
    // Service1, then decrypts the uploaded copy and compares it with the original.
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe FILE");
                return 2;
            }
            LogMessage serverLog = new LogMessage("server.log");
            ConfigurationLoader serverConfigs = new SysConfigurationVector(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.xml"), serverLog);
            MessageServer server = new MessageServer(new DESSecret(), serverConfigs, serverLog);
            if (!server.listen())
            {
                Console.WriteLine("the server did not start, see server.log");
                return 1;
            }

            Directory.CreateDirectory("temp");
            // the name the server will store this upload under, as it works it out
            string uploadPath = (string)serverConfigs.getConfigValue("127.0.0.1_UploadFilePath");
            string name = Path.GetFileName(args[0]);
            string stored = Tools.getFileName(uploadPath, name, 1) ?? name;
            Service1 service = new Service1("example");
            if (!service.uploadFile(args[0]))
            {
                Console.WriteLine("the upload failed, see client.log");
                return 1;
            }
            string uploaded = Path.Combine(uploadPath, stored);
            string decrypted = uploaded + ".decrypted";
            service.DesDecrypt(uploaded, decrypted, (string)serverConfigs.getConfigValue("127.0.0.1_FileDecKey"));
            bool same = File.ReadAllBytes(decrypted).SequenceEqual(File.ReadAllBytes(args[0]));
            Console.WriteLine("uploaded, encrypted, to " + Path.GetFullPath(uploaded));
            Console.WriteLine("decrypted copy " + Path.GetFullPath(decrypted) + (same ? " matches" : " does not match") + " the original");
            return same ? 0 : 1;
        }
    }
}
