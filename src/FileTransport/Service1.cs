/*
 * Reads a named XML settings file from the file-transfer client resource folder and uses it to set
 * up logging and a MessageClient. It then uploads files through that client, logging each outcome,
 * and can also decrypt a file through the DES-based Secret. SysConfigurationVector does the
 * loading: it reads the XML into a DataSet, turns each ARG row into a Configuration and answers
 * name lookups by a linear scan. The loader and the client share one LogMessage, and a missing or
 * unparsable file makes construction throw.
 */
using System;
using System.Web;
using System.Data;
using System.Collections;
using Salary.SystemFramework;
using Fetch.Common.FileTransport;

namespace Fetch.Common.FileTransport
{
    public class Service1
    {
        private Secret secret;
        private ConfigurationLoader clientSysConfigs;
        private LogMessage logMessage;
        private MessageClient client;
        /// <summary>
        /// The path argument is a bare name that becomes an .xml file name in the client
        /// configuration folder. The log path is itself a setting, so it can only be applied after
        /// the loader has run, and the client is created last so it receives the configured logger.
        /// </summary>
        public Service1(string path)
        {
            secret = new DESSecret();
            logMessage = new LogMessage();
            string filePath = ApplicationConfiguration.GetResourceFileName("基本配置\\文件传输客户端配置文件\\" + path + ".xml");
            clientSysConfigs = new SysConfigurationVector(filePath, logMessage);
            string LogFilePath = (string)clientSysConfigs.getConfigValue("LogFilePath");
            logMessage.setLogFilePath(LogFilePath);
            client = new MessageClient(secret, clientSysConfigs, logMessage);
        }
        /// <summary>
        /// A refused upload and any exception from the client both give false; the reason only goes
        /// to the log.
        /// </summary>
        public bool uploadFile(string filePath)
        {
            try
            {
                if (client.uploadFile(filePath))
                {
                    logMessage.Add("上传文件" + filePath + "成功！");
                    return true;
                }
                else
                {
                    logMessage.AddERROR("上传文件" + filePath + "失败！");
                    return false;
                }
            }
            catch (System.Exception e)
            {
                logMessage.AddERROR("上传文件" + filePath + "发生异常:" + e.Message);
                return false;
            }
        }
        //解密
        public bool DesDecrypt(string m_InFilePath, string m_OutFilePath, string sDecrKey)
        {
            if (secret == null)
            {
                secret = new DESSecret();
            }
            return secret.DesDecrypt(m_InFilePath, m_OutFilePath, sDecrKey);
        }
    }
    public class SysConfigurationVector : ConfigurationLoader
    {
        private System.Collections.ArrayList configs;
        private string xmlPath;
        private LogMessage logMessage;

        public SysConfigurationVector(string xmlPath, LogMessage logMessage)
        {
            configs = new System.Collections.ArrayList();
            this.logMessage = logMessage;
            this.xmlPath = xmlPath;
            Load();
        }

        public void Load()
        {
            // Clearing first lets Load be called again to reload the file without keeping entries
            // from an earlier read.
            configs.Clear();
            if (!System.IO.File.Exists(xmlPath))
            {
                logMessage.AddERROR("文件:" + xmlPath + "未找到！");
                throw new System.IO.FileNotFoundException("文件:" + xmlPath + "未找到！");
            }
            logMessage.Add("开始加载XML配置文件:" + xmlPath);
            DataSet myDS = new DataSet();
            //----------------------在装载前通知所有的表--------------
            foreach (DataTable dt in myDS.Tables)
            {
                dt.BeginLoadData();
            }
            try
            {
                myDS.ReadXml(xmlPath);
            }
            catch (System.Exception e)
            {
                logMessage.AddFATAL("加载XML配置文件:" + xmlPath + "出现异常:" + e.Message);
                throw e;
            }
            //----------------------装载结束后通知所有的表--------------
            foreach (DataTable dt in myDS.Tables)
            {
                dt.EndLoadData();
            }
            logMessage.Add("完成加载XML配置文件:" + xmlPath);
            if (parse(myDS))
            {
                logMessage.Add("完成解析XML配置文件:" + xmlPath);
            }
            else
            {
                logMessage.AddERROR("解析XML配置文件:" + xmlPath + "失败！");
                throw new System.Exception("解析XML配置文件：" + xmlPath + "失败！");
            }
        }

        /// <summary>
        /// Expects a table named ARG with columns NAME, TYPE and ARG_Text; DataSet.ReadXml puts the
        /// text content of an ARG element that also has attributes or child elements into ARG_Text.
        /// A missing table or column raises an exception that becomes false here, and Load then
        /// throws; rows added before the failure stay in the list.
        /// </summary>
        private bool parse(DataSet myDS)
        {
            logMessage.Add("开始解析XML配置文件:" + xmlPath);
            DataTable argsDT;
            string name;
            string type;
            string value;
            Configuration cfg;
            try
            {
                argsDT = myDS.Tables["ARG"];
                foreach (DataRow rw in argsDT.Rows)
                {
                    name = rw["NAME"].ToString();
                    type = rw["TYPE"].ToString();
                    value = rw["ARG_Text"].ToString();
                    cfg = new Configuration(name, type, value);
                    configs.Add(cfg);
                }
                return true;
            }
            catch (System.Exception e)
            {
                logMessage.AddERROR("解析XML配置文件：" + xmlPath + "发生异常:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Names are compared with case-sensitive string equality and the first match is returned,
        /// so with duplicate names the earliest row wins; null means no entry has that name.
        /// </summary>
        public object getConfiguration(string name)
        {
            foreach (Configuration cg in configs)
            {
                if (cg.Name == name)
                {
                    return cg;
                }
            }
            return null;
        }

        public object getConfigValue(string name)
        {
            object cfg = getConfiguration(name);
            if (cfg != null)
            {
                return ((Configuration)cfg).getValue();
            }
            else
            {
                // A missing key is logged and gives null rather than an exception, so a caller
                // that casts the result simply receives null.
                logMessage.AddERROR("未找到配置项：" + name);
                return null;
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made by the caller affect later
        /// lookups.
        /// </summary>
        public ArrayList getConfigs()
        {
            return configs;
        }

        public ArrayList getLogger()
        {
            return logMessage;
        }
    }
}
