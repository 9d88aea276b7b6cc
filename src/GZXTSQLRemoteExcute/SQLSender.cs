/*
 * Sends one or more SQL statements as a single SQL001 message through a MessageClient built from
 * the given secret and settings, and returns the reply text unchanged; a failed connect, a failed
 * send, a null reply or any exception all end in ERROR100.
 */
using System;
using Fetch.Common.FileTransport;

namespace SQLTransportAndExc
{
    /// <summary>
    /// 通过消息客户端把SQL语句发送到远程执行端并返回其应答
    /// </summary>
    public class SQLSender
    {
        private MessageClient client;
        private LogMessage logMessage;

        public SQLSender(Secret secret, ConfigurationLoader sysConfigs, LogMessage logMessage)
        {
            this.logMessage = logMessage;
            client = new MessageClient(secret, sysConfigs, logMessage);
        }

        //发送SQL语句
        public string sendSQL(string sql)
        {
            return sendSQL(new string[] { sql });
        }

        //发送多个SQL语句，应答为SQL002(每条语句影响的行数)、ERROR101、ERROR102，无法连接或无应答时为ERROR100
        public string sendSQL(string[] sqls)
        {
            string msg = "<CODE>SQL001</CODE>";
            foreach (string sql in sqls)
            {
                msg += "<ARG>" + sql + "</ARG>";
            }
            try
            {
                // The && order sends only after the connection succeeds, and reads a reply only
                // after a successful send.
                if (client.connectServer() && client.sendMessageToServer(msg))
                {
                    string result = client.getMessageFromServer();
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged, not rethrown, so callers see only the ERROR100 code.
                logMessage.AddERROR("发送SQL语句出现异常:" + e.Message);
            }
            return "<CODE>ERROR100</CODE>";
        }
    }
}
