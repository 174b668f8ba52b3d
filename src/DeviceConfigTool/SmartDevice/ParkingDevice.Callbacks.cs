/*
 * Turns recognition results from a parking device into ResultData records on the base class's
 * ResultDataQueque, from two sources. The SDK callback hands over native string pointers and image
 * structs that must be decoded and copied. The WebSocket path hands over a parsed result plus
 * image bytes keyed by index. Both paths share the same backlog control: database writing is
 * switched back on once the queue drops below 50, switched off with a processing-thread restart
 * when the queue holds 100, and switched off whenever the working set passes 800 MB. Both paths
 * also recreate m_PlateDB when it is null and number records through the shared m_RecordIndex,
 * while the JPEG callback and a timer together produce the MJPEGFPS reading.
 */
using Newtonsoft.Json;
using DeviceConfigTool.SmartDevice;
using Seltedex.DeviceSDK;
using Seltedex.SmartDevice;
using DeviceConfigTool.CommonUtilityTool;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace DeviceConfigTool.SmartDevice
{
    partial class ParkingDevice : SeltedexDevice
    {
        /// <summary>
        /// 识别结果回调函数
        /// </summary>
        /// <param name="dwResultFlag"></param>
        /// <param name="dwResultType"></param>
        /// <param name="dwCarID"></param>
        /// <param name="pcPlateNo"></param>
        /// <param name="pcAppendInfo"></param>
        /// <param name="dw64TimeMS"></param>
        /// <param name="pPlate"></param>
        /// <param name="pPlateBin"></param>
        /// <param name="pBestSnapshot"></param>
        /// <param name="pLastSnapshot"></param>
        /// <param name="pBeginCapture"></param>
        /// <param name="pBestCapture"></param>
        /// <param name="pLastCapture"></param>
        /// <returns></returns>
        private int FUNCTION_CALLBACK_RESULT(IntPtr pUserData, uint dwResultFlag, uint dwResultType, uint dwCarID, IntPtr pcPlateNo, IntPtr pcAppendInfo, ulong dw64TimeMS, CImageInfo pPlate, CImageInfo pPlateBin, CImageInfo pBestSnapshot, CImageInfo pLastSnapshot, CImageInfo pBeginCapture, CImageInfo pBestCapture, CImageInfo pLastCapture)
        {
            LogToolsEx.Info2File(LOGFILE, "FUNCTION_CALLBACK_RESULT:ResultFlag={0} ResultType={1} CarID={2} PlateNo={3}  TimeMS={4} dwResultFlag={5}  ip={6} AppendInfo={7} ", dwResultFlag, dwResultType, dwCarID, pcPlateNo, dw64TimeMS, dwResultFlag == 0xFFFF0200, this.IP, pcAppendInfo);

            // Both strings are decoded with the encoding detected from the append-info buffer
            // alone, so the plate text always follows the same choice as the XML.
            string pcPlateNoStr, pcAppendInfoStr;
            //设备返回编码不同，部分设备必须采用utf8解码，其余采用GB2312
            if (Encoding.UTF8 == CharsetUtil.DetectXmlEncoding(pcAppendInfo))
            {
                pcPlateNoStr = CharsetUtil.Utf8PtrToString(pcPlateNo);
                pcAppendInfoStr = CharsetUtil.Utf8PtrToString(pcAppendInfo);
            }
            else
            {
                pcPlateNoStr = CharsetUtil.IntPtrToGb2312String(pcPlateNo);
                pcAppendInfoStr = CharsetUtil.IntPtrToGb2312String(pcAppendInfo);
            }

            //无数据
            if (dwResultFlag == 0xFFFF0200)
            {
                // Flag 0xFFFF0200 marks an empty result: only a notice is set and nothing is
                // queued, and since the record index is incremented further down, no CardNo is
                // consumed.
                this.NotifyResult = string.Format("【{0}】接收到无效识别数据！", this.IP);
                return 0;
            }
            //不处理历史数据
            if (this.RecvHistoryData && dwResultFlag == 0xFFFF0202)
            {
                // Results flagged 0xFFFF0202 are dropped only while RecvHistoryData is true;
                // otherwise they go through like any other result.
                return 0;
            }

            //队列数<50开始写文件数据库
            if (base.ResultDataQueque.Count < 50 && this.WriteRecordToMDB == false)
            {
                // Together with the off switch at 100 this forms a gap: with the flag off at 100
                // and the queue down to 70 it stays off, and at 49 the next result turns it back
                // on.
                WriteRecordToMDB = true;
                LogToolsEx.Error2File(LOGFILE, "结果数据队列数量<50,恢复写数据库！");
            }
            //当结果队列达到100，停止写数据库，通知队列处理线程重新启动：有异常数据且出现结果数据堆积时会发生
            if (base.ResultDataQueque.Count == 100)
            {
                //处理将未处理掉的数据处理
                base.StopResultProcessThread(true);
                //复制为新Access MDB文件
                try
                {
                    // The database object is disposed and nulled while the thread is stopped, so
                    // the m_PlateDB == null block below builds a fresh one for this and later
                    // results; an exception during disposal is swallowed.
                    if (this.m_PlateDB != null)
                    {
                        this.m_PlateDB.Dispose();
                        this.m_PlateDB = null;
                    }
                }
                catch
                {

                }
                // The thread is restarted with this device before the 300 ms wait and before
                // writing is turned off. The trigger compares for equality, so it fires when the
                // queue holds exactly 100 entries as a result arrives.
                base.StartResultProcessThread(this);//开启识别数据处理线程
                System.Threading.Thread.Sleep(300);
                WriteRecordToMDB = false;
                LogToolsEx.Error2File(LOGFILE, "结果数据队列数量>100,停止写数据库，重新启动数据处理线程,复制新Access MDB文件！");
            }
            // This check runs after the queue checks, so it can undo a re-enable made above in the
            // same call: with a queue of 30 and a 900 MB working set, the flag goes true and then
            // false.
            if (Process.GetCurrentProcess().WorkingSet64 > 800 * 1024 * 1024) //当写数据库的速度比处理结果数据输入的速度慢时，导致结果数据处理队列堆积巨大且无法清空，使得进程内存使用率持续上升，最后达到500MB被系统关闭
            {
                WriteRecordToMDB = false;
                LogToolsEx.Error2File(LOGFILE, "【{0}】进程内存使用>800M,停止写数据库,CarID={1} 队列长度={2}", IP, dwCarID, base.ResultDataQueque.Count);
            }
            if (this.m_PlateDB == null)
            {
                //创建对象
                try
                {
                    // The last argument is true when database writing is off at creation time. If
                    // the constructor throws, m_PlateDB stays null, the record is still queued,
                    // and creation is tried again on the next result.
                    this.m_PlateDB = new DBAccess.DeviceResultDB(this.PlateDataFile.FilePath, this.IP, false, this.WriteRecordToMDB == false);
                }
                catch
                {
                    this.m_PlateDB = null;
                }
            }
            //将数据写入文件
            this.m_RecordIndex++;
            // m_RecordIndex is also incremented by the WebSocket path, so CardNo values from both
            // sources come from one running sequence.
            var rd = new ResultData()
            {
                dwResultFlag = dwResultFlag,
                dwResultType = dwResultType,
                dwCarID = dwCarID,
                CardNo = this.m_RecordIndex,
                pcPlateNo = pcPlateNoStr,
                pcAppendInfo = pcAppendInfoStr,
                dw64TimeMS = dw64TimeMS
            };
            #region 复制图片
            //Record Data
            if (pPlate.fHasData == 1)
            {
                // An image is taken only when fHasData is 1; otherwise the matching field of rd
                // stays unset. The metadata fields are carried over unchanged.
                rd.pPlate = new ResultImage()
                {
                    dw64TimeMS = pPlate.dw64TimeMS,
                    dwDataLen = pPlate.dwDataLen,
                    wHeight = pPlate.wHeight,
                    wWidth = pPlate.wWidth,
                    wImgType = pPlate.wImgType,
                };
                rd.pPlate.pbData = new byte[pPlate.dwDataLen];
                // Marshal.Copy moves dwDataLen bytes from the native pointer into a managed array,
                // so the queued record holds its own bytes rather than the pointer.
                Marshal.Copy(pPlate.pbData, rd.pPlate.pbData, 0, rd.pPlate.pbData.Length);
            }
            if (pPlateBin.fHasData == 1)
            {
                rd.pPlateBin = new ResultImage()
                {
                    dw64TimeMS = pPlateBin.dw64TimeMS,
                    dwDataLen = pPlateBin.dwDataLen,
                    wHeight = pPlateBin.wHeight,
                    wWidth = pPlateBin.wWidth,
                    wImgType = pPlateBin.wImgType,
                };
                rd.pPlateBin.pbData = new byte[pPlateBin.dwDataLen];
                Marshal.Copy(pPlateBin.pbData, rd.pPlateBin.pbData, 0, rd.pPlateBin.pbData.Length);
            }
            if (pBestSnapshot.fHasData == 1)
            {
                rd.pBestSnapshot = new ResultImage()
                {
                    dw64TimeMS = pBestSnapshot.dw64TimeMS,
                    dwDataLen = pBestSnapshot.dwDataLen,
                    wHeight = pBestSnapshot.wHeight,
                    wWidth = pBestSnapshot.wWidth,
                    wImgType = pBestSnapshot.wImgType,
                };
                rd.pBestSnapshot.pbData = new byte[pBestSnapshot.dwDataLen];
                Marshal.Copy(pBestSnapshot.pbData, rd.pBestSnapshot.pbData, 0, rd.pBestSnapshot.pbData.Length);
            }
            if (pLastSnapshot.fHasData == 1)
            {
                rd.pLastSnapshot = new ResultImage()
                {
                    dw64TimeMS = pLastSnapshot.dw64TimeMS,
                    dwDataLen = pLastSnapshot.dwDataLen,
                    wHeight = pLastSnapshot.wHeight,
                    wWidth = pLastSnapshot.wWidth,
                    wImgType = pLastSnapshot.wImgType,
                };
                rd.pLastSnapshot.pbData = new byte[pLastSnapshot.dwDataLen];
                Marshal.Copy(pLastSnapshot.pbData, rd.pLastSnapshot.pbData, 0, rd.pLastSnapshot.pbData.Length);
            }
            if (pBeginCapture.fHasData == 1)
            {
                rd.pBeginCapture = new ResultImage()
                {
                    dw64TimeMS = pBeginCapture.dw64TimeMS,
                    dwDataLen = pBeginCapture.dwDataLen,
                    wHeight = pBeginCapture.wHeight,
                    wWidth = pBeginCapture.wWidth,
                    wImgType = pBeginCapture.wImgType,
                };
                rd.pBeginCapture.pbData = new byte[pBeginCapture.dwDataLen];
                Marshal.Copy(pBeginCapture.pbData, rd.pBeginCapture.pbData, 0, rd.pBeginCapture.pbData.Length);
            }
            if (pBestCapture.fHasData == 1)
            {
                rd.pBestCapture = new ResultImage()
                {
                    dw64TimeMS = pBestCapture.dw64TimeMS,
                    dwDataLen = pBestCapture.dwDataLen,
                    wHeight = pBestCapture.wHeight,
                    wWidth = pBestCapture.wWidth,
                    wImgType = pBestCapture.wImgType,
                };
                rd.pBestCapture.pbData = new byte[pBestCapture.dwDataLen];
                Marshal.Copy(pBestCapture.pbData, rd.pBestCapture.pbData, 0, rd.pBestCapture.pbData.Length);
            }
            if (pLastCapture.fHasData == 1)
            {
                rd.pLastCapture = new ResultImage()
                {
                    dw64TimeMS = pLastCapture.dw64TimeMS,
                    dwDataLen = pLastCapture.dwDataLen,
                    wHeight = pLastCapture.wHeight,
                    wWidth = pLastCapture.wWidth,
                    wImgType = pLastCapture.wImgType,
                };
                rd.pLastCapture.pbData = new byte[pLastCapture.dwDataLen];
                Marshal.Copy(pLastCapture.pbData, rd.pLastCapture.pbData, 0, rd.pLastCapture.pbData.Length);
            }
            #endregion
            // Appending to the queue is the last step, and the callback returns 0 on every path,
            // whether the result was queued, ignored as empty or dropped as history.
            base.ResultDataQueque.Add(rd);
            return 0;
        }

        /// <summary>
        /// WebSocket专用：处理Ping结果
        /// </summary>
        private void ProcessWebSocketPingResult(string pingData)
        {
            // 更新状态消息
            this.EventMessageNotify = pingData;
        }
        /// <summary>
        /// 非境外设备：在第一个<Result>的第一个子节点位置插入：
        /// <EncryptStatus value="[已加密或未加密]" chnname="加密状态" />
        /// </summary>
        /// <param name="originalXml">原始 XML 字符串</param>
        /// <returns>修改后的 XML 字符串</returns>
        public string AddEncryptStatusNode(string originalXml)
        {
            try
            {
                // XDocument.Parse throws on empty or malformed input, which sends control to the
                // catch block below.
                XDocument doc = XDocument.Parse(originalXml);

                // 找到第一个 Result 元素：doc.Descendants("Result") 可以取到所有 Result
                XElement firstResult = doc.Descendants("Result").FirstOrDefault();
                // Only the first Result element in document order gets the node, and only when
                // isOverseas is false; for overseas devices the XML is parsed and re-serialized
                // without new content.
                if (firstResult != null && !isOverseas)
                {
                    // 构造要插入的子元素
                    var encryptElem = new XElement("EncryptStatus",
                        new XAttribute("value", IsEncryptEnable ? "已加密" : "未加密"),
                        new XAttribute("chnname", "加密状态")
                    );

                    // 将该子元素加到 Result 的第一个位置
                    firstResult.AddFirst(encryptElem);
                }

                // 保存时带上原始声明
                string declaration = doc.Declaration?.ToString();
                // doc.ToString() leaves out the declaration, so it is prepended by hand; when
                // there is none, the null concatenates as empty and the output starts with a line
                // break.
                return declaration + Environment.NewLine + doc.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine("XML修改失败: " + ex.Message);
                // On any failure the input comes back unchanged, so a caller always receives a
                // string, for example "" back for "".
                return originalXml;
            }
        }

        /// <summary>
        /// Adapts one WebSocket recognition result to the ResultData shape the SDK callback builds,
        /// so both share the queue and backlog handling. Every result here is treated as valid, so
        /// the empty-result and history checks of the SDK path do not apply.
        /// </summary>
        private void ProcessWebSocketResult(RecognitionResultData wsData, Dictionary<uint, byte[]> picDataList)
        {
            // 1. 解析WebSocket数据 → 转换为ResultData（适配SDK原有结构）
            uint resultFlag = 0xFFFF0201; // 有效识别（WS返回数据均视为有效）
            uint resultType = 0; // 默认普通触发（抓拍）
            uint carID;
            // TryParse leaves carID at 0 when DeviceID is null or not numeric.
            uint.TryParse(wsData.DeviceID, out carID);
            uint color = (uint)wsData.Color;
            string plateNo = wsData.Plate ?? "无车牌";
            // 非境外应该是8个字符，需去掉无效第1位
            if (!isOverseas && !plateNo.Contains("无车牌") && plateNo.Length > 0)
            {
                // The first character is dropped: a 9-character plate becomes 8 characters. The
                // 无车牌 placeholder and empty strings are left as they are.
                plateNo = plateNo.Substring(1);
            }

            // A null RawXml becomes an empty string, which AddEncryptStatusNode cannot parse and
            // returns unchanged.
            var pcAppendInfoStr = AddEncryptStatusNode(wsData.RawXml ?? "");

            ulong timeMS = 0;
            // WS返回时间格式为yyyy-MM-dd HH:mm:ss:fff，转换为毫秒级Unix时间戳
            string format = "yyyy-MM-dd HH:mm:ss:fff";
            // The pattern expects a colon before the milliseconds, and any other shape leaves
            // timeMS at 0. AssumeLocal reads the text as local time, so the resulting Unix
            // milliseconds depend on the machine's time zone.
            if (DateTimeOffset.TryParseExact(wsData.Time, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out var dto))
            {

                timeMS = (ulong)dto.ToUnixTimeMilliseconds();
            }
            LogToolsEx.Info2File(LOGFILE, "WS_RESULT: IP={0} CarID={1} Plate={2} Color={3} Time={4}", this.IP, carID, plateNo, color, wsData.Time);

            //队列数<50开始写文件数据库
            if (base.ResultDataQueque.Count < 50 && this.WriteRecordToMDB == false)
            {
                // These backlog steps repeat the SDK callback's, so changing thresholds in one
                // path leaves the other untouched.
                WriteRecordToMDB = true;
                LogToolsEx.Error2File(LOGFILE, "结果数据队列数量<50,恢复写数据库！");
            }
            //当结果队列达到100，停止写数据库，通知队列处理线程重新启动：有异常数据且出现结果数据堆积时会发生
            if (base.ResultDataQueque.Count == 100)
            {
                //处理将未处理掉的数据处理
                base.StopResultProcessThread(true);
                //复制为新Access MDB文件
                try
                {
                    if (this.m_PlateDB != null)
                    {
                        this.m_PlateDB.Dispose();
                        this.m_PlateDB = null;
                    }
                }
                catch
                {

                }
                base.StartResultProcessThread(this);//开启识别数据处理线程
                System.Threading.Thread.Sleep(300);
                WriteRecordToMDB = false;
                LogToolsEx.Error2File(LOGFILE, "结果数据队列数量>100,停止写数据库，重新启动数据处理线程,复制新Access MDB文件！");
            }
            if (Process.GetCurrentProcess().WorkingSet64 > 800 * 1024 * 1024) //当写数据库的速度比处理结果数据输入的速度慢时，导致结果数据处理队列堆积巨大且无法清空，使得进程内存使用率持续上升，最后达到500MB被系统关闭
            {
                WriteRecordToMDB = false;
                LogToolsEx.Error2File(LOGFILE, "【{0}】进程内存使用>800M,停止写数据库,CarID={1} 队列长度={2}", IP, carID, base.ResultDataQueque.Count);
            }
            if (this.m_PlateDB == null)
            {
                //创建对象
                try
                {
                    this.m_PlateDB = new DBAccess.DeviceResultDB(this.PlateDataFile.FilePath, this.IP, false, this.WriteRecordToMDB == false);
                }
                catch
                {
                    this.m_PlateDB = null;
                }
            }

            // 2. 构建ResultData（复用原有数据结构）
            this.m_RecordIndex++;
            // nColor is filled only on this path. Images are mapped by key: 0 and 1 to the
            // snapshots, 2 to 4 to the captures, 5 to the plate image and 6 to its binarized form.
            // A missing key leaves its field null.
            var rd = new ResultData()
            {
                dwResultFlag = resultFlag,
                dwResultType = resultType,
                dwCarID = carID,
                CardNo = this.m_RecordIndex, // 记录序号
                pcPlateNo = plateNo,         // 车牌号
                pcAppendInfo = pcAppendInfoStr,             // 原始XML作为附加信息
                dw64TimeMS = timeMS,
                nColor = color
            };

            // 3. 图片数据转换：将图片字节数据转为SDK原有的ResultImage结构
            Func<byte[], ResultImage> createResultImage = (bytes) =>
            {
                // Missing or empty bytes give null, so the field stays null. Width and height are
                // recorded as 0 and every image is typed 1, because only raw bytes are available
                // here.
                if (bytes == null || bytes.Length == 0) return null;
                // pbData refers to the caller's array itself, so later changes to that array show
                // in the queued record.
                return new ResultImage
                {
                    dw64TimeMS = timeMS, // 复用识别结果时间戳
                    dwDataLen = (uint)bytes.Length,
                    pbData = bytes,
                    wWidth = 0,   // 图片宽度（可选，如需精准可通过位图解析）
                    wHeight = 0,  // 图片高度（可选，如需精准可通过位图解析）
                    wImgType = 1, // 图片类型：1=普通jpg
                    bmpData = null // 非BMP格式，无需填充BMP编码数据
                };
            };

            // 4. 按索引映射到ResultData的对应图片字段（复用原有pXXX字段名）
            // 最佳抓拍（index=0）
            if (picDataList.ContainsKey(0))
                rd.pBestSnapshot = createResultImage(picDataList[0]);
            // 最新抓拍（index=1）
            if (picDataList.ContainsKey(1))
                rd.pLastSnapshot = createResultImage(picDataList[1]);
            // 触发抓拍（index=2）
            if (picDataList.ContainsKey(2))
                rd.pBeginCapture = createResultImage(picDataList[2]);
            // 最佳抓拍（index=3）
            if (picDataList.ContainsKey(3))
                rd.pBestCapture = createResultImage(picDataList[3]);
            // 最后抓拍（index=4）
            if (picDataList.ContainsKey(4))
                rd.pLastCapture = createResultImage(picDataList[4]);
            // 触发字符（index=5，车牌小图）
            if (picDataList.ContainsKey(5))
                rd.pPlate = createResultImage(picDataList[5]);
            // 触发字符二值化（index=6）
            if (picDataList.ContainsKey(6))
                rd.pPlateBin = createResultImage(picDataList[6]);

            // 5. 加入原有结果队列（复用SeltedexDevice的队列处理逻辑）
            ResultDataQueque.Add(rd);
        }

        /// <summary>
        /// 视频数据回调函数（H264格式）
        /// </summary>
        /// <param name="dwVideoFlag"></param>
        /// <param name="dwVideoType"></param>
        /// <param name="dwWidth"></param>
        /// <param name="dwHeight"></param>
        /// <param name="pbVideoData"></param>
        /// <param name="dwVideoDataLen"></param>
        /// <param name="dw64TimeMS"></param>
        /// <returns></returns>
        private int FUNCTION_CALLBACK_H264_EX(IntPtr pUserData, uint dwVideoFlag, VIDEOTYPE dwVideoType, uint dwWidth, uint dwHeight, ulong dw64TimeMS, IntPtr pbVideoData, uint dwVideoDataLen, string szVideoExtInfo)
        {
            return 0;
        }

        /// <summary>
        /// Counts frames of the two JPEG types for the frame-rate display without reading the image
        /// data. Interlocked.Increment is used because the timer reads and resets the same counter
        /// from another thread.
        /// </summary>
        private int FUNCTION_CALLBACK_JPEG_EX(IntPtr pUserData, uint dwVideoFlag, IMAGETYPE dwImageType, uint dwWidth, uint dwHeight, ulong dw64TimeMS, IntPtr pbImageData, uint dwImageDataLen, string szImageExtInfo)
        {
            if (dwImageType == IMAGETYPE.TYPE_JPEG_NORMAL || dwImageType == IMAGETYPE.TYPE_JPEG_LPR)
            {
                //测试MJPEG流帧率
                System.Threading.Interlocked.Increment(ref this.m_MJPEGframecount);
            }
            return 0;
        }
        /// <summary>
        /// MJPEG帧率显示定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MJPEGFPS_Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // While the video is not shown, frames keep counting without a reset, so the first
            // tick after showing starts reports every frame counted since the last reset.
            if (this.IsShowMJPEGVideo)
            {
                // MJPEGFPS becomes the number of frames counted since the last tick. It is a
                // per-second rate only if the timer interval is one second.
                // 读数与清零一步完成，设备线程在两者之间的计数不丢
                this.MJPEGFPS = System.Threading.Interlocked.Exchange(ref this.m_MJPEGframecount, 0);
            }
        }
    }
}
