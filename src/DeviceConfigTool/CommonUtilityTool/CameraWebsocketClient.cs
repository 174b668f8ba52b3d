/*
 * Keeps a self-reconnecting WebSocket4Net link to a result server, sends XML commands and ping
 * requests framed behind a 12-byte header (command ID, info length, picture length), and turns
 * incoming binary frames into recognition results, ping replies and heartbeat echoes. StartAsync
 * goes through Connect, after which the Opened, Closed and Error handlers drive the status, the
 * heartbeat timer and HandleConnectionFailure. HandleConnectionFailure's timer rebuilds the client
 * after a delay until Stop or Dispose sets the manual-stop flag. Received frames go to
 * ProcessPacket on a pool thread, which dispatches by command ID to HandleResult,
 * HandlePingRequest or SendHeartbeatResponse. Callers see everything through the four public
 * events, which can fire on timer or pool threads.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Seltedex.DeviceSDK;

namespace DeviceConfigTool.CommonUtilityTool
{
    /// <summary>
    /// 专门用于 WebSocket 客户端的工具类。
    /// 连接到本地运行的 WebSocket 服务端，发送 XML 指令并处理返回的识别结果。
    /// </summary>
    public class CameraWebsocketClient : IDisposable
    {
        // 常量定义
        private const int DEFAULT_PORT = 9904;            // WebSocket 服务端端口
        private const int RECEIVE_TIMEOUT_SECONDS = 10;    // 接收超时（秒）
        /// <summary>
        /// HandleConnectionFailure turns this into a 5000 ms one-shot timer before each reconnect.
        /// </summary>
        private const int RECONNECT_DELAY_SECONDS = 5;     // 重连延迟（秒）
        /// <summary>
        /// Drives both the library's own WebSocket ping and the custom heartbeat frame timer, each
        /// every 20 000 ms.
        /// </summary>
        private const int HEARTBEAT_INTERVAL_SECONDS = 20; // 心跳间隔
        private const string DEFAULT_SUB_PROTOCOL = "result-protocol"; // 默认子协议
        /// <summary>
        /// The counter is reset to zero on every successful open and every StartAsync, so this
        /// bounds consecutive failed attempts only.
        /// </summary>
        private const int MAX_RECONNECT_ATTEMPTS = 99999;   // 最大重连次数

        /// <summary>
        /// Replaced on every Connect and set to null by Stop, CleanupClient and Dispose; handlers
        /// are detached before it is dropped, so a discarded client raises no more events into this
        /// instance.
        /// </summary>
        private WebSocket4Net.WebSocket _client;                       // WebSocket 客户端实例
        private readonly string _url;                      // 服务器 URL
        private readonly string _subProtocol;              // 子协议名称

        private System.Timers.Timer _heartbeatTimer;       // 心跳定时器
        private System.Timers.Timer _reconnectTimer;       // 重连定时器
        /// <summary>
        /// Once true, StartAsync throws, sends are refused and pending reconnects do nothing.
        /// </summary>
        private bool _disposed = false;                    // 释放标记
        private int _reconnectAttempts = 0;                // 已重连次数
        /// <summary>
        /// Set by Stop and Dispose and cleared by StartAsync; the close, error and reconnect paths
        /// read it to tell a requested shutdown from a lost link.
        /// </summary>
        private bool _isManualStop = false;                // 手动停止标记

        public event Action<string> OnLog;                                             // 日志事件
        /// <summary>
        /// Carries the parsed fields and a map from image ID to image bytes, raised from a pool
        /// thread.
        /// </summary>
        public event Action<RecognitionResultData, Dictionary<uint, byte[]>> OnRecognitionResult; // 识别结果事件
        public event Action<string> OnPingResult;                                       // Ping结果事件
        /// <summary>
        /// Raised only when the status really changes, never for a repeat of the current value.
        /// </summary>
        public event Action<CONNECTSTATUS> OnStatusChanged;                             // 连接状态变更事件

        private CONNECTSTATUS _currentStatus = CONNECTSTATUS.STATUS_UNKNOWN;   // 当前连接状态
        private readonly object _lockObj = new object();                       // 状态访问同步锁

        /// <summary>
        /// 当前连接状态。
        /// </summary>
        public CONNECTSTATUS CurrentStatus
        {
            get
            {
                // Status is written from timer, pool and caller threads, so reads and writes go
                // through the same lock.
                lock (_lockObj)
                {
                    return _currentStatus;
                }
            }
            private set
            {
                lock (_lockObj)
                {
                    _currentStatus = value;
                }
            }
        }

        /// <summary>
        /// WebSocket 是否已连接。
        /// </summary>
        public bool IsClientConnected => _client != null && _client.State == WebSocket4Net.WebSocketState.Open;

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="ip">服务端 IP 地址</param>
        /// <param name="port">服务端端口，默认为 9904</param>
        /// <param name="subProtocol">子协议名称，默认为 "result-protocol"</param>
        public CameraWebsocketClient(string ip, int port = DEFAULT_PORT, string subProtocol = DEFAULT_SUB_PROTOCOL)
        {
            // A null, empty or blank host is rejected here, before any URL is built.
            if (string.IsNullOrWhiteSpace(ip))
                throw new ArgumentException("IP地址不能为空", nameof(ip));

            _url = $"ws://{ip}:{port}";
            _subProtocol = subProtocol;
        }

        /// <summary>
        /// 异步方式启动 WebSocket 客户端并建立连接。
        /// </summary>
        public void StartAsync()
        {
            if (_disposed)
                throw new ObjectDisposedException("CameraWebsocketClient", "类型 CameraWebsocketClient 的实例已被释放。");

            // 已打开或正在连接的链接都算在运行：正在连接时不另建客户端，失败时由重连接手
            if (_client != null && (_client.State == WebSocket4Net.WebSocketState.Open || _client.State == WebSocket4Net.WebSocketState.Connecting))
            {
                // An existing open or connecting client is left untouched, and the counters and
                // flags below are not reset.
                Log("客户端已在运行中");
                return;
            }

            // Clearing the flag re-enables automatic reconnects after an earlier Stop, and the
            // reset gives the new session a full retry budget.
            _isManualStop = false;
            _reconnectAttempts = 0;

            // 待发的重连与未打开的旧客户端先放下，旧客户端的连接与事件不再留着
            StopReconnectTimer();
            CleanupClient();
            // Connect only starts the handshake; success is reported later through Client_Opened.
            Connect();
        }

        /// <summary>
        /// 连接到 WebSocket 服务端。
        /// </summary>
        private void Connect()
        {
            // Exceptions from building or opening the client take the same retry path as a runtime
            // failure, so a URL the library rejects is retried every five seconds.
            try
            {
                Log($"正在连接WebSocket服务器: {_url}");

                // 创建 WebSocket 客户端
                _client = new WebSocket4Net.WebSocket(
                    uri: _url,
                    subProtocol: _subProtocol,
                    cookies: null,
                    customHeaderItems: null,
                    userAgent: "",
                    origin: "",
                    version: WebSocket4Net.WebSocketVersion.None);

                // 注册事件处理程序
                _client.Opened += Client_Opened;
                // Closed and Error both reach HandleConnectionFailure; since it replaces any
                // pending timer, one failure reported through both events schedules a single
                // reconnect but raises the attempt counter twice.
                _client.Closed += Client_Closed;
                _client.Error += Client_Error;
                _client.MessageReceived += Client_MessageReceived;
                // Protocol packets arrive only as binary frames; text frames are just logged.
                _client.DataReceived += Client_DataReceived;

                // 启用自动发送 Ping（用于连接保活）
                _client.EnableAutoSendPing = true;
                // The library expects milliseconds: 20 × 1000 = 20 000.
                _client.AutoSendPingInterval = HEARTBEAT_INTERVAL_SECONDS * 1000;

                // 异步打开连接，不阻塞调用线程
                _client.Open();
            }
            catch (Exception ex)
            {
                Log($"启动WebSocket客户端失败: {ex.Message}");
                HandleConnectionFailure();
            }
        }

        /// <summary>
        /// 停止 WebSocket 客户端并关闭连接。
        /// </summary>
        public void Stop()
        {
            // Set before anything else so a reconnect timer firing during shutdown sees it and
            // skips reconnecting.
            _isManualStop = true;
            StopHeartbeat();
            StopReconnectTimer();

            if (_client != null)
            {
                try
                {
                    // 取消事件注册
                    _client.Opened -= Client_Opened;
                    _client.Closed -= Client_Closed;
                    _client.Error -= Client_Error;
                    _client.MessageReceived -= Client_MessageReceived;
                    _client.DataReceived -= Client_DataReceived;

                    // A link still connecting is let finish first: disposed mid-connect, the
                    // client's own handshake would run on a released socket.
                    System.Threading.SpinWait.SpinUntil(() => _client.State != WebSocket4Net.WebSocketState.Connecting, 3000);
                    // After the wait the link is open, closed, or still connecting because 3000 ms
                    // passed; only an open link gets a close handshake, any other state is
                    // disposed at once.
                    if (_client.State == WebSocket4Net.WebSocketState.Open)
                    {
                        // 正常关闭连接
                        _client.Close();
                    }
                    else
                    {
                        // 如果连接未打开，直接释放资源
                        _client.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log($"停止客户端时发生异常: {ex.Message}");
                }
                finally
                {
                    // Cleared even when closing throws, so IsClientConnected turns false and a
                    // later StartAsync builds a fresh client.
                    _client = null;
                }
            }

            // With the handlers already detached, Client_Closed will not report this shutdown, so
            // the status is set here; nothing is raised if it was already disconnected.
            UpdateStatus(CONNECTSTATUS.STATUS_DISCONN, "用户请求停止");
        }

        /// <summary>
        /// 发送 XML 指令到服务端。
        /// </summary>
        /// <param name="xmlData">XML 字符串</param>
        public void SendXmlCommand(string xmlData)
        {
            // A missing, connecting or closed link only logs; the command is neither queued nor
            // retried.
            if (_disposed || _client == null || _client.State != WebSocket4Net.WebSocketState.Open)
            {
                Log("发送失败: 客户端未连接");
                return;
            }

            try
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(xmlData);
                // The picture section is empty, so a 20-byte XML string becomes a 32-byte packet:
                // 12 header bytes plus 20 info bytes.
                byte[] packet = BuildPacket(CommandIDTypeEnum.XML_COMMAND, dataBytes, null);

                // 发送数据帧
                _client.Send(packet, 0, packet.Length);

                // Logged only after Send returns, with the full XML text.
                Log($"发送XML指令: {xmlData}");
            }
            catch (Exception ex)
            {
                Log($"发送XML指令失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 发送 Ping 请求到服务端。
        /// </summary>
        /// <param name="pingData">可选的ping数据</param>
        public void SendPingRequest(string pingData = "")
        {
            if (_disposed || _client == null || _client.State != WebSocket4Net.WebSocketState.Open)
            {
                Log("发送失败: 客户端未连接");
                return;
            }

            try
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(pingData);
                // The default empty string gives a bare 12-byte header with InfoLen 0.
                byte[] packet = BuildPacket(CommandIDTypeEnum.PING_REQUEST, dataBytes, null);

                // 发送数据帧
                _client.Send(packet, 0, packet.Length);

                Log("发送Ping请求");
            }
            catch (Exception ex)
            {
                Log($"发送Ping请求失败: {ex.Message}");
            }
        }

        #region WebSocket 事件处理

        /// <summary>
        /// 连接打开事件处理。
        /// </summary>
        private void Client_Opened(object sender, EventArgs e)
        {
            _reconnectAttempts = 0; // 重置重连计数
            UpdateStatus(CONNECTSTATUS.STATUS_NORMAL, "连接成功");
            // The custom heartbeat runs only while a link is open; Client_Closed and Stop stop it.
            StartHeartbeat();
            Log("WebSocket连接已建立");
        }

        /// <summary>
        /// 连接关闭事件处理。
        /// </summary>
        private void Client_Closed(object sender, EventArgs e)
        {
            // Stopped on every close, requested or not, so no heartbeat ticks against a dead
            // client.
            StopHeartbeat();

            if (!_isManualStop)
            {
                UpdateStatus(CONNECTSTATUS.STATUS_DISCONN, "连接意外关闭");
                HandleConnectionFailure();
            }
            else
            {
                UpdateStatus(CONNECTSTATUS.STATUS_DISCONN, "连接已关闭");
            }
        }

        /// <summary>
        /// 连接错误事件处理。
        /// </summary>
        private void Client_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            // An error with no exception object is logged with a fallback text.
            string errorMsg = e.Exception?.Message ?? "未知错误";
            Log($"WebSocket错误: {errorMsg}");

            // Only a reconnect is scheduled here; the status is changed by Client_Closed if the
            // library also reports a close.
            if (!_isManualStop)
            {
                HandleConnectionFailure();
            }
        }

        /// <summary>
        /// 接收文本消息事件处理。
        /// </summary>
        private void Client_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            // 本协议使用二进制数据帧，不期望文本消息
            Log($"收到文本消息: {e.Message}");
        }

        /// <summary>
        /// 接收二进制数据帧事件处理。
        /// </summary>
        private void Client_DataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
        {
            try
            {
                // 异步处理数据包，避免阻塞网络线程
                Task.Run(() => ProcessPacket(e.Data).Wait());
            }
            catch (Exception ex)
            {
                Log($"处理数据包失败: {ex.Message}");
            }
        }

        #endregion

        #region 连接管理

        /// <summary>
        /// 处理连接失败的情况，尝试重连。
        /// </summary>
        private void HandleConnectionFailure()
        {
            // Returns without scheduling after Stop or Dispose, so shutdown never leads to a
            // reconnect.
            if (_isManualStop || _disposed)
                return;

            // Reaching the limit leaves the client down with status disconnected until StartAsync
            // is called again.
            if (_reconnectAttempts >= MAX_RECONNECT_ATTEMPTS)
            {
                Log($"达到最大重连次数({MAX_RECONNECT_ATTEMPTS})，停止重连");
                UpdateStatus(CONNECTSTATUS.STATUS_DISCONN, "重连失败");
                return;
            }

            // For example, the third consecutive failure logs attempt 3 and reconnects five
            // seconds later.
            _reconnectAttempts++;
            Log($"准备第{_reconnectAttempts}次重连，{RECONNECT_DELAY_SECONDS}秒后尝试...");

            // At most one reconnect timer exists; a second failure report replaces the pending one
            // and restarts the five-second delay.
            StopReconnectTimer();
            _reconnectTimer = new System.Timers.Timer(RECONNECT_DELAY_SECONDS * 1000);
            _reconnectTimer.Elapsed += (s, e) =>
            {
                // Stopping inside the handler makes each timer fire once; the next failure creates
                // a new timer.
                _reconnectTimer.Stop();
                // Checked again at fire time because Stop or Dispose may have run during the
                // delay.
                if (!_isManualStop && !_disposed)
                {
                    Log("尝试重新连接...");
                    // The failed client is detached and disposed before Connect replaces it, so it
                    // raises no further events.
                    CleanupClient();
                    Connect();
                }
            };
            _reconnectTimer.Start();
        }

        /// <summary>
        /// 清理客户端资源。
        /// </summary>
        private void CleanupClient()
        {
            if (_client != null)
            {
                try
                {
                    _client.Opened -= Client_Opened;
                    _client.Closed -= Client_Closed;
                    _client.Error -= Client_Error;
                    _client.MessageReceived -= Client_MessageReceived;
                    _client.DataReceived -= Client_DataReceived;

                    // Only an open link gets a close handshake; the client is disposed afterwards
                    // whatever its state.
                    if (_client.State == WebSocket4Net.WebSocketState.Open)
                    {
                        _client.Close();
                    }

                    _client.Dispose();
                }
                catch (Exception ex)
                {
                    Log($"清理客户端时发生异常: {ex.Message}");
                }
                finally
                {
                    _client = null;
                }
            }
        }

        #endregion

        #region 定时器处理

        /// <summary>
        /// 停止重连定时器。
        /// </summary>
        private void StopReconnectTimer()
        {
            if (_reconnectTimer != null)
            {
                _reconnectTimer.Stop();
                _reconnectTimer.Dispose();
                _reconnectTimer = null;
            }
        }

        /// <summary>
        /// 启动心跳定时器。
        /// </summary>
        private void StartHeartbeat()
        {
            // Stopping first keeps at most one heartbeat timer, even when Opened fires again after
            // a reconnect.
            StopHeartbeat();
            _heartbeatTimer = new System.Timers.Timer(HEARTBEAT_INTERVAL_SECONDS * 1000);
            // Each tick runs on a pool thread; a tick while the link is not open is skipped and
            // the timer keeps running.
            _heartbeatTimer.Elapsed += (s, e) =>
            {
                if (IsClientConnected)
                {
                    SendHeartbeat();
                }
            };
            _heartbeatTimer.Start();
            Log("心跳定时器已启动");
        }

        /// <summary>
        /// 停止心跳定时器。
        /// </summary>
        private void StopHeartbeat()
        {
            if (_heartbeatTimer != null)
            {
                _heartbeatTimer.Stop();
                _heartbeatTimer.Dispose();
                _heartbeatTimer = null;
            }
        }

        /// <summary>
        /// 发送心跳包。
        /// </summary>
        private void SendHeartbeat()
        {
            try
            {
                // 简单的心跳包：命令ID 0xFFFF0001，InfoLen=0，PicLen=0
                byte[] heartbeatPacket = new byte[12];
                // This is the same header BuildPacket would write for the heartbeat command with
                // no info or picture data.
                BitConverter.GetBytes((uint)CommandIDTypeEnum.HEART_BEAT).CopyTo(heartbeatPacket, 0);  // CommandID
                BitConverter.GetBytes((uint)0).CopyTo(heartbeatPacket, 4);                             // InfoLen = 0
                BitConverter.GetBytes((uint)0).CopyTo(heartbeatPacket, 8);                             // PicLen = 0

                // Any send exception is only logged; the timer is not stopped.
                _client.Send(heartbeatPacket, 0, heartbeatPacket.Length);

                Log("发送心跳包");
            }
            catch (Exception ex)
            {
                Log($"发送心跳失败: {ex.Message}");
            }
        }

        #endregion

        #region 协议处理

        /// <summary>
        /// 构建发送数据包。
        /// </summary>
        /// <param name="commandId">命令ID</param>
        /// <param name="infoData">信息数据（如XML）</param>
        /// <param name="picData">图片数据</param>
        /// <returns>完整的数据包</returns>
        private byte[] BuildPacket(CommandIDTypeEnum commandId, byte[] infoData, byte[] picData)
        {
            // Null buffers count as empty, giving a zero length field and no copied bytes.
            int infoLen = infoData?.Length ?? 0;
            int picLen = picData?.Length ?? 0;

            // For example, 100 info bytes and no picture give a 112-byte packet, with picture data
            // starting at offset 112 if present.
            byte[] packet = new byte[12 + infoLen + picLen];

            // 协议头：12字节
            BitConverter.GetBytes((uint)commandId).CopyTo(packet, 0);   // 命令ID (4字节)
            BitConverter.GetBytes((uint)infoLen).CopyTo(packet, 4);     // 信息长度 (4字节)
            BitConverter.GetBytes((uint)picLen).CopyTo(packet, 8);      // 图片长度 (4字节)

            // 信息数据
            if (infoLen > 0)
            {
                Buffer.BlockCopy(infoData, 0, packet, 12, infoLen);
            }

            // 图片数据
            if (picLen > 0)
            {
                Buffer.BlockCopy(picData, 0, packet, 12 + infoLen, picLen);
            }

            return packet;
        }

        /// <summary>
        /// 更新连接状态并触发事件。
        /// </summary>
        /// <param name="status">新状态</param>
        /// <param name="detail">状态变更详情</param>
        private void UpdateStatus(CONNECTSTATUS status, string detail)
        {
            // Only a real change logs and raises OnStatusChanged, so repeated disconnect reports
            // from Client_Closed, Stop and the retry limit notify once.
            var oldStatus = CurrentStatus;
            if (oldStatus != status)
            {
                CurrentStatus = status;
                Log($"[状态变更] {oldStatus} -> {status} - {detail}");
                // The event is raised outside the lock, so a handler may read CurrentStatus
                // without deadlocking.
                OnStatusChanged?.Invoke(status);
            }
        }

        /// <summary>
        /// 处理从服务器收到的数据包。
        /// </summary>
        /// <param name="packet">二进制数据包</param>
        private async Task ProcessPacket(byte[] packet)
        {
            // Frames shorter than the 12-byte header are logged and dropped.
            if (packet?.Length < 12)
            {
                Log($"数据包长度异常: {packet?.Length ?? 0}");
                return;
            }

            // 解析协议头：12字节
            uint commandId = BitConverter.ToUInt32(packet, 0);      // 命令ID (4字节)
            // Both lengths are read as uint and cast unchecked to int, so a value above
            // int.MaxValue turns negative and the info check below treats it as no info.
            int infoLen = (int)BitConverter.ToUInt32(packet, 4);    // 信息长度 (4字节)
            int picLen = (int)BitConverter.ToUInt32(packet, 8);     // 图片长度 (4字节)

            // Values with no matching enum member still cast and fall through to the default
            // branch.
            CommandIDTypeEnum cmdId = (CommandIDTypeEnum)commandId;

            Log($"收到命令: {cmdId}, InfoLen: {infoLen}");

            // 提取信息数据部分
            int offset = 12;
            byte[] infoDataBytes = Array.Empty<byte>();
            // If the declared info runs past the frame end, no info is taken and offset stays 12;
            // for example, a 40-byte frame with InfoLen 20 takes bytes 12 to 31 as info and leaves
            // 8 bytes from offset 32.
            if (infoLen > 0 && (offset + infoLen) <= packet.Length)
            {
                infoDataBytes = new byte[infoLen];
                Buffer.BlockCopy(packet, offset, infoDataBytes, 0, infoLen);
                offset += infoLen;
            }

            // 根据命令类型处理数据
            switch (cmdId)
            {
                case CommandIDTypeEnum.PIC_RESULT:
                    // 提取图片数据部分
                    byte[] picDataBytes = new byte[packet.Length - offset];
                    if (picDataBytes.Length > 0)
                    {
                        Buffer.BlockCopy(packet, offset, picDataBytes, 0, picDataBytes.Length);
                    }
                    HandleResult(infoDataBytes, picDataBytes);
                    break;

                case CommandIDTypeEnum.PING_REQUEST:
                    // 提取Ping结果数据部分
                    byte[] pingResultData = new byte[packet.Length - offset];
                    if (pingResultData.Length > 0)
                    {
                        Buffer.BlockCopy(packet, offset, pingResultData, 0, pingResultData.Length);
                    }
                    HandlePingRequest(pingResultData);
                    break;

                case CommandIDTypeEnum.HEART_BEAT:
                    // 心跳包，回复响应
                    await SendHeartbeatResponse((uint)infoLen);
                    break;

                default:
                    Log($"收到未知命令: 0x{commandId:X8}");
                    break;
            }
        }

        /// <summary>
        /// 回复心跳包。
        /// </summary>
        private async Task SendHeartbeatResponse(uint infoLen)
        {
            // 回复心跳包：命令ID 0xFFFF0001，InfoLen 原样返回，PicLen=0
            byte[] responsePacket = new byte[12];
            BitConverter.GetBytes((uint)CommandIDTypeEnum.HEART_BEAT).CopyTo(responsePacket, 0);
            BitConverter.GetBytes(infoLen).CopyTo(responsePacket, 4);                             // InfoLen
            BitConverter.GetBytes((uint)0).CopyTo(responsePacket, 8);                             // PicLen = 0

            try
            {
                _client.Send(responsePacket, 0, responsePacket.Length);
                Log("发送心跳响应");
            }
            catch (Exception ex)
            {
                Log($"发送心跳响应失败: {ex.Message}");
            }

            // There is no real awaitable work; awaiting a completed task keeps the signature async
            // for ProcessPacket.
            await Task.CompletedTask;
        }

        /// <summary>
        /// 处理识别结果数据。
        /// </summary>
        private void HandleResult(byte[] infoDataBytes, byte[] picDataBytes)
        {
            try
            {
                // NUL characters are removed after decoding, so zero-padded buffers do not break
                // the parse.
                string rawXml = Encoding.UTF8.GetString(infoDataBytes).Replace("\0", "");

                // A null result means no closing ResultSet tag was found, and the packet is
                // dropped without raising an event.
                string xmlContent = RepairXml(rawXml);
                if (string.IsNullOrEmpty(xmlContent))
                {
                    Log("XML修复失败，跳过此数据包");
                    return;
                }

                // A parse failure yields an empty dictionary, so every field below takes its
                // default.
                var result = ParseResultXml(xmlContent);

                // Missing fields get defaults: device ID "0", plate "无车牌", current local time as
                // yyyy-MM-dd HH:mm:ss, and an empty image URL.
                var data = new RecognitionResultData
                {
                    RawXml = xmlContent,
                    DeviceID = result.TryGetValue("CarID", out var devID) ? devID : "0",
                    Plate = result.TryGetValue("PlateName", out var plate) ? plate : "无车牌",
                    Time = result.TryGetValue("CarArriveTime", out var time)
                        ? time
                        : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ImageUrl = result.TryGetValue("ImageUrl", out var imgUrl) ? imgUrl : string.Empty
                };

                // 解析 PicData 中的图片
                var images = ParseImages(picDataBytes);

                Log($"识别结果: {data.Plate}, 设备ID: {data.DeviceID}");

                // Exceptions thrown by subscribers are caught below and logged as result-parsing
                // errors.
                OnRecognitionResult?.Invoke(data, images);
            }
            catch (Exception ex)
            {
                Log("识别结果解析出错: " + ex.Message);
            }
        }

        /// <summary>
        /// 处理Ping请求结果。
        /// </summary>
        private void HandlePingRequest(byte[] pingResultData)
        {
            try
            {
                string pingResult = Encoding.UTF8.GetString(pingResultData).Replace("\0", "");
                // A parse failure returns an empty string, which is still logged and raised
                // through OnPingResult.
                string resultMsg = ParsePingResultXml(pingResult);
                Log($"收到Ping结果: {resultMsg}");
                OnPingResult?.Invoke(resultMsg);
            }
            catch (Exception ex)
            {
                Log($"Ping解析失败: {ex.Message}");
            }
        }

        /// <summary>
        /// 修复损坏的 XML 数据。
        /// </summary>
        private string RepairXml(string rawXml)
        {
            if (string.IsNullOrWhiteSpace(rawXml))
                return null;

            // Everything after the last closing ResultSet tag is cut and a closing HvcResultDoc
            // tag appended, so "<HvcResultDoc><ResultSet>…</ResultSet>xx" becomes
            // "<HvcResultDoc><ResultSet>…</ResultSet></HvcResultDoc>"; input that does not open an
            // HvcResultDoc root fails later in XDocument.Parse.
            const string tail = "</ResultSet>";
            int lastIndex = rawXml.LastIndexOf(tail);
            if (lastIndex == -1)
                return null;

            int cutIndex = lastIndex + tail.Length;
            return rawXml.Substring(0, cutIndex) + "</HvcResultDoc>";
        }

        /// <summary>
        /// 解析Ping结果XML。
        /// </summary>
        private string ParsePingResultXml(string xml)
        {
            try
            {
                var doc = XDocument.Parse(xml);
                // The root's Value joins all descendant text, so nested elements are flattened
                // into one string.
                return doc.Root?.Value ?? string.Empty;
            }
            catch (Exception ex)
            {
                Log($"Ping XML解析失败: {ex.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 从 XML 中解析 Result 数据。
        /// </summary>
        private Dictionary<string, string> ParseResultXml(string xml)
        {
            var dict = new Dictionary<string, string>();
            try
            {
                var doc = XDocument.Parse(xml);
                // Child elements of every Result element anywhere in the document are taken, so
                // fields from several Result blocks merge into one dictionary.
                var results = doc.Descendants("Result").Elements();

                foreach (var element in results)
                {
                    string key = element.Name.LocalName;
                    string value = string.Empty;

                    // A value attribute wins over the element text, even when the attribute is
                    // empty.
                    if (element.Attribute("value") != null)
                        value = element.Attribute("value").Value;
                    else if (!string.IsNullOrEmpty(element.Value))
                        value = element.Value.Trim();

                    // Only CarArriveTime falls back to its trimmed element text when its value
                    // attribute is empty.
                    if (element.Name.LocalName == "CarArriveTime" && string.IsNullOrEmpty(value))
                        value = element.Value.Trim();

                    // The first occurrence of a field name wins; later duplicates are ignored.
                    if (!dict.ContainsKey(key))
                        dict.Add(key, value);
                }
            }
            catch (Exception ex)
            {
                Log($"结果XML解析失败: {ex.Message}");
            }

            return dict;
        }

        /// <summary>
        /// 从二进制数据中解析图片。
        /// </summary>
        private Dictionary<uint, byte[]> ParseImages(byte[] picDataBytes)
        {
            var imageDict = new Dictionary<uint, byte[]>();

            if (picDataBytes == null || picDataBytes.Length == 0)
                return imageDict;

            int pos = 0;
            // 每张图片为 8 字节的 ID 与长度，后接其字节
            while (pos >= 0 && pos + 8 <= picDataBytes.Length)
            {
                uint imageId = BitConverter.ToUInt32(picDataBytes, pos);
                uint imageLen = BitConverter.ToUInt32(picDataBytes, pos + 4);
                pos += 8;

                // 超出缓冲区的图片不复制
                if (imageLen > 0 && pos + imageLen <= picDataBytes.Length)
                {
                    byte[] imgBytes = new byte[imageLen];
                    Array.Copy(picDataBytes, pos, imgBytes, 0, (int)imageLen);

                    // A repeated image ID keeps the first image; the duplicate's bytes are skipped
                    // but pos still advances past them.
                    if (!imageDict.ContainsKey(imageId))
                    {
                        imageDict.Add(imageId, imgBytes);
                        Log($"解析图片: ID={imageId}, Size={imageLen}");
                    }
                }

                // 长度为 0 时移到下一项；超出缓冲区的长度（如损坏的、接近 uint 上限的值）把位置移到末尾，结束循环
                pos = (int)Math.Min(pos + imageLen, picDataBytes.Length);
            }

            return imageDict;
        }

        /// <summary>
        /// 输出日志。
        /// </summary>
        private void Log(string msg)
        {
            // Prefixes local time to the millisecond; with no subscriber the message is dropped.
            OnLog?.Invoke($"[{DateTime.Now:HH:mm:ss.fff}] {msg}");
        }



        #endregion

        #region 释放资源

        /// <summary>
        /// 释放所有资源，包括停止客户端和移除事件处理程序。
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return here, so Dispose is idempotent.
            if (_disposed)
                return;

            _disposed = true;
            // Also setting the manual-stop flag keeps any reconnect timer already firing from
            // reconnecting.
            _isManualStop = true;

            StopHeartbeat();
            StopReconnectTimer();

            if (_client != null)
            {
                try
                {
                    // 取消事件注册
                    _client.Opened -= Client_Opened;
                    _client.Closed -= Client_Closed;
                    _client.Error -= Client_Error;
                    _client.MessageReceived -= Client_MessageReceived;
                    _client.DataReceived -= Client_DataReceived;

                    // Unlike Stop, this does not wait out a connecting handshake; an open link is
                    // closed and any client is then disposed.
                    if (_client.State == WebSocket4Net.WebSocketState.Open)
                    {
                        _client.Close();
                    }

                    _client.Dispose();
                }
                catch (Exception ex)
                {
                    Log($"释放资源时发生异常: {ex.Message}");
                }
                finally
                {
                    _client = null;
                }
            }

            // The public events are not cleared, so OnLog subscribers still receive this final
            // message.
            Log("WebSocket客户端已释放");
        }



        #endregion
    }
}
