/*
 * Sends SQL text to a remote executor through SQLSender, configured from a named XML file in the
 * SQL transport client folder, and turns the tagged reply into plain strings. A CODE starting with
 * ERROR100, ERROR101 or ERROR102 maps to -1, -2 or -3. Otherwise the ARG values are returned, or
 * -4 when none are found.
 */
using System;
using Salary.SystemFramework;
using Fetch.Common.FileTransport;
using SQLTransportAndExc;
using System.IO;

namespace Fetch.Common.GZXTSQLRemoteExcute
{
    public class SQLSenderExc
    {
        private SQLSender msClient;

        /// <summary>
        /// Any setup failure is appended with a timestamp to Error.log in the same configuration
        /// folder and then rethrown.
        /// </summary>
        public SQLSenderExc(string path)
        {
            Secret secret = new DESSecret();
            LogMessage logMessage = new LogMessage();
            try
            {
                string filePath = ApplicationConfiguration.GetResourceFileName("基本配置\\SQL传输客户端配置文件\\" + path + ".xml");
                ConfigurationLoader clientSysConfigs = new SysConfigurationVector(filePath, logMessage);
                string LogFilePath = (string)clientSysConfigs.getConfigValue("LogFilePath");
                logMessage.setLogFilePath(LogFilePath);
                msClient = new SQLSender(secret, clientSysConfigs, logMessage);
            }
            catch (System.Exception e)
            {
                StreamWriter sw = new StreamWriter(ApplicationConfiguration.GetResourceFileName("基本配置\\SQL传输客户端配置文件\\Error.log"), true);
                sw.WriteLine("[" + DateTime.Now + "]系统配置项错误:" + e.Message);
                sw.Close();
                throw e;
            }
        }
        //发送SQL语句
        public string sendSQL(string sql)
        {
            string result = msClient.sendSQL(sql);
            string code = Tools.getCode(result).Trim();
            // The code is upper-cased and matched by prefix, so error100 followed by more text
            // also maps to -1. For the reply <CODE>OK</CODE><ARG>5</ARG> the result is 5.
            if (code.ToUpper().StartsWith("ERROR100"))
            {
                return "-1";
            }
            if (code.ToUpper().StartsWith("ERROR101"))
            {
                return "-2";
            }
            if (code.ToUpper().StartsWith("ERROR102"))
            {
                return "-3";
            }
            string[] args = Tools.getArgs(result, "ARG");
            if (args.Length >= 1)
            {
                return Tools.getArgs(result, "ARG")[0];
            }
            else
            {
                return "-4";
            }
        }
        //发送多个SQL语句
        public string[] sendSQL(string[] sqls)
        {
            // Uses the same mapping as the single-statement form, but returns every ARG value in
            // reply order, and each error becomes a one-element array.
            string result = msClient.sendSQL(sqls);
            string code = Tools.getCode(result).Trim();
            if (code.ToUpper().StartsWith("ERROR100"))
            {
                return new string[] { "-1" };
            }
            if (code.ToUpper().StartsWith("ERROR101"))
            {
                return new string[] { "-2" };
            }
            if (code.ToUpper().StartsWith("ERROR102"))
            {
                return new string[] { "-3" };
            }
            string[] args = Tools.getArgs(result, "ARG");
            if (args.Length >= 1)
            {
                return Tools.getArgs(result, "ARG");
            }
            else
            {
                return new string[] { "-4" };
            }
        }
    }
}
