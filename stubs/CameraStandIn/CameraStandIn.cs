// 相机网络服务的普通替身：代替相机的 TCP 9910（XML 命令）与 WebSocket 9904（识别结果推送）两个服务，
// 只为运行和测试本程序。监听 127.0.0.1；SETTER 把 Value 存在命令名下，对应的 GETTER 答所存的值；
// 每个连上 WebSocket 的客户端收到给定车牌各一条识别结果；给了图片时，它作为最佳抓拍和最新抓拍两张图附上。
// 启动：dotnet run --project stubs/CameraStandIn -- --plate 京A12345 --plate 粤B23456 [--picture 图片文件]
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Stubs
{
    public class CameraStandIn : IDisposable
    {
        const int XML_LISTGETWL_HEADER = 0x000FB000;   // 白名单下载（无包体）；其余请求按 XML 命令（0x000F4000）处理
        const uint PIC_RESULT = 0xF0010001, HEART_BEAT = 0xFFFF0001, PING_REQUEST = 0xF0010002;

        // 命令表。SETTER：存 Value，答 RetCode 0。
        static readonly HashSet<string> Setters = new HashSet<string>
        {
            "SetLedAdConfig", "SetDisplayVolume", "SetDisplayMode", "SetLedLight", "SetColorMode", "EnableTTS",
            "SetLedDisplayOrientatio", "GuideSetLedType", "GuideSet485Channel", "SetH264OverlayEnablePlateInfo",
            "AduioTest", "SetValidPeriodCfg", "SetNameList", "SetTriggerOut1", "SetTriggerOut2", "LedSyncTimeOnce",
            "LedTestDisPlayTextAndSound", "SetFleetMode",
        };

        // GETTER：由 "Get"+X 配对的 "Set"+X 所存的值（未设过为 null）及其设定时刻，得出 RetMsg；
        // 未设过时答调用方能解析的小默认值。
        static readonly Dictionary<string, Func<string, DateTime, string>> Getters = new Dictionary<string, Func<string, DateTime, string>>
        {
            ["GetLedAdConfig"] = (v, t) => v ?? "{\"data\":{}}",
            ["GetValidPeriodCfg"] = ValidPeriod,
            ["GetCustomPlatformList"] = (v, t) => v ?? "[]",
            ["GetCustomPlatformInfo"] = (v, t) => v ?? "{}",
            ["OnGetAlgCountry"] = (v, t) => v ?? "[{\"name\":\"Europe\",\"nameEN\":\"Europe\",\"country\":[{\"name\":\"Germany\",\"algName\":\"DE\"}]}]",
            ["GetEncrpytInfo"] = (v, t) => v ?? "未加密",
            ["GetDevConnStatus"] = (v, t) => v ?? "online",
            ["OptResetMode"] = (v, t) => v ?? "0",
            ["GetFleetMode"] = (v, t) => v ?? "0",
        };

        // SetValidPeriodCfg 收 {"enabled","days","password"}，GetValidPeriodCfg 的读者要 enabled、total_seconds、remaining_seconds
        static string ValidPeriod(string v, DateTime t)
        {
            JsonNode set = JsonNode.Parse(v ?? "{\"enabled\":false,\"days\":0}");
            long total = (long)set["days"] * 86400;
            long remaining = Math.Max(0, total - (long)(DateTime.Now - t).TotalSeconds);
            return new JsonObject { ["enabled"] = (bool)set["enabled"], ["total_seconds"] = total, ["remaining_seconds"] = remaining }.ToJsonString();
        }

        readonly Dictionary<string, (string Value, DateTime At)> m_State = new Dictionary<string, (string, DateTime)>();
        readonly List<string> m_Plates;
        readonly byte[] m_Picture;
        readonly TcpListener m_Tcp;
        readonly HttpListener m_Http = new HttpListener();
        readonly CancellationTokenSource m_Cts = new CancellationTokenSource();
        bool m_Utf8;        // 请求带非 ASCII 字节时按其是否为合法 UTF-8 判定；之后的应答都用这个编码（默认 GB2312）
        int m_CarID;

        public static void Main(string[] args)
        {
            var plates = new List<string>();
            string picture = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--plate") plates.Add(args[i + 1]);
                else if (args[i] == "--picture") picture = args[i + 1];
            }
            using (Start(plates, picture))
            {
                Console.WriteLine("相机替身已启动：TCP 127.0.0.1:9910，WebSocket ws://127.0.0.1:9904，车牌 " + string.Join(",", plates));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>启动替身；Dispose 停止它。</summary>
        public static CameraStandIn Start(IEnumerable<string> plates, string picture = null, int tcpPort = 9910, int wsPort = 9904)
        {
            return new CameraStandIn(plates, picture, tcpPort, wsPort);
        }

        CameraStandIn(IEnumerable<string> plates, string picture, int tcpPort, int wsPort)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            m_Plates = plates.ToList();
            m_Picture = picture == null ? null : File.ReadAllBytes(picture);
            m_Tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            m_Tcp.Start();
            m_Http.Prefixes.Add("http://127.0.0.1:" + wsPort + "/");
            m_Http.Start();
            Task.Run(AcceptTcp);
            Task.Run(AcceptWebSocket);
        }

        public void Dispose()
        {
            // 停止时正在断开的连接可能已被释放（ObjectDisposedException）：停止照样完成
            try { m_Cts.Cancel(); } catch (AggregateException) { }
            m_Tcp.Stop();
            try { m_Http.Close(); } catch (ObjectDisposedException) { }
        }

        #region TCP 9910

        async Task AcceptTcp()
        {
            while (!m_Cts.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await m_Tcp.AcceptTcpClientAsync(m_Cts.Token); }
                catch (Exception) { return; }
                _ = Task.Run(() => ServeTcp(client));
            }
        }

        async Task ServeTcp(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] head = await ReadExact(stream, 8);
                    int marker = BitConverter.ToInt32(head, 0);
                    byte[] body = await ReadExact(stream, BitConverter.ToInt32(head, 4));
                    if (body.Any(b => b >= 0x80)) m_Utf8 = IsUtf8(body);
                    Encoding enc = m_Utf8 ? Encoding.UTF8 : Encoding.GetEncoding("GB2312");

                    string reply;
                    if (marker == XML_LISTGETWL_HEADER)
                    {
                        lock (m_State) reply = m_State.TryGetValue("SetNameList", out var list) ? list.Value : "WhiteNameList[]";
                    }
                    else
                    {
                        string name = "", cls = "", value = "";
                        (int code, string msg) ret;
                        try
                        {
                            XElement cmd = XDocument.Parse(enc.GetString(body)).Root.Element("CmdName");
                            name = cmd.Value.Trim();
                            cls = (string)cmd.Attribute("Class");
                            value = (string)cmd.Attribute("Value") ?? "";
                            ret = Answer(cls, name, value);
                        }
                        catch (Exception ex)
                        {
                            ret = (-1, "无法解析命令: " + ex.Message);
                        }
                        reply = new XElement("HvCmd", new XAttribute("Ver", "3.0"),
                            new XElement("CmdName", new XAttribute("RetCode", ret.code), new XAttribute("RetMsg", ret.msg), name))
                            .ToString(SaveOptions.DisableFormatting);
                    }
                    byte[] xml = enc.GetBytes(reply);
                    byte[] replyHead = new byte[12];
                    BitConverter.GetBytes(marker).CopyTo(replyHead, 0);
                    BitConverter.GetBytes(xml.Length).CopyTo(replyHead, 4);
                    await stream.WriteAsync(replyHead);
                    await stream.WriteAsync(xml);
                }
            }
            catch (Exception)
            {
                // 对方断开：这条连接作罢
            }
        }

        (int, string) Answer(string cls, string name, string value)
        {
            lock (m_State)
            {
                if (cls == "SETTER" && Setters.Contains(name))
                {
                    m_State[name] = (value, DateTime.Now);
                    return (0, "");
                }
                if (cls == "GETTER" && Getters.TryGetValue(name, out var get))
                {
                    m_State.TryGetValue(name.StartsWith("Get") ? "Set" + name.Substring(3) : name, out var set);
                    return (0, get(set.Value, set.At));
                }
            }
            return (-1, "未知命令: " + name);
        }

        static bool IsUtf8(byte[] bytes)
        {
            try { new UTF8Encoding(false, true).GetString(bytes); return true; }
            catch (DecoderFallbackException) { return false; }
        }

        static async Task<byte[]> ReadExact(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            await stream.ReadExactlyAsync(buffer);
            return buffer;
        }

        #endregion

        #region WebSocket 9904

        async Task AcceptWebSocket()
        {
            while (!m_Cts.IsCancellationRequested)
            {
                HttpListenerContext ctx;
                try { ctx = await m_Http.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => ServeWebSocket(ctx));
            }
        }

        async Task ServeWebSocket(HttpListenerContext ctx)
        {
            try
            {
                if (!ctx.Request.IsWebSocketRequest)
                {
                    ctx.Response.StatusCode = 400;
                    ctx.Response.Close();
                    return;
                }
                using (WebSocket ws = (await ctx.AcceptWebSocketAsync("result-protocol")).WebSocket)
                {
                    foreach (string plate in m_Plates)
                    {
                        await Send(ws, PIC_RESULT, Encoding.UTF8.GetBytes(ResultXml(plate)), Pictures());
                    }
                    // 心跳：回一个同样的心跳包；客户端收到心跳也会回一个，那个回声不再回，免得两边来回不停
                    bool echoDue = false;
                    byte[] buffer = new byte[64 * 1024];
                    while (ws.State == WebSocketState.Open)
                    {
                        var message = new MemoryStream();
                        WebSocketReceiveResult r;
                        do
                        {
                            r = await ws.ReceiveAsync(buffer, m_Cts.Token);
                            message.Write(buffer, 0, r.Count);
                        } while (!r.EndOfMessage);
                        if (r.MessageType == WebSocketMessageType.Close)
                        {
                            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", m_Cts.Token);
                            return;
                        }
                        byte[] m = message.ToArray();
                        if (m.Length < 12) continue;
                        uint cmdId = BitConverter.ToUInt32(m, 0);
                        if (cmdId == HEART_BEAT)
                        {
                            if (!echoDue) await Send(ws, HEART_BEAT, null, null);
                            echoDue = !echoDue;
                        }
                        else if (cmdId == PING_REQUEST)
                        {
                            // 客户端在信息段之后读 Ping 结果 XML，取其根节点文本：答以收到的 Ping 内容
                            int infoLen = Math.Min((int)BitConverter.ToUInt32(m, 4), m.Length - 12);
                            string ping = Encoding.UTF8.GetString(m, 12, infoLen);
                            await Send(ws, PING_REQUEST, null, Encoding.UTF8.GetBytes(new XElement("PingResult", ping).ToString()));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 连接断开或替身停止
            }
        }

        string ResultXml(string plate)
        {
            XElement V(string name, object value) => new XElement(name, new XAttribute("value", value));
            return new XElement("HvcResultDoc", new XElement("ResultSet", new XElement("Result",
                new XElement("PlateName", plate),
                V("CarID", Interlocked.Increment(ref m_CarID)),
                V("CarArriveTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff")),
                V("Color", 0), V("Confidence", 0), V("FirstCharConf", 0), V("PlateLight", 0), V("PlateVariance", 0),
                V("ReverseRun", "NULL"), V("CarType", "NULL"), V("StreetName", "NULL"), V("FrameName", "NULL"), V("PlateLightType", "NULL"))))
                .ToString(SaveOptions.DisableFormatting);
        }

        // 图片段：(uint id, uint len, 字节)…；给了图片文件时作为 id 0（最佳抓拍）和 id 1（最新抓拍）各一张
        byte[] Pictures()
        {
            if (m_Picture == null) return null;
            int one = 8 + m_Picture.Length;
            byte[] pic = new byte[2 * one];
            for (int id = 0; id < 2; id++)
            {
                BitConverter.GetBytes(id).CopyTo(pic, id * one);
                BitConverter.GetBytes(m_Picture.Length).CopyTo(pic, id * one + 4);
                m_Picture.CopyTo(pic, id * one + 8);
            }
            return pic;
        }

        // 每条消息一个二进制帧：12 字节（uint cmdId, infoLen, picLen），信息段，图片段
        Task Send(WebSocket ws, uint cmdId, byte[] info, byte[] pic)
        {
            info = info ?? Array.Empty<byte>();
            pic = pic ?? Array.Empty<byte>();
            byte[] packet = new byte[12 + info.Length + pic.Length];
            BitConverter.GetBytes(cmdId).CopyTo(packet, 0);
            BitConverter.GetBytes(info.Length).CopyTo(packet, 4);
            BitConverter.GetBytes(pic.Length).CopyTo(packet, 8);
            info.CopyTo(packet, 12);
            pic.CopyTo(packet, 12 + info.Length);
            return ws.SendAsync(packet, WebSocketMessageType.Binary, true, m_Cts.Token);
        }

        #endregion
    }
}
