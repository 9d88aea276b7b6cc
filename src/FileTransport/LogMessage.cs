/*
 * Keeps log entries both in memory, as Logger objects in the ArrayList it extends, and on disk, as
 * one appended text line per entry. Add(int, string) filters by Scale, builds a timestamped
 * Logger, and under a lock shared by all instances rotates an oversized file, appends the line and
 * stores the entry. The AddX helpers only choose the type. The query methods copy matching entries
 * into new LogMessage lists, and save and saveAs rewrite a file from the in-memory list.
 */
using System;
using System.Collections;
using System.IO;

namespace Fetch.Common.FileTransport
{
	/// <summary>
	/// 封装系统运行日志类
	/// </summary>
	public class LogMessage:ArrayList
	{
		#region 静态变量定义

		/// <summary>
		/// 记录所有类型消息
		/// </summary>
		public const int RECORD_ALL=0;

		/// <summary>
		/// 记录通常消息
		/// </summary>
		public const int RECORD_COMMON=1;

		/// <summary>
		/// 记录警告消息
		/// </summary>
		public const int RECORD_WARNNING=2;

		/// <summary>
		/// 记录错误消息
		/// </summary>
		public const int RECORD_ERROR=3;

		/// <summary>
		/// 记录致命错误消息
		/// </summary>
		public const int RECORD_FATAL=4;

        /// <summary>
        /// 写入消息文件的写入器
        /// </summary>
        private System.IO.StreamWriter writer;

        /// <summary>
        /// 各线程写日志文件时共用的锁
        /// </summary>
        private static readonly object fileLock = new object();

        /// <summary>
        /// 各消息类型（Logger的常量）对应的记录标记
        /// </summary>
        private static readonly int[] recordTypers = { RECORD_COMMON, RECORD_ERROR, RECORD_WARNNING, RECORD_FATAL };

		/// <summary>
		/// 要记录消息类型标记
		/// </summary>
		public int[] Scale
		{
			get {return scale;}
			set{scale =value;}
		}
        #endregion
        #region 变量定义
        /// <summary>
        /// An empty path, which the parameterless constructor leaves, keeps entries in memory only:
        /// Add skips the file steps and save throws FileNotFoundException.
        /// </summary>
        private string logPath = "";


        /// <summary>
        /// The one-element array holds 0, which is RECORD_ALL, so a new instance records every type
        /// until Scale is replaced.
        /// </summary>
        int[] scale = new int[1];
		#endregion

		#region 构造函数
        /// <summary>
        /// 无参构造函数，默认记录所有类型消息
        /// </summary>
        public LogMessage()
        {
        }

        /// <summary>
        /// 构造函数，指定日志消息文件的路径
        /// </summary>
        /// <param name="logPath">日志消息文件的路径</param>
        public LogMessage(string logPath)
		{
            this.logPath = logPath;
		}
		#endregion

		#region 方法

        /// <summary>
        /// 设置日志消息文件的路径
        /// </summary>
        /// <param name="path"></param>
        public void setLogFilePath(String path)
        {
            logPath = path;
        }

		/// <summary>
		/// 向日志消息列表中添加消息，并更新消息文件
		/// </summary>
		/// <param name="typer">消息类型</param>
		/// <param name="msg">消息描述</param>
		/// <returns></returns>
		public int Add(int typer,string msg)
		{
			// A message whose type Scale excludes is neither written nor stored and returns 0;
			// otherwise the result is the new entry's index in the list.
			if(!check(typer))
			{
				return 0;
			}

			Logger logger=new Logger();
			logger.Time=DateTime.Now;
			logger.Typer=typer;
			logger.Msg=msg;
            // The lock is static, so every instance serializes rotation, writing and list
            // insertion, even instances that point at different files.
            lock (fileLock)
            {
            if (File.Exists(logPath))
            {
                FileInfo file = new FileInfo(logPath);
                long flen = file.Length;

                //当日志消息长度大于10M时，建立备份，并清楚记录
                if (flen > 10*1024*1024)
                {
                    // The file rotates once it exceeds 10 MiB (10,485,760 bytes). The backup name
                    // is Tools.getFileEscapeExtension's result plus the year, a two-digit month
                    // and a two-digit day, so month 3 day 5 contributes "0305", followed by
                    // ".log".
                    string backup = Tools.getFileEscapeExtension(logPath)
                        + DateTime.Now.Year.ToString()
                        + (DateTime.Now.Month > 9 ? DateTime.Now.Month.ToString() : ("0" + DateTime.Now.Month))
                        + (DateTime.Now.Day > 9 ? DateTime.Now.Day.ToString() : "0" + DateTime.Now.Day);
                    //当天已有备份时，以“(1)”、“(2)”等区分
                    string backupName = backup + ".log";
                    // If that name exists, n counts up to the first free "(n).log" name, so a
                    // third rotation on one day yields "(2).log".
                    for (int n = 1; File.Exists(backupName); n++)
                        backupName = backup + "(" + n + ").log";
                    File.Copy(logPath, backupName);

                    File.Delete(logPath);
                    // Clearing drops the in-memory entries along with the file, so a later save
                    // covers only entries added since the last rotation.
                    this.Clear();
                }
            }
            if (logPath != "")
            {
                // The writer appends and is closed after each line, so every entry reaches disk at
                // once, and the file is reopened on each call.
                writer = new StreamWriter(logPath, true);
                writer.WriteLine(logger.ToString());
                writer.Flush();
                writer.Close();
            }
            return base.Add(logger);
            }
		}


		/// <summary>
		/// 检查指定类型的消息是否应该被记录
		/// </summary>
		/// <param name="typer">消息类型</param>
		/// <returns></returns>
		private bool check(int typer)
		{
			// recordTypers is indexed by the Logger constant and maps it to a RECORD_ constant:
			// ERROR (1) maps to RECORD_ERROR (3), so Scale = {3} keeps only errors. typer must be
			// 0 to 3 unless a RECORD_ALL entry comes earlier in Scale, or the lookup throws
			// IndexOutOfRangeException.
			foreach(int i in scale)
			{
				if(i==RECORD_ALL)			
					return true;
				if(i==recordTypers[typer])					
					return true;
			}
			return false;
		}


		/// <summary>
		/// 添加无消息类型的消息
		/// </summary>
		/// <param name="msg">消息描述</param>
		/// <returns></returns>
		public int Add(string msg)
		{
			return Add(Logger.COMMON,msg);
		}


		/// <summary>
		/// 添加警告类型的消息
		/// </summary>
		/// <param name="msg">消息描述</param>
		/// <returns></returns>
		public int AddWARNNING(string msg)
		{
			return Add(Logger.WARNNING,msg);
		}


		/// <summary>
		/// 添加错误类型的消息
		/// </summary>
		/// <param name="msg">消息描述</param>
		/// <returns></returns>
		public int AddERROR(string msg)
		{
			return Add(Logger.ERROR,msg);
		}


		/// <summary>
		/// 添加致命错误类型的消息
		/// </summary>
		/// <param name="msg">消息描述</param>
		/// <returns></returns>
		public int AddFATAL(string msg)
		{
			return Add(Logger.FATAL,msg);
		}


		/// <summary>
		/// 获取指定类型的消息
		/// </summary>
		/// <param name="typer"></param>
		/// <returns></returns>
		public ArrayList getLoggers(int typer)
		{
			LogMessage logs=new LogMessage();
			// A Logger matches only the inherited ArrayList.Add(object), so copies are not
			// filtered, retimed or written to a file; the result is a LogMessage, which lets the
			// getXLogs casts succeed.
			foreach(Logger l in this)
			{
				if(l.Typer==typer)
					logs.Add(l);
			}
			return logs;
		}


		/// <summary>
		/// 获取通常类型的消息
		/// </summary>
		/// <returns></returns>
		public LogMessage getCOMMONLogs()
		{
			return getLoggers(Logger.COMMON) as LogMessage;
		}


		/// <summary>
		/// 获取错误类型的消息
		/// </summary>
		/// <returns></returns>
		public LogMessage getERRORLogs()
		{
			return getLoggers(Logger.ERROR) as LogMessage;
		}


		/// <summary>
		/// 获取警告类型的消息
		/// </summary>
		/// <returns></returns>
		public LogMessage getWARNNINGLogs()
		{
			return getLoggers(Logger.WARNNING) as LogMessage;
		}


		/// <summary>
		/// 获取致命错误类型的消息
		/// </summary>
		/// <returns></returns>
		public LogMessage getFATALLogs()
		{
			return getLoggers(Logger.FATAL) as LogMessage;
		}

		/// <summary>
		/// 获取指定时间段内的消息
		/// </summary>
		/// <param name="from">起始时间</param>
		/// <param name="to">终止时间</param>
		/// <returns></returns>
		public ArrayList getPeriodLogs(DateTime from, DateTime to)
		{
			LogMessage logs=new LogMessage();
			foreach(Logger l in this)
			{
				// Both time bounds are inclusive.
				if(l.Time>=from && l.Time<=to)
					logs.Add(l);
			}
			return logs;
		}

        /// <summary>
        /// 将日志保存到指定的日志文件路径中
        /// </summary>
        /// <param name="path">指定的日志文件路径</param>
        public void saveAs(String path)
        {
            if (!File.Exists(path))
            {
                throw new System.IO.FileNotFoundException("没有找到文件路径：" + path);
            }
            // StreamWriter(path) overwrites rather than appends, so the file ends up holding
            // exactly the in-memory entries, one ToString line each.
            System.IO.StreamWriter writer = new System.IO.StreamWriter(path);
            foreach (Logger logger in this)
            {
                writer.WriteLine(logger.ToString());
            }
            writer.Close();
        }


        /// <summary>
        /// 将日志消息保存到当前的日志消息文件中
        /// </summary>
        public void save()
        {
            saveAs(logPath);
        }
		#endregion
	}
}
