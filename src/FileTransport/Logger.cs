/*
 * Holds one log entry, made of a time, a type code and a message. ToString produces the line
 * LogMessage appends to its file. LogMessage also uses the four constants as indexes into its
 * recordTypers table, so their values must stay 0 to 3.
 */
using System;

namespace Fetch.Common.FileTransport
{
    /// <summary>
    /// 封装系统的运行日志信息
    /// </summary>
    public class Logger
    {
        #region 初始化信息类型的常量
        /// <summary>
        /// 通常类型的日志信息的常量值
        /// </summary>
        public const int COMMON=0;

        /// <summary>
        /// 错误类型的日志信息的常量值
        /// </summary>
        public const int ERROR=1;

        /// <summary>
        /// 警告日志信息的常量值
        /// </summary>
        public const int WARNNING=2;

        /// <summary>
        /// 致命错误信息常量值
        /// </summary>
        public const int FATAL=3;
        #endregion

        #region 变量定义
        private DateTime time;

        /// <summary>
        /// 日志记录时间
        /// </summary>
        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }
        private int typer;

        /// <summary>
        /// 日志记录消息类型
        /// </summary>
        public int Typer
        {
            get { return typer; }
            set { typer = value; }
        }
        private string msg;

        /// <summary>
        /// 消息描述
        /// </summary>
        public string Msg
        {
            get { return msg; }
            set { msg = value; }
        }
        #endregion

        #region 方法

        #region 重写ToString
        /// <summary>
        /// 重写ToString方法
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The year is printed as is, with month and day padded to two digits, but hour, minute
            // and second are not padded, so 9 h 7 min 3 s prints as "9:7:3".
            string t= time.Year
                + "-"
                + (time.Month <= 9 ? "0" + time.Month : time.Month + "")
                + "-"
                + (time.Day <= 9 ? "0" + time.Day : time.Day + "")
                + " "
                + time.Hour
                + ":"
                + time.Minute
                + ":"
                + time.Second + "";

            // The full line has the form "<time> [LABEL]:message." with a period always appended
            // after the message.
            return "<" + t + "> ["+getTyper(Typer)+"]:" + Msg + ".";
        }
        #endregion

        #region 获取消息类型的描述
        /// <summary>
        /// 获取消息类型的描述
        /// </summary>
        /// <param name="typer"></param>
        /// <returns></returns>
        private String getTyper(int typer)
        {
            switch (typer)
            {
                case Logger.COMMON:
                    {
                        return "COMMON";
                    }
                case Logger.ERROR:
                    {
                        return "ERROR";
                    }case Logger.FATAL:
                    {
                        return "FATAL";
                    }
                case Logger.WARNNING:
                    {
                        return "WARNNING";
                    }
                // Any code outside the four constants prints as COMMON, so the label alone cannot
                // tell a COMMON entry from an out-of-range one.
                default:
                    {
                        return "COMMON";
                    }
            }
        }
        #endregion        
        #endregion
    }
}
