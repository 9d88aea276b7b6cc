/*
 * Uploads a file to a server over TCP using a DES-protected text protocol. The constructor pulls
 * the server address, port, a temp directory and three keys from the configuration loader.
 * uploadFile connects, encrypts the file to a temp copy, and sends an UPLOAD001 request with name,
 * size and MD5. On a DOWNLOAD001 reply it streams the copy over a second connection to the port
 * the server names, then sends DOWNLOAD003 and expects DOWNLOAD003 back. Control messages travel
 * on one message socket, each encrypted to Base64 and wrapped in MSG and EOF tags; failures are
 * logged and then thrown.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Fetch.Common.FileTransport
{
    /// <summary>
    /// 封装套接口消息客户端
    /// </summary>
    public class MessageClient
    {        
        /// <summary>
        /// 服务端IP
        /// </summary>
        private String serverIP = "";
        /// <summary>
        /// 服务端端口
        /// </summary>
        private int serverPort = 0;
        /// <summary>
        /// 临时目录路径
        /// </summary>
        private String tempFileDir = "";
        /// <summary>
        /// 加密消息的密钥
        /// </summary>
        private String encMesKey = "";
        /// <summary>
        /// 解密消息的密钥
        /// </summary>
        private String decMesKey = "";
        /// <summary>
        /// 加密文件的密钥
        /// </summary>
        private String encFileKey = "";

        #region 私有变量
        /// <summary>
        /// 套接字消息端口
        /// </summary>
        private Socket socket = null;

        /// <summary>
        /// 服务消息端口的终结节点
        /// </summary>
        private IPEndPoint remoteEP = null;

        /// <summary>
        /// 日志实例
        /// </summary>
        LogMessage logMessage = null;

        /// <summary>
        /// 系统配置实例
        /// </summary>
        private ConfigurationLoader sysConfigs = null;

        /// <summary>
        /// 加密实例
        /// </summary>
        private Secret secret = null;
        /// <summary>
        /// Set only by connectServer; sendMessageToServer and getMessageFromServer throw while it
        /// is false.
        /// </summary>
        private bool isConnected = false;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数初始化客户端相关属性
        /// </summary>
        /// <param name="secret">加密/解密实例</param>
        /// <param name="sysConfigs">系统配置实例</param>
        /// <param name="logMessage">日志实例</param>
        public MessageClient(Secret secret,ConfigurationLoader sysConfigs,LogMessage logMessage)
        {
            //初始化日志实例
            if (logMessage == null)
            {
                throw new System.NullReferenceException("系统错误：消息日志实例引用为空！");
            }
            this.logMessage = logMessage;
            if (secret == null || sysConfigs == null)
            {
                throw new NullReferenceException("系统错误：实例引用为空！");
            }
            this.secret = secret;
            this.sysConfigs = sysConfigs;
            
            // Each of the six settings is required; a missing one throws a plain Exception naming
            // the setting, and construction fails.
            Object obj = this.sysConfigs.getConfigValue("ServerIP");
            if(obj==null)
            {
                throw new System.Exception("系统配置错误：无法找到服务器IP地址配置项！");
            }
            serverIP=(String)obj;
            obj = this.sysConfigs.getConfigValue("ServerPort");
            if (obj == null)
            {
                throw new System.Exception("系统配置错误：无法找到服务器消息端口号配置项！");
            }
            // Unboxing needs the loader to return a boxed int for ServerPort; a string such as
            // "9000" would throw InvalidCastException here.
            serverPort = (int)obj;
            obj = this.sysConfigs.getConfigValue("TempFileDir");
            if (obj == null)
            {
                throw new System.Exception("系统配置错误：无法找到存放下载服务器未解密文件的目录配置项！");
            }
            tempFileDir = (String)obj;
            obj = this.sysConfigs.getConfigValue("EncMessageKey");
            if (obj == null)
            {
                throw new System.Exception("系统配置错误：无法找到消息加密密钥配置项！");
            }
            encMesKey = (String)obj;
            obj = this.sysConfigs.getConfigValue("DecMessageKey");
            if (obj == null)
            {
                throw new System.Exception("系统配置错误：无法找到消息解密密钥配置项！");
            }
            decMesKey = (String)obj;
            obj = this.sysConfigs.getConfigValue("EncFileKey");
            if (obj == null)
            {
                throw new System.Exception("系统配置错误：无法找到文件加密密钥配置项！");
            }
            encFileKey = (String)obj;
        }
        #endregion

        #region 方法

        #region 连接服务器
        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <returns></returns>
        public Boolean connectServer()
        {
            try
            {
                // IPAddress.Parse accepts only a literal address, so a host name in ServerIP
                // throws FormatException, which the general catch turns into false.
                remoteEP = new IPEndPoint(IPAddress.Parse(serverIP),
                    serverPort);
                //关闭上一次连接的套接字
                if (this.socket != null)
                    this.socket.Close();
                this.socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream, ProtocolType.Tcp);

                //设置读取超时10秒
                this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 10000);
                logMessage.Add("开始连接服务器:" + serverIP + ":" + serverPort + "...");

                this.socket.Connect(remoteEP);

                this.isConnected = true;
                return true;
            }
            catch (SocketException skx)
            {
                logMessage.AddERROR("连接服务器" + serverIP + ":" + serverPort + "出现套接字连接错误!" + skx.Message);
                this.isConnected = false;
                return false;
            }
            catch (Exception ex)
            {
                logMessage.AddERROR("连接服务器" + serverIP + ":" + serverPort + "出现异常：" + ex.Message);
                this.isConnected = false;
                return false;
            }
        }
        #endregion

        #region 上传文件
        /// <summary>
        /// 上传文件到指定目录
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>是否成功上传</returns>
        public Boolean uploadFile(String path)
        {
            // Every upload opens a fresh connection; the message socket stays open after
            // uploadFile returns or throws until the next connectServer call closes it.
            if (!this.connectServer())
            {
                logMessage.AddERROR("与服务器" + serverIP + ":" + serverPort + "连接失败!");
                throw new System.Exception("与服务器" + serverIP + ":" + serverPort + "连接失败!");
            }
            //连接验证
            if (!this.isConnected)
            {
                logMessage.AddERROR("没有与服务器连接，不能上传文件!");
                throw new Exception("没有与服务器连接！");
            }
            if (!File.Exists(path))
            {
                logMessage.AddERROR("文件路径" + path + "不存在！");
                throw new System.IO.FileNotFoundException("文件路径" + path + "不存在");
            }
            FileInfo file = new FileInfo(path);

            //获取文件名
            String fileName = file.Name;

            //临时文件路径
            String tempFile = Path.Combine(tempFileDir, System.Guid.NewGuid() + Tools.getFileExtension(path));

            //创建加密文件
            logMessage.Add("开始对文件"+fileName+"进行加密。");
            // The encrypted copy gets a GUID name with the original extension inside the temp
            // directory, so uploads of files with the same name use distinct temp files; the
            // server learns the original name only from the request.
            if (!secret.DesEncrypt(path, tempFile, encFileKey))
            {
                logMessage.AddERROR("对文件"+path+"加密失败！");
                throw new System.Exception("系统错误:加密文件:"+fileName+"失败");
            }
            logMessage.Add("文件"+fileName+"加密完成。");

            //获取创建加密文件的MD5码
            string md5 = Tools.createFileMD5Code(tempFile);
            //文件上传的请求消息
            String msg = "<CODE>UPLOAD001</CODE><ARG>" + fileName + "</ARG><ARG>" + new FileInfo(tempFile).Length + "</ARG><ARG>" + md5 + "</ARG>";            
            logMessage.Add("向服务器" + serverIP + "发送文件" + fileName + "上传请求.");
            // The request's three ARG values are the original file name, the byte length of the
            // encrypted copy (larger than the original because of DES padding) and the MD5 of that
            // encrypted copy.
            if (!sendMessageToServer(msg))
            {
                logMessage.AddERROR("向服务器" + serverIP + "发送文件" + fileName + "上传请求消息失败！");
                throw new Exception("向服务器" + serverIP + "发送文件" + fileName + "上传请求消息失败！");
            }

            //获取服务器收到上传请求后，返回的消息            
            String msg2 = getMessageFromServer();

            //如果没有接收到
            if (msg2 == null)
            {
                // decMsg returns null when decryption fails, which is how a null reply reaches
                // this check.
                logMessage.AddERROR("接收服务器消息出现异常！");
                throw new Exception("接收服务器消息出现异常！");
            }
            logMessage.Add("服务器" + serverIP + "接收上传文件" + fileName + "的请求。");

            //获取消息标记
            String code = Tools.getCode(msg2).Trim();

            //获取消息参数
            String[] args = Tools.getArgs(msg2, "ARG");

            //如果服务器消息发送格式错误
            if (code == "ERROR001")
            {
                // Each server error code handled below is logged and rethrown as an Exception with
                // matching text.
                logMessage.AddERROR("ERROR001:系统错误：消息发送格式错误！");
                throw new Exception("系统错误：消息发送格式错误！");
            }
            //如果客户端发送给服务器的消息格式错误
            if (code == "ERROR002")
            {
                logMessage.AddERROR("ERROR002:系统错误:发送给服务器的消息格式出错！");
                throw new Exception("系统错误:发送给服务器的消息格式出错！");
            }
            //如果服务器配置项无法找到
            if (code == "ERROR003")
            {
                logMessage.AddERROR("ERROR003:服务器系统错误:服务器配置项无法找到！");
                throw new Exception("服务器系统错误:服务器配置项无法找到！");
            }
            //如果服务器创建不了客户端的上传目录
            if (code == "ERROR006")
            {
                logMessage.AddERROR("ERROR006:服务器系统错误:无法创建客户端的上传目录！");
                throw new Exception("服务器系统错误:无法创建客户端的上传目录！");
            }
            //如果服务器上已经存在相同名字的文件
            if (code == "ERROR009")
            {
                logMessage.AddERROR("ERROR009:服务器上已经存在同名的文件:" + fileName + ",请修改该文件名后重传！");
                throw new Exception("服务器上已经存在同名的文件:" + fileName + ",请修改该文件名后重传！");
            }
            //如果服务器配置项无法找到
            if (code == "ERROR010")
            {
                logMessage.AddERROR("ERROR010:服务器系统错误:服务器配置项无法找到！");
                throw new Exception("服务器系统错误:服务器配置项无法找到！");
            }
            //如果服务器配置项无法找到
            if (code == "ERROR011")
            {
                logMessage.AddERROR("ERROR011:服务器系统错误:服务器配置项无法找到！");
                throw new Exception("服务器系统错误:服务器配置项无法找到！");
            }
            //如果服务器对本客户端上传文件的解密密钥配置项无法找到
            if (code == "ERROR013")
            {
                logMessage.AddERROR("ERROR013:服务器系统错误:服务器对本客户端上传文件的解密密钥配置项无法找到！");
                throw new Exception("服务器系统错误:服务器对本客户端上传文件的解密密钥配置项无法找到！");
            }
            //如果服务器发送异常
            if (code == "ERRPR014")
            {
                logMessage.AddERROR("ERRPR014:服务器系统异常!");
                throw new Exception("服务器系统异常!");
            }
            // DOWNLOAD001 is the only first reply that continues the upload; any code not matched
            // above falls through to the invalid-format exception at the end.
            if (code == "DOWNLOAD001")
            {
                //从消息中获取服务器提示上传文件使用的端口号
                int portSocket = int.Parse(args[1].Trim());
                // The port comes from the reply's second ARG (args[1]); the file data travels over
                // this separate TcpClient to that port on the same server IP, not over the message
                // socket.
                TcpClient tcpClient = new TcpClient();
                //设置上传文件的缓冲区域
                tcpClient.SendBufferSize = 2098176;
                tcpClient.Connect(IPAddress.Parse(serverIP), portSocket);

                FileStream fs = new FileStream(tempFile, FileMode.Open, FileAccess.Read);
                BinaryReader br = new BinaryReader(fs);
                // Chunks of up to 4098 bytes are copied until Read returns 0; nothing frames the
                // data, and closing the connection in finally ends the stream.
                byte[] buf = new byte[4098];
                int len = 0;
                logMessage.Add("开始上传文件:" + fileName);
                try
                {
                    while ((len = br.Read(buf, 0, buf.Length)) != 0)
                    {
                        tcpClient.GetStream().Write(buf, 0, len);
                    }
                }
                finally
                {
                    // The reader, file and data connection are closed and the encrypted temp copy
                    // is deleted even if a write throws.
                    br.Close();
                    fs.Close();
                    tcpClient.Close();
                    File.Delete(tempFile);
                }
                logMessage.Add("上传文件" + fileName + "完毕!");
                //通知服务器上传完毕，由服务器解密文件
                msg = "<CODE>DOWNLOAD003</CODE><ARG>" + fileName + "</ARG>";
                // With the data connection closed, the message socket is reused to ask the server
                // to finish the file named in the ARG.
                sendMessageToServer(msg);
                msg2 = getMessageFromServer();
                code = Tools.getCode(msg2);
                args = Tools.getArgs(msg2, "ARG");

                //如果服务器解密文件失败
                if (code == "ERROR012")
                {
                    logMessage.AddERROR("ERROR012服务器解密文件：" + fileName + "失败!");
                    throw new Exception("服务器系统错误:服务器解密文件 " + fileName + " 失败");
                }
                //如果服务器对文件MD5码验证失败
                if (code == "DOWNLOAD004")
                {
                    logMessage.AddERROR("服务器对文件:" + fileName + "验证失败!");
                    throw new Exception("服务器对文件:" + fileName + "验证失败");
                }
                // Only an echoed DOWNLOAD003 returns true; every other path out of uploadFile
                // throws, so callers never receive false.
                if (code == "DOWNLOAD003")
                {
                    logMessage.Add("文件" + fileName + "上传成功!");
                    return true;
                }
                //其他未知的服务器消息
                else
                {
                    logMessage.Add("文件" + fileName + "上传失败!");
                    throw new Exception("服务器系统错误:服务器消息无效！");
                }
            }
            // Reached for any first reply code not handled above; clearing isConnected stops
            // further use of the socket until the next connectServer.
            this.isConnected = false;
            logMessage.AddERROR("服务器消息格式无效!");
            throw new Exception("服务器系统错误:服务器消息格式无效！");
        }
        #endregion

        #region 发送消息到服务器
        /// <summary>
        /// 发送消息到服务器
        /// </summary>
        /// <param name="msg">要发送的消息</param>
        /// <returns>操作是否成功</returns>
        public Boolean sendMessageToServer(String msg)
        {
            if (!this.isConnected)
            {
                throw new Exception("没有与服务器连接！");
            }
            // encMsg returns null on any encryption failure, such as a key shorter than eight
            // characters, and that null becomes an exception here.
            if ((msg = encMsg(msg)) == null)
            {
                throw new Exception("消息加密失败！");
            }
            // The encrypted text is Base64, which never contains '<' or '>', so the MSG and EOF
            // tags cannot occur inside the payload and can be used to split it.
            msg = "<MSG>" + msg + "</MSG><EOF>";
            try
            {
                byte[] buf = Encoding.UTF8.GetBytes(msg);

                this.socket.Send(buf, SocketFlags.None);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 从服务器接收消息
        /// <summary>
        /// 从服务器接收消息
        /// </summary>
        /// <returns>接收到的消息</returns>
        public String getMessageFromServer()
        {
            if (!this.isConnected)
            {
                throw new Exception("没有与服务器连接！");
            }
            try
            {
                // Data is read into a 1 MiB buffer until the accumulated text ends with "<EOF>" or
                // the peer closes (Receive returns 0). Each chunk can be decoded on its own
                // because the tags and Base64 are all single-byte in UTF-8.
                byte[] buf = new byte[1024 * 1024];
                // The 10-second ReceiveTimeout set in connectServer makes a silent server raise a
                // SocketException here, which is rethrown.
                int l = socket.Receive(buf, SocketFlags.None);
                String msgString = Encoding.UTF8.GetString(buf, 0, l);
                while (!msgString.EndsWith("<EOF>"))
                {
                    l = this.socket.Receive(buf);
                    if (l == 0)
                        break;
                    msgString += (Encoding.UTF8.GetString(buf, 0, l));
                }
                // Only the first MSG element is used; decMsg then yields null instead of throwing
                // when it cannot be decrypted.
                msgString = Tools.getArgs(msgString, "MSG")[0];
                msgString = decMsg(msgString);
                return msgString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 加密消息
        /// <summary>
        /// 加密消息
        /// </summary>
        /// <param name="msg">要加密的消息</param>
        /// <returns>加密后的消息</returns>
        private String encMsg(String msg)
        {
            try
            {
                // Outgoing messages use encMesKey while replies are decrypted with decMesKey; DES
                // is symmetric, so the server must decrypt with the EncMessageKey text and encrypt
                // its replies with the DecMessageKey text.
                return secret.DesEncrypt(msg, encMesKey);
            }
            catch
            {
                return null;
            }
        }
        #endregion

        #region 解密消息
        /// <summary>
        /// 解密消息
        /// </summary>
        /// <param name="msg">要解密的消息</param>
        /// <returns>解密后的消息</returns>
        private String decMsg(String msg)
        {
            try
            {                
                return secret.DesDecrypt(msg, decMesKey);
            }
            catch
            {
                return null;
            }
        }
        #endregion
        #endregion
    }
}
