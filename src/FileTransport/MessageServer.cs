/*
 * Runs a TCP server that accepts encrypted upload requests from configured clients and receives
 * each file over a second, shared port. The constructor validates the collaborators and reads the
 * address, both ports and the thread count from configs. listen then binds the control socket and
 * starts ListenerNum background threads, each of which accepts one connection, serves it and
 * exits. Every exit decrements threadCount and calls startNewThread, which tops the pool back up.
 * A request flows through getMessageFromClient, proccessMessage and downloadFile, with replies
 * framed and encrypted per client by sendMessageToClient.
 */
namespace Fetch.Common.FileTransport
{
    using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using System.Collections;
	using System.IO;
	using System.Data;

    public class MessageServer
	{
        #region 数据成员
        private Socket listener = null;
		/// <summary>
		/// Count of listening threads started and not yet finished; it is changed only through
		/// Interlocked and compared with listenerNum in startNewThread to decide how many threads
		/// to add.
		/// </summary>
		private int threadCount = 0;
		/// <summary>
		/// The default bind address is the first address DNS resolves for the local host name; a
		/// ServerIP entry in configs replaces it in the constructor.
		/// </summary>
		private IPAddress localIPAddress = Dns.Resolve(Dns.GetHostName()).AddressList[0];

		private int listenerPort;
		private int fileReceivePort;

		private bool isListening = false;
		private int listenerNum;
        //当前线程序号
        private long threadIndex = 0;

		private Secret secret = null;
		
		/// <summary>
		/// Shared by every upload: it is created on first use, stopped after each transfer and
		/// restarted by the next one, always while fileReceiveLock is held.
		/// </summary>
		private TcpListener tcpListener = null;

		//各线程共用文件监听对象时的锁
		private readonly object fileReceiveLock = new object();

		private LogMessage logMessage = null;

		/// <summary>
		/// Threads started by listen are added here; replacements started by startNewThread are
		/// not.
		/// </summary>
		private ArrayList listenerThreads = null;

		private ConfigurationLoader configs = null;
		#endregion

		#region 构造函数
		/// <summary>
		/// The checks run in a fixed order, and each failure throws, so a constructed server has a
		/// log, a secret, a config source, two distinct ports in 1025–65535 that passed a trial
		/// bind, and a thread count of 1–100.
		/// </summary>
		public MessageServer( Secret secret, ConfigurationLoader configs, LogMessage logMessage)
		{
            #region 初始化日志
            // The log is checked first because every later failure branch writes to it before
            // throwing.
            if (logMessage != null)
                this.logMessage = logMessage;
            else
            {
                throw new NullReferenceException( "日志对象为空!");
            }
            #endregion

            #region 初始化线程列表
            if ( listenerThreads == null)
                listenerThreads = new ArrayList();
            #endregion

            #region 初始化加密组件
            if ( secret != null)
                this.secret = secret;
            else
            {
                this.logMessage.AddERROR( "加密实例对象为空!");
                throw new NullReferenceException( "加密实例对象无引用！");
            }
            #endregion

            #region 初始化系统配置
            if (configs != null)
                this.configs = configs;
            else
            {
                this.logMessage.AddERROR( "系统配置实例对象无引用！");
                throw new NullReferenceException("系统配置实例对象无引用！");
            }
            #endregion

            #region 加载监听地址
            object serverIP = configs.getConfigValue( "ServerIP");
            if ( serverIP != null)
                localIPAddress = IPAddress.Parse( (string)serverIP);
            #endregion

            #region 加载消息监听端口号
            // Example: a ListenerPort of 1024 fails the range test, while 8000 passes it and is
            // then accepted only if a trial bind on the server address succeeds.
            int listenerPort = (int)configs.getConfigValue( "ListenerPort");
            if ( ( listenerPort >= 1025)&&( listenerPort <= 65535))
            {
                if ( isInUsing( listenerPort) == false)
                    this.listenerPort = listenerPort;
                else
                {
                    this.logMessage.AddERROR( "消息服务器监听端口号被占用！");
                    throw new Exception( "消息服务器监听端口号被占用！");
                }
            }
            else
            {
                this.logMessage.AddERROR("消息服务器监听端口号不在有效范围内（1025~65535）！");
                throw new Exception("消息服务器监听端口号不在有效范围内（1025~65535）！");
            }
            #endregion

            #region 加载文件传输端口号
            int fileReceivePort = (int)configs.getConfigValue("FileReceivePort");
            if ((fileReceivePort >= 1025) && (fileReceivePort <= 65535))
            {
                if (isInUsing(fileReceivePort) == false)
                {
                    // Both ports are bound on the same address, so equal values are rejected even
                    // though each passed the in-use test on its own.
                    if (fileReceivePort != listenerPort)
                        this.fileReceivePort = fileReceivePort;
                    else
                    {
                        this.logMessage.AddERROR( "文件接收端口号与消息监听端口号一致，发生冲突！");
                        throw new Exception("文件接收端口号与消息监听端口号一致，发生冲突！");
                    }
                }
                else
                {
                    this.logMessage.AddERROR("文件接收端口号被占用！");
                    throw new Exception("文件接收端口号被占用！");
                }
            }
            else
            {
                this.logMessage.AddERROR("文件接收端口号不在有效范围内（1025~65535）！");
                throw new Exception("文件接收端口号不在有效范围内（1025~65535）！");
            }
            #endregion

            #region 加载消息监听线程数
            // This count sets both the listen backlog and the number of accepting threads kept
            // alive.
            int listenerNum = (int)configs.getConfigValue( "ListenerNum");
		    if ( ( listenerNum >= 1) && ( listenerNum <= 100))
			    this.listenerNum = listenerNum;
			else
			{
                this.logMessage.AddERROR("消息服务器监听线程数不在有效范围内（1~100）！");
                throw new Exception("消息服务器监听线程数不在有效范围内（1~100）！");
			}
            #endregion
		}
		#endregion
		
        public ArrayList getLogMessage()
        {
            return this.logMessage;
        }

		#region 端口是否被占用
		/// <summary>
		/// Probes a port by binding a throwaway socket on the server address and closing it. Any
		/// exception, not only an address-in-use error, is reported as in use.
		/// </summary>
		private bool isInUsing( int port)
		{
		    Socket tempListener = null;
		    try
		    {
				IPEndPoint ipEndPoint = new IPEndPoint( localIPAddress, port);	
				tempListener = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				tempListener.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption( false, 0));
				tempListener.Bind( ipEndPoint);
				tempListener.Close();
		        return false;
		    }
		    catch
		    {
		        if ( tempListener != null)
				    tempListener.Close();
                return true;
		    }
		}
		#endregion

		#region 开始监听
		public bool listen()
		{
            #region 如果正在监听则返回
            // Repeated calls after a successful start do nothing and report success.
            if (isListening == true)
				return true;
            #endregion

            Thread thread = null;
            try
			{
                #region 开始监听
                IPEndPoint ipEndPoint = new IPEndPoint(localIPAddress, listenerPort);	
				listener = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				listener.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption( false, 0));
				listener.Bind( ipEndPoint);
				// listenerNum is passed as the backlog of pending connections.
				listener.Listen( listenerNum);	
                #endregion

                #region 启动监听线程
                int i = 0;
				// All threads share one listening socket, and each blocks in Accept until a client
				// connects.
				while (i < listenerNum)
				{
					ThreadStart listenThread = new ThreadStart( listeningProccess);
					thread = new Thread( listenThread);
                    thread.Name = threadIndex.ToString();
                    // Background threads do not keep the process alive once the foreground threads
                    // end.
                    thread.IsBackground = true;
					thread.Start();
					listenerThreads.Add( thread);
                    logMessage.Add("启动消息监听线程:" + thread.Name);
					i++;
                    Interlocked.Increment( ref threadCount);
                    threadIndex++;
				}
                #endregion

                // isListening becomes true only after the loop has started all listenerNum
                // threads.
                isListening = true;
				return true;
			}
			catch (Exception ex)
			{
                if (thread != null)
                    logMessage.AddFATAL("启动消息监听线程【" + thread.Name + "】出现问题:" + ex.Message);
                else
                    logMessage.AddFATAL("启动消息监听线程出现问题:" + ex.Message);
				isListening = false;
				return false;
			}
		}
		#endregion

		#region 监听线程的处理执行体程序
		/// <summary>
		/// Body of each pooled thread: it serves exactly one connection, then ends. threadCount is
		/// decremented once on each path out (rejection, normal end or exception) before the
		/// finally block calls startNewThread, so the pool refills after every connection.
		/// </summary>
		private void listeningProccess()
		{
			Socket clientSocket = null;
		    try
			{
				clientSocket = listener.Accept();
				IPAddress clientIPAddress = IPAddress.Parse(((IPEndPoint)clientSocket.RemoteEndPoint).Address.ToString());
                // Clients are admitted by address. The key is the client address text followed by
                // _UploadFilePath, and a missing or empty value closes the connection without any
                // reply.
                string uploadPath = (string )configs.getConfigValue( clientIPAddress + "_UploadFilePath");
                if (( uploadPath == "")||( uploadPath == null))
                {
                    logMessage.Add("线程【" + Thread.CurrentThread.Name + "】开始处理：客户机：【" + clientIPAddress + "】请求不在售予服务之列，请求被拒绝。");
                    Interlocked.Decrement( ref threadCount);
                    return;
                }
				logMessage.Add( "线程:[" + Thread.CurrentThread.Name + "]"+"开始接受客户端:" + clientIPAddress + "的连接。");
				// proccessRequest handles its own exceptions, so the catch below covers Accept,
				// the address parsing and the configuration lookup.
				proccessRequest( clientSocket, clientIPAddress);
				Interlocked.Decrement( ref threadCount);
			}	
			catch(Exception ex)
			{
				logMessage.AddFATAL("系统异常:" + "线程[" + Thread.CurrentThread.Name + "]" + ex.Message);
				Interlocked.Decrement( ref threadCount);
			}
            finally
            {
                if (clientSocket != null)
                    clientSocket.Close();
                logMessage.Add("线程【" + Thread.CurrentThread.Name  + "】：正常结束。");
                //启动创建新线程的方法
                startNewThread();
            }
		}
		#endregion
		
		#region 补充新线程方法
		//各线程结束时依次补充，不让线程数超过监听线程数
		[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		private void startNewThread()
		{
            // Synchronized locks on this instance, so concurrently finishing threads refill one at
            // a time. Example: with ListenerNum 5 and one thread ending, threadCount drops to 4,
            // this loop starts one thread and stops at 5. A start failure logs and breaks, leaving
            // the pool short until another thread ends.
            while (threadCount < listenerNum)
            {
                Thread currentThread = null;
                try
                {
                    ThreadStart listenThread = new ThreadStart(listeningProccess);
                    currentThread = new Thread(listenThread);
                    currentThread.IsBackground = true;
                    currentThread.Start();
                    currentThread.Name = threadIndex.ToString();
                    logMessage.Add("线程【" + currentThread.Name  + "】：正常启动!");
                    Interlocked.Increment( ref threadCount);
                    threadIndex++;
                }
				catch
				{
					logMessage.AddERROR("线程【" + currentThread.Name + "】：启动失败!请重新启动服务！");
					break;
				}
            }
		}
		#endregion

		#region 处理请求方法
		/// <summary>
		/// Reads one request and hands it to proccessMessage. A null request means reading or
		/// decrypting failed and was already logged, so nothing is sent. Any exception is answered
		/// with ERROR014.
		/// </summary>
		private void proccessRequest( Socket handler, IPAddress clientIPAddress)
		{
			try
			{
                string requestMsg = getMessageFromClient( handler, clientIPAddress);
                //请求不为空
                if (requestMsg != null)
                {
                    //能完全处理请求
                    if (proccessMessage(requestMsg, clientIPAddress, handler) == true)
                        logMessage.Add("线程【" + Thread.CurrentThread.Name + "】：处理客户端" + clientIPAddress + "的请求：" + requestMsg + "成功！");
                    //不能完全处理请求
                    else
                        logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：处理客户端" + clientIPAddress + "的请求:" + requestMsg + "失败！");
                }
			}
			catch( Exception e)
			{
				logMessage.AddFATAL( "线程【" + Thread.CurrentThread.Name + "】：系统发生异常:" + e.Message);
				string msg = "<CODE>ERROR014</CODE>";
                sendMessageToClient( handler, msg, clientIPAddress);
			}
		}
		#endregion

		#region 处理消息
		/// <summary>
		/// Decodes the request code and dispatches on it; only codes beginning with UPLOAD, in any
		/// letter case, are served. Every failure is logged and most also send an error code, while
		/// the return value only selects the log line in proccessRequest.
		/// </summary>
		private bool proccessMessage( string msg, IPAddress clientIPAddress, Socket handler)
		{
			//获取消息代码
			string msgCode = Tools.getCode( msg)?.Trim();
            //消息代码解析出错时
			if ( msgCode == null)
			{
				// The raw request text is echoed back inside the ERROR001 reply.
				logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：来自客户端" + clientIPAddress + "的消息无法解析！");
				string error = "<CODE>ERROR001</CODE>" + "<ARG>" + msg + "</ARG>";
                sendMessageToClient( handler, error, clientIPAddress);
				return false;
			}
			else
			{
				//获取消息参数
				string[] args = Tools.getArgs( msg, "ARG");
                //文件上传请求
				if ( msgCode.ToUpper().StartsWith( "UPLOAD"))
				{
                    //消息格式不对
                    if (args.Length <= 2)
                    {
                        // An upload needs at least three arguments, which downloadFile reads as
                        // file name, size and MD5 code; two or fewer get ERROR002.
                        logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：客户端" + clientIPAddress  + "上传请求消息格式无效！");
                        string error = "<CODE>ERROR002</CODE>" + "<ARG>" + msg + "</ARG>";
                        sendMessageToClient(handler, error, clientIPAddress);
                        return false;
                    }
					//从配置项中获取上传路径
				    string uploadPath = (string )configs.getConfigValue( clientIPAddress + "_UploadFilePath");
                    //无法获取上传路径
					if ( uploadPath == null)
					{
						// Reached when the address has no upload path entry; empty values were
						// already turned away in listeningProccess.
						logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：找不到客户端" + clientIPAddress + "上传文件目录配置项！");
						string error = "<CODE>ERROR003</CODE>";
                        sendMessageToClient( handler, error, clientIPAddress);
						return false;
					}
                    //上传的目录无法创建
                    if (createDirectory(uploadPath) == false)
                    {
                        logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：无法创建客户端" + clientIPAddress + "的上传目录无法创建！");
                        string error = "<CODE>ERROR006</CODE>";
                        sendMessageToClient(handler, error, clientIPAddress);
                        return false;
                    }
					//上传目录与上传文件名相同
					if ( isExist( uploadPath, args[0]) == true)
					{
						// When isExist reports a match, the upload is refused with ERROR009
						// instead of being received.
						logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：客户端" + clientIPAddress  + "的上传目录" + uploadPath + "中已经存在与文件" + args[0] + "同名的文件！");
						string error = "<CODE>ERROR009</CODE>" +"<ARG>" + args[0]+ "</ARG>";
                        sendMessageToClient( handler, error, clientIPAddress);
						return false;
					}
					else
					{
						// downloadFile sends its own replies, so a false result here is only
						// logged.
						if ( downloadFile( args, uploadPath, handler, clientIPAddress) == true)
						{
							logMessage.Add( "线程【" + Thread.CurrentThread.Name + "】：接收客户端:" + clientIPAddress + "的上传文件" + args[0] + "成功!");
							return true;
						}
					}
					logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：接收客户端:" + clientIPAddress + "的上传文件" + args[0] + "失败!");
					return false;
				}
				else
				{
					// Codes other than UPLOAD get no reply; the connection closes when the thread
					// ends.
					logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：来自客户端" + clientIPAddress  + "的消息无效！");
					return false;
				}
			}
		}
		#endregion

		#region 从客户端下载文件方法
		/// <summary>
		/// Receives one file over the shared file port. It resolves the local name, checks that the
		/// name stays inside uploadPath, takes fileReceiveLock, makes sure tcpListener is listening
		/// and creates the file. It then sends DOWNLOAD001 with the file port, accepts one data
		/// connection, copies fileSize bytes and waits for a control message. Finally it verifies
		/// length and MD5 and replies DOWNLOAD003 or DOWNLOAD004. A failed verification or an
		/// exception deletes the file.
		/// </summary>
		private bool downloadFile( string[] args, string uploadPath, Socket handler, IPAddress clientIPAddress)
		{
			// The local name comes from Tools.getFileName for this directory and is used for the
			// stored file and the result replies, while DOWNLOAD001 echoes the name the client
			// sent.
			string fileName = args[0];
            //若存在与文件重名的文件则更改文件名
            fileName = Tools.getFileName(uploadPath, fileName, 1);
			long fileSize = 0;
			// A size that Tools.isAInt rejects leaves fileSize at 0, so the receive loop is
			// skipped and verification expects an empty file.
			if ( Tools.isAInt( args[1]))
			{
				fileSize = int.Parse( args[1]);
			}
			string fileMD5Code = args[2];
			TcpClient tcpClient = null;
			FileStream fileStream = null;
			BinaryWriter binaryWriter = null;
			bool fileReceiveLocked = false;
			logMessage.Add( "线程【" + Thread.CurrentThread.Name + "】：开始建立文件监听...");
			string path = Path.Combine( uploadPath, fileName);
			// Checked before the lock, so a name that climbs out of the upload directory is
			// refused with DOWNLOAD004 without touching the file port.
			if ( isInsideDirectory( uploadPath, path) == false)
			{
				logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：客户端" + clientIPAddress + "上传的文件名" + fileName + "无效！");
				string error = "<CODE>DOWNLOAD004</CODE><ARG>" + fileName + "</ARG>";
				sendMessageToClient( handler, error, clientIPAddress);
				return false;
			}
			// The lock is taken inside try with the ref flag, so finally releases it only if it
			// was acquired. It is held for the whole transfer, so uploads from all threads take
			// turns on the one file port.
			try
			{
				//一次只让一个线程使用文件监听对象，直至接收完毕
				Monitor.Enter( fileReceiveLock, ref fileReceiveLocked);
				//若文件监听对象还没创建
				if ( tcpListener == null)
				{
					tcpListener = new TcpListener( localIPAddress, fileReceivePort);
					tcpListener.Start();
				}
				else//若文件监听对象已经创建 则确认其监听状态
				{
					try
					{
						// Pending throws InvalidOperationException on a listener that is not
						// started, which is how a listener stopped by an earlier transfer is
						// detected and restarted.
						tcpListener.Pending();
					}
					catch
					{
						tcpListener.Start();
					}
				}
				logMessage.Add( "线程【" + Thread.CurrentThread.Name + "】：文件监听成功！开始在本地创建文件" + fileName);
				// The using block disposes the stream on every path out, in addition to the
				// explicit Close calls.
				using ( fileStream = new FileStream( path, FileMode.OpenOrCreate))
				{
					binaryWriter = new BinaryWriter( fileStream);
					logMessage.Add( "线程【" + Thread.CurrentThread.Name + "】：向客户端" + clientIPAddress + "发送允许上传文件" + fileName + "的消息");
					// DOWNLOAD001 tells the client which port to connect to for the data.
					string msg = "<CODE>DOWNLOAD001</CODE>" + "<ARG>" + args[0] + "</ARG>"
							   + "<ARG>" + fileReceivePort+ "</ARG>";
                    if (sendMessageToClient(handler, msg, clientIPAddress) == true)
                    {
                        // Blocks until a client connects to the file port.
                        tcpClient = tcpListener.AcceptTcpClient();
                        int count = 0;
                        byte[] buffer = new byte[4098];
                        long fileSizeCounter = 0;
                        logMessage.Add("线程【" + Thread.CurrentThread.Name  + "】：开始接受客户端" + clientIPAddress + "上传的文件" + fileName + "数据");
                        // Example: a fileSize of 10000 arriving in reads of 4098, 4098 and 1804
                        // bytes reaches 10000 and ends the loop. If the sender closes early, a
                        // zero read ends it and the length check below fails.
                        while (fileSizeCounter < fileSize)
                        {
                            if ((count = tcpClient.GetStream().Read(buffer, 0, buffer.Length)) == 0)
                                break;
                            else
                            {
                                binaryWriter.Write(buffer, 0, count);
                                fileSizeCounter = fileSizeCounter + count;
                            }
                        }
                        // Closing the writer flushes and closes the file before its MD5 is
                        // computed; the listener is stopped so that the next transfer restarts it.
                        binaryWriter.Close();
                        tcpClient.Close();
                        tcpListener.Stop();

                        // Blocks for the client's next control message; its content is discarded,
                        // so the call only waits for the client before the file is verified.
                        getMessageFromClient(handler, clientIPAddress);

                        logMessage.Add("线程【" + Thread.CurrentThread.Name  + "】：接收客户端" + clientIPAddress + "上传的文件" + fileName + "数据完毕！");
                        logMessage.Add("线程【" + Thread.CurrentThread.Name  + "】：开始验证文件" + fileName);
                        string sourceMD5Code = Tools.createFileMD5Code(path);
                        // Both the stored length and the MD5 text, compared case-sensitively, must
                        // match the request's size and code.
                        if ((new FileInfo(path).Length == fileSize) && (sourceMD5Code == fileMD5Code))
                        {
                            logMessage.Add("线程【" + Thread.CurrentThread.Name  + "】：文件" + fileName + "验证成功！");
                            string result = "<CODE>DOWNLOAD003</CODE><ARG>" + fileName + "</ARG>";
                            sendMessageToClient(handler, result, clientIPAddress);
                            logMessage.Add("线程【" + Thread.CurrentThread.Name  + "】：客户端" + clientIPAddress + "上传文件:" + fileName + "成功！");
                            if (fileStream != null)
                                fileStream.Close();
                            return true;
                        }
                        else
                        {
                            logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：文件" + fileName + "验证失败！");
                            string result = "<CODE>DOWNLOAD004</CODE><ARG>" + fileName + "</ARG>";
                            sendMessageToClient(handler, result, clientIPAddress);
                            logMessage.Add("线程【" + Thread.CurrentThread.Name + "】：客户端" + clientIPAddress + "上传文件:" + fileName + "失败！");
                            if (fileStream != null)
                                fileStream.Close();
                            try
                            {
                                // A failed verification removes the file; deletion errors are
                                // ignored so that the false result is still returned.
                                File.Delete(path);
                            }
                            catch
                            {}
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when DOWNLOAD001 could not be sent, so no data connection was
                        // accepted.
                        if (fileStream != null)
                            fileStream.Close();
                        if (binaryWriter != null)
                            binaryWriter.Close();
                        if (tcpClient != null)
                            tcpClient.Close();
                        if (tcpListener != null)
                            tcpListener.Stop();
                        return false;
                    }
				}
			}
			catch ( Exception e)
			{
				// On any exception the resources are closed, the client gets DOWNLOAD004 and the
				// partial file is deleted.
				if ( fileStream != null)
					fileStream.Close();
				if ( binaryWriter != null)
					binaryWriter.Close();
				if ( tcpClient != null)
					tcpClient.Close();
				if ( tcpListener != null)
					tcpListener.Stop();
				logMessage.AddERROR( "线程【" + Thread.CurrentThread.Name + "】：接收客户端" + clientIPAddress + "上传文件" + fileName + "数据过程中发生异常：" + e.Message);
                string result = "<CODE>DOWNLOAD004</CODE><ARG>" + fileName + "</ARG>";
                sendMessageToClient(handler, result, clientIPAddress);
				try
				{
					File.Delete( path);
				}
				catch
				{}
				return false;
			}
			finally
			{
				if ( fileStream != null)
					fileStream.Close();
				if ( binaryWriter != null)
					binaryWriter.Close();
				if ( tcpClient != null)
					tcpClient.Close();
				// Releasing only when Monitor.Enter set the flag avoids a
				// SynchronizationLockException if acquisition never happened.
				if ( fileReceiveLocked)
					Monitor.Exit( fileReceiveLock);
			}
		}
		#endregion

		#region 判断文件是否存在
		/// <summary>
		/// A missing directory is created and reported as holding no match. Otherwise each entry
		/// Directory.GetFiles returns is compared with fileName after both are upper-cased.
		/// </summary>
		private bool isExist( string dir, string fileName)
		{
			//如果指定的目录不存在则创建随即返回假
			if ( !Directory.Exists( dir))
			{
				Directory.CreateDirectory( dir);
				return false;
			}
			//比对文件名
			string[] files = (string[])Directory.GetFiles( dir);
			foreach( string fn in files)
			{
				if ( fn.ToUpper() == fileName.ToUpper())
					return true;
			}
			//比对不成功则返回假
			return false;
		}
		#endregion

		#region 创建目录
		/// <summary>
		/// Returns true for an existing directory or one created here; any exception from creation
		/// gives false.
		/// </summary>
		private bool createDirectory( string dir)
		{
			//如果指定的目录已存在则返回真
			if ( Directory.Exists( dir))
				return true;

			//指定的目录不存在则创建并返回真
			try
			{
				if ( Directory.CreateDirectory( dir) == null)
					return false;
			}
			catch
			{
				return false;
			}
            return true;
        }
		#endregion

		#region 判断路径是否位于目录之内
		private static bool isInsideDirectory( string dir, string path)
		{
			try
			{
				string baseDir = Path.GetFullPath( dir).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string fullPath = Path.GetFullPath( path);
				return fullPath.StartsWith( baseDir, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}
		#endregion

        #region 消息交换方法
        #region 向客户端发送消息
        /// <summary>
        /// Sends only on a connected socket. The message is encrypted with the client's key,
        /// wrapped as &lt;MSG&gt;…&lt;/MSG&gt;&lt;EOF&gt; and sent as UTF-8; a null from encrypt or
        /// any exception returns false without sending.
        /// </summary>
        private bool sendMessageToClient( Socket handler, string msg, IPAddress clientIPAddress)
        {
            try
            {
                if ((handler != null) && (handler.Connected == true))
                {
                    msg = encrypt(msg, clientIPAddress);
                    if (msg == null)
                        return false;
                    msg = "<MSG>" + msg + "</MSG>" + "<EOF>";
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(msg);
                    handler.Send( data);
                    return true;
                }
                else
                    logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：向客户端" + clientIPAddress + "发送消息时发生异常:客户端已经关闭连接或者连接异常</ARG>");
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region 从客户端接收消息
        /// <summary>
        /// Reads one framed message: it receives into a 1 MiB buffer until the accumulated text
        /// ends with &lt;EOF&gt; or a receive returns 0, takes the first MSG value from
        /// Tools.getArgs, decrypts it with the client's key and trims it. A failed decryption
        /// returns null, so Trim throws and the catch turns that into a logged null result.
        /// </summary>
        private string getMessageFromClient(Socket handler, IPAddress clientIPAddress)
        {
            try
            {
                if (handler != null)
                {
                    byte[] buffer = new byte[1024 * 1024];
                    int length = 0;
                    string result;
                    length = handler.Receive( buffer);
                    result = System.Text.Encoding.UTF8.GetString(buffer, 0, length);
                    //如果消息为分段消息则继续读取
                    while (!result.EndsWith("<EOF>"))
                    {
                        length = handler.Receive(buffer);
                        // A zero-length receive means the peer closed; whatever was gathered is
                        // still parsed.
                        if (length == 0)
                            break;
                        result += System.Text.Encoding.UTF8.GetString( buffer, 0 , length);
                    }
                    result  = Tools.getArgs( result, "MSG")[0];
                    result = decrypt(result, clientIPAddress);
                    return result.Trim();
                }
                else
                {
                    logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：获取客户端" + clientIPAddress + "消息发生异常！");
                    return null;
                }
            }
            catch (Exception ex)
            {
                logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：获取客户端" + clientIPAddress + "消息发生异常：" + ex.Message);
                return null;
            }
        }
        #endregion
        #endregion

        #region 加密消息
        private string encrypt(string data, IPAddress clientIPAddress)
        {
            try
            {
                // The key is the config value under the client address text followed by
                // _MessageEncKey; any exception is logged with ERROR013 and yields null.
                return secret.DesEncrypt(data, (string)configs.getConfigValue(clientIPAddress + "_MessageEncKey"));
            }
            catch (Exception ex)
            {
				logMessage.AddERROR("<CODE>ERROR013</CODE>" + "<ARG>" + ex.Message + "</ARG>");
                return null;
            }
        }
        #endregion

		#region 解密消息
		private string decrypt( string data, IPAddress clientIPAddress)
		{
            try
            {
                // Decryption uses a separate per-client key under _MessageDecKey. Failures log and
                // return null, which getMessageFromClient then turns into a null request.
                return secret.DesDecrypt(data,(string)configs.getConfigValue(clientIPAddress + "_MessageDecKey"));
            }
            catch (Exception ex)
            {
                logMessage.AddERROR("线程【" + Thread.CurrentThread.Name + "】：解密消息发生异常:" + ex.Message);
                return null;
            }
		}
		#endregion
		
	}
}
