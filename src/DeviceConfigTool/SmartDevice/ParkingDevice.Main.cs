/*
 * Drives one plate-recognition camera, addressed by IP, through an SDK handle: m_DeviceHandle
 * stays IntPtr.Zero until ConnectDevice opens it, and most calls refuse to run without it.
 * Parameters flow from the device XML into Parameters and ParameterGroups via
 * ConvertXMLToParameter, which also keeps the document in m_DeviceXml so ConvertParameterToXML can
 * rebuild it for upload. Each video stream is shared by a show flag and a save flag and is closed
 * only once both are cleared. Recognition results arrive over a WebSocket client, and single XML
 * commands go over a new TCP client per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;

using DBAccess;
using Seltedex.DeviceSDK;
using Seltedex.SmartDevice;
using DeviceConfigTool.CommonUtilityTool;

namespace DeviceConfigTool.SmartDevice
{
    /// <summary>
    /// 车牌识别相机：字段、构造、SeltedexDevice 抽象成员的实现与其余命令
    /// </summary>
    partial class ParkingDevice : SeltedexDevice
    {
        /// <summary>
        /// Log name passed to LogToolsEx when parsing or uploading parameters throws.
        /// </summary>
        private const string LOGFILE = "ParkingDevice";

        /// <summary>
        /// H264视频数据回调（签名同 FUNCTION_CALLBACK_H264_EX）
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int H264CallBack(IntPtr pUserData, uint dwVideoFlag, VIDEOTYPE dwVideoType, uint dwWidth, uint dwHeight, ulong dw64TimeMS, IntPtr pbVideoData, uint dwVideoDataLen, string szVideoExtInfo);
        /// <summary>
        /// MJPEG图像数据回调（签名同 FUNCTION_CALLBACK_JPEG_EX）
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int JpegCallBack(IntPtr pUserData, uint dwVideoFlag, IMAGETYPE dwImageType, uint dwWidth, uint dwHeight, ulong dw64TimeMS, IntPtr pbImageData, uint dwImageDataLen, string szImageExtInfo);

        // 回调委托一直由设备对象持有，流运行期间不会被回收
        private H264CallBack m_H264CallBack;
        private JpegCallBack m_JpegCallBack;

        private DeviceResultDB m_PlateDB = null;
        private DeviceManageDataSet.PlateResultDataTable m_TempPlateTable = new DeviceManageDataSet.PlateResultDataTable();
        private DeviceManageDataSet.PlateResultRow m_tmpPlateResult = null;
        private bool WriteRecordToMDB = true;
        private int m_RecordIndex = 0;
        private int m_MJPEGframecount = 0;
        private System.Timers.Timer MJPEGFPS_Timer;
        private DateTime UpdateCameraStatusTime = DateTime.MinValue;
        /// <summary>
        /// Null while results are not being received; StartRecvRecordResult creates it once and
        /// StopRecvRecordResult disposes and clears it, so a later start builds a new client.
        /// </summary>
        private CameraWebsocketClient _ws_client = null;
        /// <summary>
        /// 最近一次从设备读到的参数XML，上传时沿用它的根节点
        /// </summary>
        private XmlDocument m_DeviceXml = null;

        public ParkingDevice(string ip)
        {
            IP = ip;
            // Keeping the callbacks in fields before any stream starts keeps the exact delegate
            // instances handed to native code referenced for the object's lifetime.
            m_H264CallBack = FUNCTION_CALLBACK_H264_EX;
            m_JpegCallBack = FUNCTION_CALLBACK_JPEG_EX;
            // The result file writer takes its file names and interval from this device's
            // settings; its FilePath is only filled in on connect.
            PlateDataFile = new PlateResultFile.PlateFile();
            PlateDataFile.BigImgFile = BigImgFile;
            PlateDataFile.SmallImgFile = SmallImgFile;
            PlateDataFile.BinImgFile = BinImgFile;
            PlateDataFile.PlateFileName = PlateFile;
            PlateDataFile.AttachFile = AttachFile;
            PlateDataFile.RecodeFile = RecodeFile;
            PlateDataFile.Interval = ResultLength;
            // The one-second timer starts with the object, before any connection exists, and
            // System.Timers.Timer raises Elapsed on a thread-pool thread.
            MJPEGFPS_Timer = new System.Timers.Timer(1000);
            MJPEGFPS_Timer.Elapsed += MJPEGFPS_Timer_Elapsed;
            MJPEGFPS_Timer.Start();
        }

        #region 连接
        public override ResultInfo ConnectDevice()
        {
            // Connecting again on an open handle reports success without reopening it or
            // restarting the threads.
            if (m_DeviceHandle != IntPtr.Zero)
            {
                return new ResultInfo(true, string.Format("【{0}】设备已连接。", IP));
            }
            Status = DeviceStatus.连接中;
            m_DeviceHandle = ISDKDevice.OpenEx(IP);
            if (m_DeviceHandle == IntPtr.Zero)
            {
                // On a failed open, Connected is left as it was and no threads are started.
                Status = DeviceStatus.未连接;
                return new ResultInfo(false, string.Format("【{0}】连接设备失败。", IP));
            }
            Connected = true;
            // 结果库与结果文件放在 ResultSavePath 下，结果页从那里读取
            PlateDataFile.FilePath = ResultSavePath;
            // The worker and result-processing threads start only after the handle is valid and
            // the result path has been set.
            StartWorkerThread(this);
            StartResultProcessThread(this);
            return new ResultInfo(true, string.Format("【{0}】连接设备成功。", IP));
        }

        public override ResultInfo DisconnectDevice(string reason)
        {
            //需要先停止录像保存，网络连接关系，没有注销修改包传回来的时间参数回调，会导致图片文件找不到
            StopSaveMJPEGVideo();
            StopSaveH264Video();
            StopShowH264Video(reason);
            StopShowMJPEGVideo(reason);
            StopRecvRecordResult(reason);
            // Streams and the result client are stopped even if closing then fails; only a
            // successful CloseEx clears the handle and marks the device disconnected and the
            // worker stopped, otherwise the handle is kept.
            bool isOK = ISDKDevice.CloseEx(m_DeviceHandle);
            if (isOK)
            {
                m_DeviceHandle = IntPtr.Zero;
                Connected = false;
                Status = DeviceStatus.断开;
                m_isWork = ThreadStatus.Stop;
            }
            return new ResultInfo(isOK, string.Format("【{0}】连接已经断开。", IP));
        }

        public override ResultInfo Login(string name, string pwd)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            bool isOK = ISDKDevice.Login(m_DeviceHandle, name, pwd);
            if (isOK)
            {
                // Any successful login is recorded with rank 用户级, whatever the account name.
                CurrentMember = new Member(name, pwd, SECURERANK.用户级) { LoginTime = DateTime.Now };
            }
            return new ResultInfo(isOK, string.Format(isOK ? "【{0}】登录成功。" : "【{0}】登录失败。", IP));
        }

        public override ResultInfo SendCommand(params DeviceCommand[] Commands)
        {
            foreach (DeviceCommand cmd in Commands)
            {
                // Commands are only queued here, limited by MaxCommandSize; if the queue fills
                // partway through, the commands already added in this call stay queued and the
                // rest are dropped.
                if (!m_CommandQueue.AddCommand(cmd, MaxCommandSize))
                {
                    return new ResultInfo(false, string.Format("【{0}】命令队列已满。", IP));
                }
            }
            return new ResultInfo(true, string.Format("【{0}】命令已加入队列。", IP));
        }
        #endregion

        #region 设备信息与参数
        public override ResultInfo InitDeviceInfo(bool isUpdate = false)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // The steps run in order and stop at the first failure: basic info, custom name, XML
            // download, parsing, then RefreshDeviceInfo.
            if (GetDevBasicInfo() == null)
            {
                return new ResultInfo(false, string.Format("【{0}】获取设备基本信息失败。", IP));
            }
            // A null custom name keeps the current DeviceName.
            DeviceName = ISDKDevice.GetCustomizedDevName(m_DeviceHandle) ?? DeviceName;
            string xml = DownLoadDeviceXML();
            if (xml == null)
            {
                return new ResultInfo(false, "从设备下载XML配置失败！");
            }
            ResultInfo result = ConvertXMLToParameter(xml, isUpdate);
            if (!result.Success)
            {
                return result;
            }
            return RefreshDeviceInfo();
        }

        public override CDevBasicInfo? GetDevBasicInfo()
        {
            return ISDKDevice.GetDevBasicInfo(m_DeviceHandle);
        }

        public override string DownLoadDeviceXML()
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return null;
            }
            return ISDKDevice.GetXMLParamEx(m_DeviceHandle);
        }

        /// <summary>
        /// 读入参数后各参数都记为未修改；IsUpdate 时只更新已有参数的值
        /// </summary>
        public override ResultInfo ConvertXMLToParameter(string xml, bool IsUpdate = false)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                // Parameter sections sit under the first child of the document element, e.g.
                // <Root><Params><Section>, and each of its children is walked with no parent
                // section, filling both lists.
                XmlNode root = doc.DocumentElement.FirstChild;
                List<ParameterSection> sections = new List<ParameterSection>();
                List<ParameterKey> keys = new List<ParameterKey>();
                foreach (XmlNode node in root.ChildNodes)
                {
                    XMLToParameter(null, node, sections, keys);
                }
                // 三个过滤规则与保存后的显示处理相同：设备的 "$A$B$" 形式改为一行一条
                foreach (ParameterKey key in keys.Where(r => (r.Path == "HvDsp//FilterRule//Compaty" || r.Path == "HvDsp//FilterRule//Replace" || r.Path == "HvDsp//FilterRule//Leach") && !string.IsNullOrWhiteSpace(r.Value)))
                {
                    // E.g. "$A$B$" becomes A and B on separate lines; the empty pieces between
                    // adjacent '$' are dropped, so "$$" gives an empty value.
                    key.Value = string.Join(Environment.NewLine, key.Value.Trim().Split(new string[] { "$" }, StringSplitOptions.RemoveEmptyEntries));
                }
                // The parsed document is kept for ConvertParameterToXML, which copies its root and
                // first child when it builds the upload.
                m_DeviceXml = doc;
                // An update with parameters already loaded only copies values onto keys whose Path
                // already exists: new keys in the XML are ignored and the groups are left
                // untouched.
                if (IsUpdate && Parameters.Count > 0)
                {
                    foreach (ParameterKey key in keys)
                    {
                        ParameterKey oldKey = Parameters.FirstOrDefault(r => r.Path == key.Path);
                        if (oldKey != null)
                        {
                            oldKey.Value = key.Value;
                            oldKey.SaveParameterKey();
                        }
                    }
                }
                else
                {
                    // Otherwise groups and keys are replaced wholesale, so earlier ParameterKey
                    // objects no longer belong to this device's lists.
                    ParameterGroups.Clear();
                    ParameterGroups.AddRange(sections);
                    Parameters.Clear();
                    Parameters.AddRange(keys);
                    foreach (ParameterKey key in Parameters)
                    {
                        key.SaveParameterKey();
                    }
                }
                return new ResultInfo(true, "读取设备参数完成！");
            }
            catch (Exception err)
            {
                // Any parse error, including a document whose element has no first child, is
                // logged and returned as a failure.
                LogToolsEx.Error2File(LOGFILE, "ConvertXMLToParameter Exception={0}", err);
                return new ResultInfo(false, string.Format("解析XML配置失败 异常:{0}", err.Message));
            }
        }

        /// <summary>
        /// 根节点与参数节点沿用设备下发的XML，其下按参数分组重新生成
        /// </summary>
        public override XmlDocument ConvertParameterToXML()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // Requires m_DeviceXml from an earlier successful ConvertXMLToParameter; the XML
            // declaration is carried over only when it is the document's first node.
            if (m_DeviceXml.FirstChild is XmlDeclaration)
            {
                xmlDoc.AppendChild(xmlDoc.ImportNode(m_DeviceXml.FirstChild, false));
            }
            // Shallow imports keep the element names and attributes of the root and of the
            // parameter node, but none of their children.
            XmlElement root = (XmlElement)xmlDoc.ImportNode(m_DeviceXml.DocumentElement, false);
            xmlDoc.AppendChild(root);
            XmlElement paramRoot = (XmlElement)xmlDoc.ImportNode(m_DeviceXml.DocumentElement.FirstChild, false);
            root.AppendChild(paramRoot);
            // Only top-level sections (ParentSectionID 0) are passed in at this level.
            foreach (ParameterSection section in ParameterGroups.Where(r => r.ParentSectionID == 0))
            {
                ParameterToXML(section, paramRoot, xmlDoc);
            }
            return xmlDoc;
        }

        public override ResultInfo UploadParameterToDevice(string xml)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }
            bool isOK = ISDKDevice.SetParamEx(m_DeviceHandle, xml);
            return new ResultInfo(isOK, isOK ? "上传设备参数完成！" : "上传设备参数失败！");
        }

        public override ResultInfo UpdateParameterToDevice()
        {
            try
            {
                // Building the XML runs inside the try, so a failure there is logged and returned
                // the same way as an upload error.
                return UploadParameterToDevice(ConvertParameterToXML().OuterXml);
            }
            catch (Exception err)
            {
                LogToolsEx.Error2File(LOGFILE, "UpdateParameterToDevice Exception={0}", err);
                return new ResultInfo(false, string.Format("上传设备参数 异常:{0}", err.Message));
            }
        }
        #endregion

        #region 复位、恢复、校时
        public override ResultInfo RestartDevice(int mode)
        {
            bool isOK = ISDKDevice.ResetDevice(m_DeviceHandle, mode);
            if (isOK)
            {
                // The reboot wait starts before the streams are stopped. Saving is stopped before
                // showing, so each StopShow call finds its save flag already clear and really
                // closes the stream.
                BeginRebootWait("复位设备", 50);
                StopSaveH264Video();
                StopSaveMJPEGVideo();
                StopShowH264Video("复位设备");
                StopShowMJPEGVideo("复位设备");
                StopRecvRecordResult("复位设备");
            }
            return new ResultInfo(isOK, string.Format(isOK ? "【{0}】复位设备成功。" : "【{0}】复位设备失败。", IP));
        }

        public override ResultInfo RestoreToDefault()
        {
            bool isOK = ISDKDevice.RestoreDefaultParam(m_DeviceHandle);
            if (isOK)
            {
                BeginRebootWait("恢复默认参数", 50);
                // Here showing is stopped first: StopShow leaves a stream that is still saving
                // open, and the following StopSave closes it because the show flag is already
                // clear, so both orders end with the streams closed.
                StopShowH264Video("复位设备");
                StopShowMJPEGVideo("复位设备");
                StopSaveH264Video();
                StopSaveMJPEGVideo();
                StopRecvRecordResult("复位设备");
            }
            return new ResultInfo(isOK, string.Format(isOK ? "【{0}】恢复默认参数成功。" : "【{0}】恢复默认参数失败。", IP));
        }

        public override ResultInfo RestoreToFactory()
        {
            bool isOK = ISDKDevice.RestoreFactoryParam(m_DeviceHandle);
            if (isOK)
            {
                // After a factory restore this object addresses the device at a fixed IP, which
                // also appears in the returned message; no reboot wait is started here.
                IP = "100.100.100.101";
                StopShowH264Video("复位设备");
                StopShowMJPEGVideo("复位设备");
                StopSaveH264Video();
                StopSaveMJPEGVideo();
                StopRecvRecordResult("复位设备");
            }
            return new ResultInfo(isOK, string.Format(isOK ? "【{0}】恢复出厂设置成功。" : "【{0}】恢复出厂设置失败。", IP));
        }

        public override ResultInfo SyncLocalTime(DateTime time)
        {
            // The fields of time are sent as they are, with no time zone conversion; DeviceTime is
            // updated only on success.
            bool isOK = ISDKDevice.SetTime(m_DeviceHandle, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
            if (isOK)
            {
                DeviceTime = time;
            }
            return new ResultInfo(isOK, string.Format(isOK ? "【{0}】校时成功。" : "【{0}】校时失败。", IP));
        }
        #endregion

        #region 视频流
        public override ResultInfo StartShowMJPEGVideo()
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // Showing reuses a stream that saving has already opened; a new stream is started only
            // when no capture is running.
            if (!VideoCaptureMJPEG)
            {
                VideoCaptureMJPEG = ISDKDevice.StartRecvMJPEG(m_DeviceHandle, m_JpegCallBack);
                if (!VideoCaptureMJPEG)
                {
                    return new ResultInfo(false, string.Format("【{0}】打开MJPEG视频失败。", IP));
                }
            }
            IsShowMJPEGVideo = true;
            return new ResultInfo(true, string.Format("【{0}】打开MJPEG视频。", IP));
        }

        public override ResultInfo StopShowMJPEGVideo(string Reason)
        {
            IsShowMJPEGVideo = false;
            // The native stream is closed only if saving no longer needs it; otherwise it keeps
            // running and only the show flag drops.
            if (VideoCaptureMJPEG && !SaveMJPEGValue)
            {
                ISDKDevice.StopRecvMJPEG(m_DeviceHandle);
                VideoCaptureMJPEG = false;
            }
            return new ResultInfo(true, string.Format("【{0}】关闭MJPEG视频:{1}", IP, Reason));
        }

        public override ResultInfo StartSaveMJPEGVideo()
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // 流断开后重新打开
            if (VideoCaptureMJPEG)
            {
                // Unlike showing, saving always restarts the stream, so a stream that is already
                // being shown is briefly closed and reopened.
                ISDKDevice.StopRecvMJPEG(m_DeviceHandle);
            }
            VideoCaptureMJPEG = ISDKDevice.StartRecvMJPEG(m_DeviceHandle, m_JpegCallBack);
            // The save flag follows the restart result, so a failed restart also leaves no capture
            // marked as running.
            SaveMJPEGValue = VideoCaptureMJPEG;
            return new ResultInfo(SaveMJPEGValue, string.Format(SaveMJPEGValue ? "【{0}】开始保存MJPEG视频。" : "【{0}】保存MJPEG视频失败。", IP));
        }

        public override ResultInfo StopSaveMJPEGVideo()
        {
            SaveMJPEGValue = false;
            // Mirrors StopShowMJPEGVideo: the stream closes only when nothing is showing it.
            if (VideoCaptureMJPEG && !IsShowMJPEGVideo)
            {
                ISDKDevice.StopRecvMJPEG(m_DeviceHandle);
                VideoCaptureMJPEG = false;
            }
            return new ResultInfo(true, string.Format("【{0}】停止保存MJPEG视频。", IP));
        }

        public override ResultInfo StartShowH264Video()
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            if (!VideoCaptureH264)
            {
                // Live display always requests real-time data, with zero start and end times.
                VideoCaptureH264 = ISDKDevice.StartRecvH264Video(m_DeviceHandle, m_H264CallBack, 0, 0, ISDKDevice.H264_RECV_FLAG_REALTIME);
                if (!VideoCaptureH264)
                {
                    return new ResultInfo(false, string.Format("【{0}】打开H264视频失败。", IP));
                }
            }
            IsShowH264Video = true;
            return new ResultInfo(true, string.Format("【{0}】打开H264视频。", IP));
        }

        public override ResultInfo StopShowH264Video(string Reason)
        {
            IsShowH264Video = false;
            if (VideoCaptureH264 && !SaveH264Value)
            {
                ISDKDevice.StopRecvH264Video(m_DeviceHandle);
                VideoCaptureH264 = false;
            }
            return new ResultInfo(true, string.Format("【{0}】关闭H264视频:{1}", IP, Reason));
        }

        /// <summary>
        /// fromTime 为 null 时接收实时视频，否则接收 fromTime 到 endTime 的历史视频
        /// </summary>
        public override ResultInfo StartSaveH264Video(DateTime? fromTime, DateTime? endTime)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            HistoryVideoFrom = fromTime;
            HistoryVideoEnd = endTime;
            // A fromTime selects history mode; endTime may still be null in that mode.
            RecvHistoryVideo = fromTime != null;
            // 流断开后重新打开
            if (VideoCaptureH264)
            {
                ISDKDevice.StopRecvH264Video(m_DeviceHandle);
            }
            if (RecvHistoryVideo)
            {
                // Times are taken as local unless marked UTC and sent as Unix milliseconds; a null
                // endTime is sent as 0.
                ulong from = (ulong)new DateTimeOffset(fromTime.Value).ToUnixTimeMilliseconds();
                ulong end = endTime == null ? 0 : (ulong)new DateTimeOffset(endTime.Value).ToUnixTimeMilliseconds();
                VideoCaptureH264 = ISDKDevice.StartRecvH264Video(m_DeviceHandle, m_H264CallBack, from, end, ISDKDevice.H264_RECV_FLAG_HISTORY);
            }
            else
            {
                VideoCaptureH264 = ISDKDevice.StartRecvH264Video(m_DeviceHandle, m_H264CallBack, 0, 0, ISDKDevice.H264_RECV_FLAG_REALTIME);
            }
            SaveH264Value = VideoCaptureH264;
            return new ResultInfo(SaveH264Value, string.Format(SaveH264Value ? "【{0}】开始保存H264视频。" : "【{0}】保存H264视频失败。", IP));
        }

        public override ResultInfo StopSaveH264Video()
        {
            SaveH264Value = false;
            // Stopping a save also ends history mode, so the next save follows only its own
            // arguments.
            RecvHistoryVideo = false;
            if (VideoCaptureH264 && !IsShowH264Video)
            {
                ISDKDevice.StopRecvH264Video(m_DeviceHandle);
                VideoCaptureH264 = false;
            }
            return new ResultInfo(true, string.Format("【{0}】停止保存H264视频。", IP));
        }
        #endregion

        #region 识别结果
        /// <summary>
        /// 识别结果经 WebSocket 推送，按序号、时间的筛选不用
        /// </summary>
        public override ResultInfo StartRecvRecordResult(DateTime? fromTime = null, int? fromNo = null, DateTime? endTime = null, bool? Peccancy = null)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // Only one client exists per device; a repeated start keeps the running client and
            // just sets RecordResulting again.
            if (_ws_client == null)
            {
                _ws_client = new CameraWebsocketClient(IP);
                _ws_client.OnRecognitionResult += ProcessWebSocketResult;
                _ws_client.OnPingResult += ProcessWebSocketPingResult;
                // StartAsync is not awaited, so connection errors do not reach this method's
                // result.
                _ws_client.StartAsync();
            }
            RecordResulting = true;
            return new ResultInfo(true, string.Format("【{0}】开始接收识别结果。", IP));
        }

        public override ResultInfo StopRecvRecordResult(string Reason)
        {
            if (_ws_client != null)
            {
                // The client is stopped and disposed before the reference is dropped; with no
                // client, only RecordResulting is cleared.
                _ws_client.Stop();
                _ws_client.Dispose();
                _ws_client = null;
            }
            RecordResulting = false;
            return new ResultInfo(true, string.Format("【{0}】停止接收识别结果:{1}", IP, Reason));
        }
        #endregion

        #region 白名单
        public override ResultInfo UpLoadWhiteNameList(string whiteNameList)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // 名单一并导入：设备上原有的黑名单照旧带上
            string oldWhiteList, blackList;
            // The device's current lists are read first so its black list can be passed back
            // unchanged; the old white list is discarded and replaced by whiteNameList.
            if (!ISDKDevice.GetNameList(m_DeviceHandle, out oldWhiteList, out blackList))
            {
                return new ResultInfo(false, "上传白名单失败");
            }
            bool isOK = ISDKDevice.ImportNameList(m_DeviceHandle, whiteNameList, blackList);
            return new ResultInfo(isOK, isOK ? "上传白名单成功" : "上传白名单失败");
        }

        public override ResultInfo DownLoadWhiteNameList(ref string whiteList)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            string blackList;
            // whiteList receives whatever the SDK writes through its out parameter; the black list
            // is read but not returned.
            bool isOK = ISDKDevice.GetNameList(m_DeviceHandle, out whiteList, out blackList);
            return new ResultInfo(isOK, isOK ? "下载白名单成功" : "下载白名单失败");
        }

        public override ResultInfo AddWhiteNameList(string whiteNameList)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // Adding and deleting send only the given entries, whereas UpLoadWhiteNameList
            // replaces the whole white list.
            bool isOK = ISDKDevice.AddNameList(m_DeviceHandle, whiteNameList);
            return new ResultInfo(isOK, isOK ? "增加白名单成功" : "增加白名单失败");
        }

        public override ResultInfo DeleteWhiteNameList(string whiteNameList)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            bool isOK = ISDKDevice.DelNameList(m_DeviceHandle, whiteNameList);
            return new ResultInfo(isOK, isOK ? "删除白名单成功" : "删除白名单失败");
        }

        /// <summary>
        /// 成功时 Message 为该车牌在名单中的有效期
        /// </summary>
        public override ResultInfo GetOneWhiteNameList(string plate)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            string period = ISDKDevice.GetNameListAvailablePeriod(m_DeviceHandle, plate);
            // A null period covers both a plate that is not listed and a failed query; both give
            // the same failure message.
            return new ResultInfo(period != null, period ?? "白名单中没有该车牌");
        }
        #endregion

        #region SDK命令
        /// <summary>
        /// 补光灯测试：1 打开，0 关闭
        /// </summary>
        public ResultInfo SetLedTest(int nOnOff)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            // nOnOff goes to the SDK unchecked.
            bool isOK = ISDKDevice.SetLedTest(m_DeviceHandle, nOnOff);
            return new ResultInfo(isOK, isOK ? "执行成功" : "执行失败");
        }

        /// <summary>
        /// 固定车辆信息：第 page 页，plate 为空时不按车牌筛选；json 为 {total, rows:["车牌,类型,类型名,有效期"]}
        /// </summary>
        public ResultInfo GetCarInfo(int page, string plate, ref string json)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            string carInfo = ISDKDevice.GetCarInfo(m_DeviceHandle, page, plate);
            // json is written only on success; on failure the caller's value is kept.
            if (carInfo == null)
            {
                return new ResultInfo(false, "执行失败");
            }
            json = carInfo;
            return new ResultInfo(true, "执行成功");
        }

        /// <summary>
        /// 通行规则：第 page 页；json 的 rows 每行以 '~' 分隔各列
        /// </summary>
        public ResultInfo GetPassRuler(int page, ref string json)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }
            string passRuler = ISDKDevice.GetPassRuler(m_DeviceHandle, page);
            // Same pattern as GetCarInfo: json stays unchanged unless the SDK returns text.
            if (passRuler == null)
            {
                return new ResultInfo(false, "执行失败");
            }
            json = passRuler;
            return new ResultInfo(true, "执行成功");
        }
        #endregion

        #region XML命令
        /// <summary>
        /// 触发输出口1
        /// </summary>
        public ResultInfo TriggerOutIO1()
        {
            // Trigger commands carry no value, so they are sent with type NULL and an empty value.
            return ExecuteSetter("SetTriggerOut1", "NULL", "");
        }

        /// <summary>
        /// 触发输出口2
        /// </summary>
        public ResultInfo TriggerOutIO2()
        {
            return ExecuteSetter("SetTriggerOut2", "NULL", "");
        }

        /// <summary>
        /// LED点阵同步一次时间
        /// </summary>
        public ResultInfo SetLedSyncTimeOnce()
        {
            return ExecuteSetter("LedSyncTimeOnce", "NULL", "");
        }

        /// <summary>
        /// LED点阵显示测试文字并播放测试语音
        /// </summary>
        public ResultInfo SetLedTestDisPlayTextAndSound()
        {
            return ExecuteSetter("LedTestDisPlayTextAndSound", "NULL", "");
        }

        /// <summary>
        /// 车队模式：1 打开，0 关闭
        /// </summary>
        public ResultInfo SetFleetMode(int nMode)
        {
            // nMode is sent as its decimal text, without a range check.
            return ExecuteSetter("SetFleetMode", "INT", nMode.ToString());
        }

        /// <summary>
        /// 获取LED广告配置
        /// </summary>
        public ResultInfo GetLedAdConfig(ref string strConfig)
        {
            // strConfig receives the device's raw RetMsg, even when RetCode is not 0.
            return ExecuteCommand("GETTER", "GetLedAdConfig", "STRING", "", ref strConfig);
        }

        /// <summary>
        /// 获取车队模式：设备答 "1" 为打开
        /// </summary>
        public ResultInfo GetFleetMode(ref bool isFleetMode)
        {
            string retMsg = null;
            ResultInfo ret = ExecuteCommand("GETTER", "GetFleetMode", "INT", "", ref retMsg);
            if (ret.Success)
            {
                // On failure isFleetMode is left unchanged; any reply other than "1", including
                // null, counts as off.
                isFleetMode = retMsg == "1";
            }
            return ret;
        }

        /// <summary>
        /// 发送一条 SETTER 命令，RetCode 为 0 即成功
        /// </summary>
        private ResultInfo ExecuteSetter(string cmdName, string type, string value)
        {
            string retMsg = null;
            // The device's RetMsg is read into a local and discarded.
            return ExecuteCommand("SETTER", cmdName, type, value, ref retMsg);
        }

        /// <summary>
        /// 发送一条 XML 命令，RetCode 为 0 即成功；retMsg 得到设备的 RetMsg
        /// </summary>
        private ResultInfo ExecuteCommand(string cmdClass, string cmdName, string type, string value, ref string retMsg)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }

            try
            {
                ResultInfo ret = new ResultInfo();

                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                // Only value is escaped with SecurityElement.Escape, so quotes, &, < and > stay
                // inside the Value attribute, while cmdName goes in raw as element text; e.g.
                // SetFleetMode(1) yields Class="SETTER" Type="INT" Value="1" around the text
                // SetFleetMode.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"{0}\" Type=\"{1}\" Value=\"{2}\">{3}</CmdName></HvCmd>\n", cmdClass, type, SecurityElement.Escape(value), cmdName);

                Console.WriteLine(IP + "正在发送命令: " + cmdName + "...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                // Only RetCode 0 counts as success; retMsg receives the device's RetMsg in both
                // cases.
                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";
                retMsg = result.RetMsg;
                return ret;
            }
            catch (Exception ex)
            {
                // On an exception retMsg is left untouched and the message carries the exception
                // text.
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }
        #endregion
    }
}
