/*
 * Sends XML commands to a device over TCP port 9910 with a framed exchange: an 8-byte request
 * header (4-byte identifier plus body byte count) and the encoded body, answered by a 12-byte
 * header (identifier, body length, error code) and that many bytes of XML. Each public call opens
 * its own connection and closes it before returning, so calls share only the stored address and
 * port. The variants differ in timeouts, encoding and result form. SendHvCommand builds its
 * document with CreateLargeXml and passes it to ExecuteXmlCommand, and ReadExact does the
 * full-length reads for the CommandResult methods.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace DeviceConfigTool.CommonUtilityTool
{
    public class CameraTcpClient
    {
        /// <summary>
        /// Identifier word written as the first 4 bytes of every XML command request, sent in the
        /// machine's byte order through BitConverter.
        /// </summary>
        private const int XML_HEADER = 999424;
        /// <summary>
        /// Identifier word used only by the whitelist request, which is sent as a header with no
        /// body.
        /// </summary>
        private const int XML_LISTGETWL_HEADER = 1028096;

        private string _ip;
        /// <summary>
        /// No member changes this, so every instance connects to the same port and only the address
        /// differs.
        /// </summary>
        private int _port = 9910;

        public CameraTcpClient(string ip)
        {
            _ip = ip;
        }

        public async Task<string> SendXmlCommandAsync(string xmlContent)
        {
            // The blocking socket work runs on a thread-pool thread, and every outcome, failures
            // included, comes back as a display string rather than an exception.
            return await Task.Run(() =>
            {
                try
                {
                    // 1. 创建TCP Socket连接到设备 (端口为9910)
                    using (TcpClient client = new TcpClient(_ip, _port))
                    {
                        // 设备连上后不应答时，读取超时失败，而不是永远等待
                        client.ReceiveTimeout = 3000;
                        // The TcpClient constructor above has already connected, and this code
                        // gives that connect no timeout of its own.
                        using (NetworkStream stream = client.GetStream())
                        {
                            // 2. 将XML字符串转换为字节数组
                            // XML协议通常使用GB2312编码
                            byte[] content = Encoding.GetEncoding("GB2312").GetBytes(xmlContent);
                            // BitConverter follows the host byte order, so on a little-endian
                            // machine a 200-byte body goes out as length bytes C8 00 00 00.
                            byte[] header = BitConverter.GetBytes(XML_HEADER);
                            byte[] lenBytes = BitConverter.GetBytes(content.Length);

                            // 3. 发送数据包头 (8字节：4字节标识 + 4字节长度)
                            stream.Write(header, 0, 4);
                            stream.Write(lenBytes, 0, 4);
                            // 4. 发送实际XML内容 (GB2312编码)
                            stream.Write(content, 0, content.Length);

                            // 5. 读取相机返回的12字节响应包头
                            // 包头: 4字节标识 + 4字节XML长度 + 4字节错误码(如果不为0则失败)
                            byte[] responseHeader = new byte[12];
                            int read = 0;
                            // Read may return fewer bytes than asked, so it loops until all 12
                            // header bytes are in; a return of 0 means the peer closed the
                            // connection.
                            while (read < 12)
                            {
                                int r = stream.Read(responseHeader, read, 12 - read);
                                if (r == 0) throw new Exception("连接中断");
                                read += r;
                            }
                            int respHeader = BitConverter.ToInt32(responseHeader, 0);
                            int respLen = BitConverter.ToInt32(responseHeader, 4);
                            int errCode = BitConverter.ToInt32(responseHeader, 8);
                            // A nonzero error code ends the call here without reading any body the
                            // device may have sent; the using blocks then close the connection.
                            if (errCode != 0)
                            {
                                return $"执行失败，错误码：{errCode}";
                            }

                            // Caps the allocation at 10 × 1024 × 1024 = 10485760 bytes before the
                            // length from the device is used to size a buffer.
                            if (respLen > 10 * 1024 * 1024)
                            {
                                throw new Exception($"非法XML长度:{respLen}");
                            }

                            // 6. 如果长度大于0，读取相机返回的XML字符串结果
                            if (respLen > 0)
                            {
                                byte[] resultBuffer = new byte[respLen];
                                int totalRead = 0;
                                while (totalRead < respLen)
                                {
                                    int r = stream.Read(resultBuffer, totalRead, respLen - totalRead);
                                    if (r == 0) throw new Exception("连接中断");
                                    totalRead += r;
                                }
                                // The reply is decoded as GB2312, like the request, and returned
                                // as raw XML without parsing.
                                return Encoding.GetEncoding("GB2312").GetString(resultBuffer);
                            }
                            return "成功，无返回内容";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Connection failure, read timeout, early disconnect and the length check all
                    // end here, returning the exception message behind a prefix.
                    return "错误: " + ex.Message;
                }
            });
        }

        /// <summary>
        /// 发送XML业务指令并等待返回
        /// </summary>
        public CommandResult ExecuteXmlCommand_Old(string xmlContent, bool bUTF8 = false, int nRevTimeout = 1000, int nSendTimeout = 1000)
        {
            // Starts as a failure and is returned unchanged only if no step below replaces it.
            CommandResult result = new CommandResult { RetCode = -1, RetMsg = "未知错误" };

            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    Console.WriteLine("111111111");
                    // The receive and send timeouts are set only after Connect returns, so the
                    // connect itself waits under the socket's default behaviour.
                    tcp.Connect(_ip, _port);

                    Console.WriteLine("222222");

                    tcp.ReceiveTimeout = nRevTimeout;
                    tcp.SendTimeout = nSendTimeout;

                    using (NetworkStream stream = tcp.GetStream())
                    {
                        // 1. 发送命令头：8字节 [4字节标识 + 4字节内容长度]
                        byte[] encode  = bUTF8 ? Encoding.UTF8.GetBytes(xmlContent) : Encoding.GetEncoding("GB2312").GetBytes(xmlContent); ;
                        // The length at offset 4 counts encoded bytes, not characters: a common
                        // Chinese character counts 2 under GB2312 and 3 under UTF-8.
                        byte[] header = new byte[8];
                        Array.Copy(BitConverter.GetBytes(XML_HEADER), 0, header, 0, 4);
                        Array.Copy(BitConverter.GetBytes(encode.Length), 0, header, 4, 4);

                        stream.Write(header, 0, header.Length);
                        stream.Write(encode, 0, encode.Length);

                        // 2. 读取返回头：12字节 [XML标识 + 长度 + 错误码]
                        byte[] respHeader = new byte[12];
                        ReadExact(stream, respHeader, 12);

                        // 解析返回头信息
                        int respXmlLen = BitConverter.ToInt32(respHeader, 4);
                        int errCode = BitConverter.ToInt32(respHeader, 8);

                        if (respXmlLen > 10 * 1024 * 1024)
                        {
                            throw new Exception($"非法XML长度:{respXmlLen}");
                        }

                        // When a body is present the header's error code is not used; the result
                        // comes entirely from the XML attributes through ParseXmlResponse.
                        if (respXmlLen > 0)
                        {
                            byte[] xmlBuf = new byte[respXmlLen];
                            ReadExact(stream, xmlBuf, respXmlLen);
                            string respXmlStr = "";
                            if (bUTF8)
                            {
                                respXmlStr = Encoding.UTF8.GetString(xmlBuf);
                            }
                            else
                            {
                                respXmlStr = Encoding.GetEncoding("GB2312").GetString(xmlBuf);
                            }
                            result = ParseXmlResponse(respXmlStr);
                        }
                        else
                        {
                            // Without a body, the header's error code becomes RetCode directly.
                            result.RetCode = errCode;
                            result.RetMsg = errCode == 0 ? "成功(无XML返回)" : "底层协议执行失败";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including connect or read timeouts, is reported as RetCode 1 with
                // its message.
                result.RetCode = 1;
                result.RetMsg = "通讯异常: " + ex.Message;

                Console.WriteLine("通讯异常: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 发送XML业务指令并等待返回
        /// </summary>
        public CommandResult ExecuteXmlCommand(
          string xmlContent,
          bool bUTF8 = false,
          int nRevTimeout = 3000,
          int nSendTimeout = 3000,
          int nConnectTimeout = 3000)
        {
            // The tcp variable is declared outside the try so the finally block can close it on
            // every path, including a connect timeout.
            CommandResult result = new CommandResult
            {
                RetCode = -1,
                RetMsg = "未知错误"
            };

            TcpClient tcp = null;

            try
            {
                tcp = new TcpClient();

                //  ===== 性能优化 =====
                tcp.NoDelay = true;

                // A read waiting longer than nRevTimeout makes the stream throw IOException, which
                // is reported below as -1003.
                tcp.ReceiveTimeout = nRevTimeout;
                tcp.SendTimeout = nSendTimeout;

                //  自动检测断线
                tcp.Client.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.KeepAlive,
                    true);

                //  更大缓冲区
                tcp.ReceiveBufferSize = 1024 * 1024;
                tcp.SendBufferSize = 1024 * 1024;

                // 连接：WaitAny 不把连接失败包成 AggregateException，失败时 GetResult 抛出原来的 SocketException
                Task connect = tcp.ConnectAsync(_ip, _port);
                // WaitAny returns -1 when the connect task has not finished within nConnectTimeout
                // milliseconds; with the default 3000, an unreachable address fails here after 3
                // s.
                if (Task.WaitAny(new[] { connect }, nConnectTimeout) < 0)
                {
                    throw new TimeoutException("连接设备超时");
                }
                connect.GetAwaiter().GetResult();

                using (NetworkStream stream = tcp.GetStream())
                {
                    //  编码
                    Encoding encoder = bUTF8
                        ? Encoding.UTF8
                        : Encoding.GetEncoding("GB2312");

                    // The same encoder later decodes the reply, so request and response always use
                    // one encoding.
                    byte[] xmlBytes = encoder.GetBytes(xmlContent);

                    //  防止XML过大导致OOM
                    if (xmlBytes.Length > 10 * 1024 * 1024)
                    {
                        // Outgoing bodies above 10 MB are refused before anything is sent; this
                        // plain Exception is reported as -1004.
                        throw new Exception("XML数据过大");
                    }

                    // ===== 发送指令头 =====
                    byte[] sendHeader = new byte[8];

                    // Header layout: bytes 0–3 hold the identifier, bytes 4–7 the body length,
                    // both in host byte order.
                    Array.Copy(
                        BitConverter.GetBytes(XML_HEADER),
                        0,
                        sendHeader,
                        0,
                        4);

                    Array.Copy(
                        BitConverter.GetBytes(xmlBytes.Length),
                        0,
                        sendHeader,
                        4,
                        4);

                    stream.Write(
                        sendHeader,
                        0,
                        sendHeader.Length);

                    // An empty command still sends the 8-byte header, with length 0 and no body.
                    if (xmlBytes.Length != 0)
                    {
                        stream.Write(
                            xmlBytes,
                            0,
                            xmlBytes.Length);
                    }

                    stream.Flush();

                    // ==================
                    // 读取返回头
                    // ==================
                    byte[] respHeader = new byte[12];

                    ReadExact(
                        stream,
                        respHeader,
                        12);

                    // The reply identifier in bytes 0–3 is not checked; only the length at offset
                    // 4 and the error code at offset 8 are used.
                    int respXmlLen = BitConverter.ToInt32(
                        respHeader,
                        4);

                    int errCode = BitConverter.ToInt32(
                        respHeader,
                        8);

                    //  长度校验
                    if (respXmlLen < 0 ||
                        respXmlLen > 10 * 1024 * 1024)
                    {
                        // Unlike the other methods, a negative length is rejected here as well as
                        // one above 10 MB.
                        throw new Exception(
                            $"非法XML长度:{respXmlLen}");
                    }

                    // ==================
                    // 没有XML返回
                    // ==================
                    if (respXmlLen == 0)
                    {
                        // The header's error code decides the result only in this no-body case;
                        // with a body, the XML attributes decide RetCode and RetMsg.
                        result.RetCode = errCode;

                        result.RetMsg = errCode == 0
                            ? "成功(无XML返回)"
                            : $"设备返回错误:{errCode}";

                        return result;
                    }

                    // ==================
                    // 读取XML内容
                    // ==================
                    byte[] xmlBuf = new byte[respXmlLen];

                    ReadExact(
                        stream,
                        xmlBuf,
                        respXmlLen);

                    // ParseXmlResponse replaces the whole result object, so RawXml is set only on
                    // this path.
                    string respXmlStr =
                        encoder.GetString(xmlBuf);

                    //  XML解析
                    result = ParseXmlResponse(
                        respXmlStr);
                }
            }
            catch (TimeoutException tex)
            {
                // Codes by cause: -1001 connect timeout, -1002 socket failure such as a refused
                // connection, -1003 stream failure including read timeout and the disconnect from
                // ReadExact, -1004 anything else such as the size checks.
                result.RetCode = -1001;
                result.RetMsg = tex.Message;
            }
            catch (SocketException sex)
            {
                result.RetCode = -1002;
                result.RetMsg = "Socket异常:" + sex.Message;
            }
            catch (IOException ioex)
            {
                result.RetCode = -1003;
                result.RetMsg = "IO异常:" + ioex.Message;
            }
            catch (Exception ex)
            {
                result.RetCode = -1004;
                result.RetMsg = "通讯异常:" + ex.Message;
            }
            finally
            {
                //  确保连接释放
                tcp?.Close();
            }

            return result;
        }

        /// <summary>
        /// 发送XML业务指令并等待返回
        /// </summary>
        public CommandResult ExecuteXmlCommand4ModifyIP(string xmlContent, bool bUTF8 = false, int nRevTimeout = 1000, int nSendTimeout = 1000)
        {
            CommandResult result = new CommandResult { RetCode = -1, RetMsg = "未知错误" };
            // Set once the whole request has been written; it decides which RetCode a later
            // failure reports.
            bool modifyOk = false;
            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    tcp.Connect(_ip, _port);
                    tcp.ReceiveTimeout = nRevTimeout;
                    tcp.SendTimeout = nSendTimeout;

                    using (NetworkStream stream = tcp.GetStream())
                    {
                        // 1. 发送命令头：8字节 [4字节标识 + 4字节内容长度]
                        byte[] encode = bUTF8 ? Encoding.UTF8.GetBytes(xmlContent) : Encoding.GetEncoding("GB2312").GetBytes(xmlContent); ;
                        byte[] header = new byte[8];
                        Array.Copy(BitConverter.GetBytes(XML_HEADER), 0, header, 0, 4);
                        Array.Copy(BitConverter.GetBytes(encode.Length), 0, header, 4, 4);

                        stream.Write(header, 0, header.Length);
                        stream.Write(encode, 0, encode.Length);
                        stream.Flush();
                        modifyOk = true;

                        // 2. 读取返回头：12字节 [XML标识 + 长度 + 错误码]
                        byte[] respHeader = new byte[12];
                        ReadExact(stream, respHeader, 12);

                        // 解析返回头信息
                        int respXmlLen = BitConverter.ToInt32(respHeader, 4);
                        int errCode = BitConverter.ToInt32(respHeader, 8);

                        if (respXmlLen > 10 * 1024 * 1024)
                        {
                            throw new Exception($"非法XML长度:{respXmlLen}");
                        }

                        if (respXmlLen > 0)
                        {
                            byte[] xmlBuf = new byte[respXmlLen];
                            ReadExact(stream, xmlBuf, respXmlLen);
                            string respXmlStr = "";
                            if (bUTF8)
                            {
                                respXmlStr = Encoding.UTF8.GetString(xmlBuf);
                            }
                            else
                            {
                                respXmlStr = Encoding.GetEncoding("GB2312").GetString(xmlBuf);
                            }
                            result = ParseXmlResponse(respXmlStr);
                        }
                        else
                        {
                            result.RetCode = errCode;
                            result.RetMsg = errCode == 0 ? "成功(无XML返回)" : "底层协议执行失败";
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // A failure after sending, such as no reply within the 1000 ms receive timeout or
                // a closed connection, gives RetCode 0, so a fully sent request counts as success;
                // a failure before or during sending gives RetCode 1.
                if (modifyOk)
                {
                    result.RetCode = 0;
                }
                else
                {
                    result.RetCode = 1;
                }
                result.RetMsg = "通讯异常: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 发送HV指令 (以XML形式发送, 长度由4字节包头表示)
        /// </summary>
        public CommandResult SendHvCommand(string cmdName, string className = "GETTER", string type = "STRING", string value = "0", bool bUTF8 = false, int nRevTimeout = 10000, int nSendTimeout = 10000)
        {
            string fullXml = CreateLargeXml(className, type, value, cmdName);
            // Only the receive and send timeouts are passed on, so the connect uses
            // ExecuteXmlCommand's default of 3000 ms.
            return ExecuteXmlCommand(fullXml, bUTF8, nRevTimeout, nSendTimeout);
        }

        /// <summary>
        /// 解析协议返回的XML字符串
        /// </summary>
        private CommandResult ParseXmlResponse(string xml)
        {
            // RawXml is kept on every outcome, so callers can inspect a reply even when parsing
            // fails or attributes are missing.
            CommandResult result = new CommandResult { RawXml = xml, RetCode = -1, RetMsg = "解析XML内容失败" };

            try
            {
                XDocument doc = XDocument.Parse(xml);
                // Only a CmdName element directly under the root counts, e.g. <HvCmd><CmdName
                // RetCode="0" RetMsg="ok">…; without one, RetCode stays -1 with the parse-failure
                // message.
                var cmdElement = doc.Root?.Element("CmdName");

                if (cmdElement != null)
                {
                    string codeStr = cmdElement.Attribute("RetCode")?.Value;
                    // A missing or non-numeric RetCode attribute leaves RetCode at -1 while RetMsg
                    // is still taken from the element.
                    if (int.TryParse(codeStr, out int code))
                        result.RetCode = code;

                    result.RetMsg = cmdElement.Attribute("RetMsg")?.Value ?? "";
                }
            }
            catch (Exception ex)
            {
                // Malformed XML is logged to the console and the initial failure result is
                // returned; no exception reaches the caller.
                Console.WriteLine(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// 精确读取流中的指定长度数据
        /// </summary>
        private void ReadExact(NetworkStream stream, byte[] buffer, int length)
        {
            // Read can return fewer bytes than requested, so it loops; a 100-byte body arriving as
            // 60 then 40 bytes takes two reads to fill the buffer.
            int totalRead = 0;
            while (totalRead < length)
            {
                int read = stream.Read(buffer, totalRead, length - totalRead);
                // Zero means the peer closed the connection before the length was reached; it
                // surfaces as IOException, which ExecuteXmlCommand reports as -1003.
                if (read <= 0) throw new IOException("连接已断开");
                totalRead += read;
            }
        }

        /// <summary>
        /// 获取白名单
        /// </summary>
        public CommandResult ExecuteGetWhitlelistCommand(bool bUTF8 = false)
        {
            CommandResult result = new CommandResult { RetCode = -1, RetMsg = "未知错误" };

            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    tcp.Connect(_ip, _port);

                    // These 60 s timeouts apply after Connect, which itself runs without them.
                    tcp.ReceiveTimeout = 60000; 
                    tcp.SendTimeout = 60000;

                    using (NetworkStream stream = tcp.GetStream())
                    {
                        // 1. 发送命令头：8字节 [4字节标识 + 4字节内容长度]
                        byte[] header = new byte[8];
                        // The request is header only: the whitelist identifier and a length of 0,
                        // with no body written.
                        Array.Copy(BitConverter.GetBytes(XML_LISTGETWL_HEADER), 0, header, 0, 4);
                        Array.Copy(BitConverter.GetBytes(0), 0, header, 4, 4);

                        stream.Write(header, 0, header.Length);
                        
                        // 2. 读取返回头：12字节 [XML标识 + 长度 + 错误码]
                        byte[] respHeader = new byte[12];
                        ReadExact(stream, respHeader, 12);

                        // 解析返回头信息
                        int respXmlLen = BitConverter.ToInt32(respHeader, 4);
                        int errCode = BitConverter.ToInt32(respHeader, 8);

                        if (respXmlLen > 10 * 1024 * 1024)
                        {
                            throw new Exception($"非法XML长度:{respXmlLen}");
                        }

                        if (respXmlLen > 0)
                        {
                            byte[] xmlBuf = new byte[respXmlLen];
                            ReadExact(stream, xmlBuf, respXmlLen);
                            string respXmlStr = "";
                            if (bUTF8)
                            {
                                respXmlStr = Encoding.UTF8.GetString(xmlBuf);
                            }
                            else
                            {
                                respXmlStr = Encoding.GetEncoding("GB2312").GetString(xmlBuf);
                            }
                            // The reply XML is returned unparsed in RetMsg with RetCode 0, and the
                            // header's error code is ignored whenever a body is present.
                            result.RetMsg = respXmlStr;
                            result.RetCode = 0;
                        }
                        else
                        {
                            // An empty reply counts as failure (-1) even when the error code is 0;
                            // only the message differs.
                            result.RetCode = -1;
                            result.RetMsg = errCode == 0 ? "成功(无XML返回)" : "底层协议执行失败";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.RetCode = 1;
                result.RetMsg = "通讯异常: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 创建XML
        /// </summary>
        public string CreateLargeXml(string className, string type, string value, string cmdName)
        {
            // Since the writer targets a StringBuilder, the Encoding setting does not change the
            // output characters; the declaration below is written by hand for that reason.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = false, // 关键：设置为 false 实现一行输出
                Encoding = Encoding.GetEncoding("GB2312"),
                OmitXmlDeclaration = false
            };

            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                // 写到 StringBuilder 时 WriteStartDocument 声明的是字符串的 UTF-16；这里与其他命令一样声明 GB2312
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"");
                writer.WriteStartElement("HvCmd");
                writer.WriteAttributeString("Ver", "3.0");

                writer.WriteStartElement("CmdName");
                writer.WriteAttributeString("Class", className);
                writer.WriteAttributeString("Type", type);
                // XML cannot contain NUL characters and the writer rejects them, so they are
                // stripped first; a null value is not handled and throws here.
                value = value.Replace("\0", "");
                writer.WriteAttributeString("Value", value);
                // Attributes must come before element content, so the command name is written as
                // text after the three attributes.
                writer.WriteString(cmdName); // 写入指令名
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.Flush();
            }
            // For cmdName "X" with defaults, the result is the declaration, then <HvCmd
            // Ver="3.0"><CmdName Class="GETTER" Type="STRING" Value="0">X</CmdName></HvCmd>, then
            // a newline that is also encoded and counted in the length header.
            return sb.ToString()+"\n";
        }
    }
}
