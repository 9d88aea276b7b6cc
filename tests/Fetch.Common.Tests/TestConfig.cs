using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Fetch.Common.FileTransport;

namespace Fetch.Common.Tests
{
    // Configuration files for SysConfigurationVector, and free loopback ports
    internal static class TestConfig
    {
        // Writes items given as name, type, value triples
        public static string Write(string path, params string[] items)
        {
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<CONFIG>\n");
            for (int i = 0; i < items.Length; i += 3)
                sb.AppendFormat("  <ARG NAME=\"{0}\" TYPE=\"{1}\">{2}</ARG>\n", items[i], items[i + 1], items[i + 2]);
            sb.Append("</CONFIG>\n");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
            return path;
        }

        // The full path of a client configuration under the application's folder
        public static string ClientConfigPath(string folder, string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "基本配置", folder, name + ".xml");
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
