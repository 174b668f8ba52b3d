/*
 * Turns each queued plate-recognition result from the device into a saved record, and polls the
 * device's connection state. ProcessResultData handles one queued result per call: it fills a row
 * in the temporary plate table from the result and its appended XML, publishes the result for
 * display, and checks free disk space. It then saves the plate info and every attached image
 * through PlateDataFile, optionally draws the plate box into saved snapshots, and commits the row
 * to the database. RealTimeUpdates runs at most once per five seconds. It restarts video or JPEG
 * saving when those streams drop, restarts the result worker when the queue backs up, and sets
 * IsOnline and Status. Both methods share the queue, while ProcessResultData uses the
 * m_tmpPlateResult field as scratch space that it clears before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using System.Data;
using System.IO;
using System.Drawing;

using Seltedex.DeviceSDK;
using Seltedex.SmartDevice;

using System.Windows;
using System.Net.Sockets;
using DeviceConfigTool.CommonUtilityTool;

namespace DeviceConfigTool.SmartDevice
{
    //车牌结果类型设备
    partial class ParkingDevice : SeltedexDevice
    {
        /// <summary>
        /// Handles one queued result per call and returns nothing; every outcome is reported
        /// through fields, notify properties and the log. The steps run in this order: build the
        /// row, parse the XML, publish for display, check disk space, save the plate info, save the
        /// images, end the record, write to the database, and notify that the save is done.
        /// </summary>
        protected override void ProcessResultData(SeltedexDevice Device)
        {
            // An empty queue ends the call at once, and so does a null item taken from it.
            if (ResultDataQueque.Count == 0)
            {
                return;
            }
            // Take removes the item, so from here the result belongs to this call; both the
            // low-disk path and the normal path dispose it.
            var tempResultData = ResultDataQueque.Take();
            if (tempResultData == null)
            {
                return;
            }
            // Device time in milliseconds becomes AddDate, the timestamp passed to every save call
            // and to EndPlateRecord for this result.
            DateTime tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.dw64TimeMS);
            // Stays "Plate" unless the XML carries a PlateName; whichever value it ends with is
            // what NewPlateResultSaveNotify receives at the end.
            string strDataFileType = "Plate";
            // The row joins the table before any field is set, so the low-disk path further down
            // has to remove it again.
            m_tmpPlateResult = m_TempPlateTable.NewPlateResultRow();
            m_TempPlateTable.AddPlateResultRow(m_tmpPlateResult);
            m_tmpPlateResult.CardID = (int)tempResultData.dwCarID;
            // A null IDValue gives device ID 0.
            m_tmpPlateResult.DeviceID = IDValue.GetValueOrDefault();
            m_tmpPlateResult.AddDate = tmpDate;
            m_tmpPlateResult.Attach = tempResultData.pcAppendInfo;
            // 附加信息里没有车牌节点或解析失败时用结果自带的车牌号，保存图片时要读车牌名
            m_tmpPlateResult.PlateName = tempResultData.pcPlateNo;

            //实时，历史，事件
            RESULTTYPE resultType = (RESULTTYPE)tempResultData.dwResultType;
            // Set before the switch so that any result type not listed below keeps the normal
            // label, which the default branch leaves untouched.
            m_tmpPlateResult.ResultType = "实时";
            switch (resultType)
            {
                case RESULTTYPE.TYPE_NORMAL_PLATE:
                    {
                        m_tmpPlateResult.ResultType = "实时";
                        break;
                    }
                // This label matters later: every save call passes a flag that is true only when
                // ResultType equals it.
                case RESULTTYPE.TYPE_HISTORY_PLATE:
                    {
                        m_tmpPlateResult.ResultType = "历史";
                        break;
                    }
                case RESULTTYPE.TYPE_EVENT:
                    {
                        m_tmpPlateResult.ResultType = "事件";
                        break;
                    }
                case RESULTTYPE.TYPE_INLEFT:
                    {
                        m_tmpPlateResult.ResultType = "到达离开";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Scratch values shared by all the cases below; each numeric field is written only
            // when its TryParse succeeds, so a failed parse leaves that column null.
            int tempInteger;
            double tempDouble;
            DateTime tempTime;
            string timeStr;
            // Declared outside the try because the image blocks below read ResultExtInfo from the
            // same document again.
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                // The first Trim removes whitespace; the second removes '\0' characters, since new
                // char[1] holds one default char, so a NUL-terminated buffer can be loaded as XML.
                doc.LoadXml(tempResultData.pcAppendInfo.Trim().Trim(new char[1]));
                // Only children of HvcResultDoc/ResultSet/Result are read; if that node is absent
                // this throws, the catch logs it, and the row keeps only the fields set
                // before parsing.
                var listResult = doc.SelectSingleNode("//HvcResultDoc//ResultSet//Result").ChildNodes;
                // Children are matched by element name only; unknown names are ignored, and a
                // repeated name overwrites the earlier value.
                foreach (System.Xml.XmlNode item in listResult)
                {
                    switch (item.Name)
                    {
                        case "CarArriveTime":
                            timeStr = item.Attributes["value"].Value;
                            // A value whose time ends with milliseconds, such as "10:20:30:500",
                            // splits into 4 parts and is cut at the last colon to "10:20:30" so
                            // DateTime.TryParse accepts it; if parsing still fails, CarArriveTime
                            // stays unset.
                            if (timeStr.Split(':').Length == 4)
                            {
                                timeStr = timeStr.Substring(0, timeStr.LastIndexOf(':'));
                            }
                            if (DateTime.TryParse(timeStr, out tempTime))
                            {
                                m_tmpPlateResult.CarArriveTime = tempTime;
                            }
                            break;
                        // Reads the element text rather than a value attribute; it replaces the
                        // plate number taken from pcPlateNo, and it is the name used for all image
                        // saves below.
                        case "PlateName":
                            m_tmpPlateResult.PlateName = item.InnerText;
                            strDataFileType = m_tmpPlateResult.PlateName;
                            break;
                        // Color is numeric; when present it is copied back into the result's
                        // nColor before display.
                        case "Color":
                            if (int.TryParse(item.Attributes["value"].Value, out tempInteger))
                            {
                                m_tmpPlateResult.Color = tempInteger;
                            }
                            break;
                        // The literal "NULL" is shown as "--"; CarType, StreetName, FrameName and
                        // PlateLightType follow the same rule.
                        case "ReverseRun":
                            m_tmpPlateResult.ReverseRun = item.Attributes["value"].Value == "NULL" ? "--" : item.Attributes["value"].Value;
                            break;
                        case "Confidence":
                            if (double.TryParse(item.Attributes["value"].Value, out tempDouble))
                            {
                                m_tmpPlateResult.Confidence = tempDouble;
                            }
                            break;
                        case "FirstCharConf":
                            if (double.TryParse(item.Attributes["value"].Value, out tempDouble))
                            {
                                m_tmpPlateResult.FirstCharConf = tempDouble;
                            }
                            break;
                        case "PlateLight":
                            if (int.TryParse(item.Attributes["value"].Value, out tempInteger))
                            {
                                m_tmpPlateResult.PlateLight = tempInteger;
                            }
                            break;
                        case "PlateVariance":
                            if (int.TryParse(item.Attributes["value"].Value, out tempInteger))
                            {
                                m_tmpPlateResult.PlateVariance = tempInteger;
                            }
                            break;
                        case "CarType":
                            m_tmpPlateResult.CarType = item.Attributes["value"].Value == "NULL" ? "--" : item.Attributes["value"].Value;
                            break;
                        case "StreetName":
                            m_tmpPlateResult.StreetName = item.Attributes["value"].Value == "NULL" ? "--" : item.Attributes["value"].Value;
                            break;
                        case "FrameName":
                            m_tmpPlateResult.FrameName = item.Attributes["value"].Value == "NULL" ? "--" : item.Attributes["value"].Value;
                            break;
                        case "PlateLightType":
                            m_tmpPlateResult.PlateLightType = item.Attributes["value"].Value == "NULL" ? "--" : item.Attributes["value"].Value;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A child that lacks a value attribute also ends up here, and the children after
                // it are not read; processing continues with whatever fields were already set.
                LogToolsEx.Error2File(LOGFILE, "ProcessResultData 附加信息解析失败:CarID={0} Exception={1}", tempResultData.dwCarID, ex);
            }
            
            //显示实时识别
            tempResultData.nColor = (uint)(m_tmpPlateResult.IsColorNull() ? 0 : m_tmpPlateResult.Color);
            // Display happens before the disk check, so a result dropped for lack of space is
            // still shown live.
            NewPlateResult = tempResultData;//显示结果时,恢复默认颜色，违章结果时再显示背景色

            //检查保存位置的磁盘剩余空间
            long FreeBytesAvailable = 0, TotalNumberOfBytes = 0, TotalNumberOfFreeBytes = 0;
            // Free space is measured on the drive root taken from the path; for
            // example "D:\\Result" is checked as "D:\\". A path without a root leaves the free space
            // at 0, which counts as full below.
            if (!string.IsNullOrEmpty(ResultSavePath) && Path.IsPathRooted(ResultSavePath))
            {
                string DirString = Path.GetPathRoot(ResultSavePath);
                // A root that does not exist, such as an unmapped drive letter, keeps free space
                // at 0.
                if (!Directory.Exists(DirString))
                {
                    FreeBytesAvailable = 0;
                }
                else
                {
                    // Only FreeBytesAvailable is used; the two totals are filled but not read
                    // here.
                    WindowsApi.GetDiskFreeSpaceEx(DirString, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes);
                }
            }
            // Integer division gives whole megabytes; for example 209,715,200 bytes is exactly 200
            // MB and is treated as full, as is 0.
            if (FreeBytesAvailable / 1024 / 1024 <= 200)
            {
                //小于 200M
                tempResultData.Dispose();
                tempResultData = null;
                if (m_tmpPlateResult.RowState != System.Data.DataRowState.Detached && m_tmpPlateResult.Table == m_TempPlateTable)
                {
                    m_TempPlateTable.RemovePlateResultRow(m_tmpPlateResult);
                }
                m_tmpPlateResult = null;

                // The same message goes to all three notify properties, and the log line records
                // how many results are still waiting in the queue.
                NotifyResult = string.Format("【{0}】存储空间不足，停止保存识别数据!", IP);
                PlateResultNotify = NotifyResult;
                StorageResultNotify = NotifyResult;
                LogToolsEx.Error2File(LOGFILE, "【{0}】存储空间不足，停止保存识别数据 队列长度={1}!", IP, ResultDataQueque.Count);

                return;
            }


            //查找自定义
            var customData = Keys.FirstOrDefault(r => r.Path == "HvDsp//Identify//StreetName");
            string customStr = customData == null ? "" : customData.Value;

            // Uses the raw pcPlateNo and its first character, unlike the image saves, which use
            // the possibly XML-replaced PlateName; VideoScaleSpeed and PeccancyReason fall back to
            // 0 and "" when their columns are null.
            PlateDataFile.SavePlateInfo(tempResultData.dwCarID,
                tempResultData.pcPlateNo,
                tempResultData.pcAppendInfo,
                m_tmpPlateResult.AddDate,
                tempResultData.pcPlateNo.Substring(0, 1),
                m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                IP,
                DeviceName,
                customStr,
                m_tmpPlateResult.ResultType,
                m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                m_tmpPlateResult.ResultType == "历史"
                    );

            // Each image block follows the same pattern: convert that image's own timestamp, save
            // the bytes under AddDate, store the returned path and time in the row, then drop the
            // byte buffer and the image reference.
            if (tempResultData.pPlate != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pPlate.dw64TimeMS);
                // The small plate image is the only one whose width and height are passed along
                // with the bytes.
                string strSaveResultFileResult = PlateDataFile.SaveSmallImage(tempResultData.dwCarID,
                    tempResultData.pPlate.pbData,
                    tempResultData.pPlate.pbData.Length,
                    m_tmpPlateResult.AddDate,
                    tempResultData.pPlate.wWidth,
                    tempResultData.pPlate.wHeight,
                    m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                    m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                    m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                    m_tmpPlateResult.ResultType == "历史"
                  );
                // Clearing both references means the result no longer holds the image bytes before
                // it is disposed further down.
                tempResultData.pPlate.pbData = null;
                tempResultData.pPlate = null;
                m_tmpPlateResult.SmallBitmap = strSaveResultFileResult;
                m_tmpPlateResult.SmallBitmapTime = tmpDate;
            }
            // The binary plate image is saved like the small image, but without dimensions.
            if (tempResultData.pPlateBin != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pPlateBin.dw64TimeMS);
                string strSaveResultFileResult = PlateDataFile.SaveBinImage(tempResultData.dwCarID,
                     tempResultData.pPlateBin.pbData,
                     tempResultData.pPlateBin.pbData.Length,
                     m_tmpPlateResult.AddDate,
                     m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                     m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                     m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                     m_tmpPlateResult.ResultType == "历史"
                 );
                tempResultData.pPlateBin.pbData = null;
                tempResultData.pPlateBin = null;
                m_tmpPlateResult.BinImage = strSaveResultFileResult;
                m_tmpPlateResult.BinImageTime = tmpDate;
            }
            // The four big images differ only in their BIGIMAGEKIND and in the index used to find
            // their plate box.
            if (tempResultData.pBestSnapshot != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pBestSnapshot.dw64TimeMS);
                string strSaveResultFileResult = PlateDataFile.SaveBigImage(tempResultData.dwCarID,
                    tempResultData.pBestSnapshot.pbData,
                    tempResultData.pBestSnapshot.pbData.Length,
                    m_tmpPlateResult.AddDate,
                   BIGIMAGEKIND.BIGIMG_BEST_SNAPSHOT,
                     m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                     m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                     m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                     m_tmpPlateResult.ResultType == "历史"
                );
                //准备做图像医分析
                if (DrawPlatRectInImage && strSaveResultFileResult != null)
                {
                    // The box is found under ResultExtInfo in a child named "Image" plus an index,
                    // where index 0 belongs to this best snapshot; the rectangle stays empty if no
                    // such child is found.
                    Rectangle rect = new System.Drawing.Rectangle(0, 0, 0, 0);
                    var extInfoElement = doc.DocumentElement.SelectSingleNode("ResultExtInfo");
                    if (extInfoElement != null)
                    {
                        foreach (System.Xml.XmlNode child in extInfoElement.ChildNodes)
                        {
                            if (child.Name.Contains("Image"))
                            {
                                int PlatePosLeft = -1;
                                int PlatePosTop = -1;
                                int PlatePosRight = -1;
                                int PlatePosBottom = -1;

                                // Attributes hold percentages of the image size; Right and Bottom
                                // are edges, so width is Right minus Left and height is Bottom
                                // minus Top.
                                int.TryParse(child.Attributes["PlatePosLeft"].Value.Trim(), out PlatePosLeft);
                                int.TryParse(child.Attributes["PlatePosTop"].Value.Trim(), out PlatePosTop);
                                int.TryParse(child.Attributes["PlatePosRight"].Value.Trim(), out PlatePosRight);
                                int.TryParse(child.Attributes["PlatePosBottom"].Value.Trim(), out PlatePosBottom);

                                // The box is used only when none of the four values is -1.
                                if (PlatePosLeft != -1 && PlatePosTop != -1 && PlatePosRight != -1 && PlatePosBottom != -1)
                                {
                                    int tmpInteger = 0;
                                    // The text after "Image" must parse as an integer; a name such
                                    // as "Image0" gives 0, and the loop stops at the first match.
                                    if (int.TryParse(child.Name.Substring("Image".Length, child.Name.Length - "Image".Length), out tmpInteger))
                                    {
                                        if (tmpInteger == 0)
                                        {
                                            //得到百分比
                                            rect = new Rectangle(PlatePosLeft, PlatePosTop, PlatePosRight - PlatePosLeft, PlatePosBottom - PlatePosTop);
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Worked example: Left 40, Top 60, Right 55, Bottom 66 gives a rectangle of
                    // (40,60,15,6); on a 1600x1200 image that scales to (640,720,240,72) in pixels
                    // before it is drawn into the saved JPEG.
                    if (rect.Width != 0 && rect.Height != 0)
                    {
                        rect = new Rectangle((int)((double)rect.X * tempResultData.pBestSnapshot.wWidth / 100), (int)((double)rect.Y * tempResultData.pBestSnapshot.wHeight / 100), (int)((double)rect.Width * tempResultData.pBestSnapshot.wWidth / 100), (int)((double)rect.Height * tempResultData.pBestSnapshot.wHeight / 100));
                        WindowsApi.DrawRectInJpeg(strSaveResultFileResult, rect);
                    }
                }
                // The buffer is released only after drawing, since drawing works on the saved file
                // rather than on these bytes.
                tempResultData.pBestSnapshot.pbData = null;
                tempResultData.pBestSnapshot = null;
                m_tmpPlateResult.BestSnapshot = strSaveResultFileResult;
                m_tmpPlateResult.BestSnapshotTime = tmpDate;
            }
            if (tempResultData.pLastSnapshot != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pLastSnapshot.dw64TimeMS);
                string strSaveResultFileResult = PlateDataFile.SaveBigImage(tempResultData.dwCarID,
                    tempResultData.pLastSnapshot.pbData,
                     tempResultData.pLastSnapshot.pbData.Length,
                     m_tmpPlateResult.AddDate,
                     BIGIMAGEKIND.BIGIMG_LAST_SNAPSHOT,
                    m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                    m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                     m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                    m_tmpPlateResult.ResultType == "历史"
                );
                //准备做图像医分析
                if (DrawPlatRectInImage && strSaveResultFileResult != null)
                {
                    // The same box search as for the best snapshot, but here index 1 selects the
                    // last snapshot's box.
                    Rectangle rect = new Rectangle(0, 0, 0, 0);
                    var extInfoElement = doc.DocumentElement.SelectSingleNode("ResultExtInfo");
                    if (extInfoElement != null)
                    {
                        foreach (System.Xml.XmlNode child in extInfoElement.ChildNodes)
                        {
                            if (child.Name.Contains("Image"))
                            {
                                int PlatePosLeft = -1;
                                int PlatePosTop = -1;
                                int PlatePosRight = -1;
                                int PlatePosBottom = -1;

                                int.TryParse(child.Attributes["PlatePosLeft"].Value.Trim(), out PlatePosLeft);
                                int.TryParse(child.Attributes["PlatePosTop"].Value.Trim(), out PlatePosTop);
                                int.TryParse(child.Attributes["PlatePosRight"].Value.Trim(), out PlatePosRight);
                                int.TryParse(child.Attributes["PlatePosBottom"].Value.Trim(), out PlatePosBottom);

                                if (PlatePosLeft != -1 && PlatePosTop != -1 && PlatePosRight != -1 && PlatePosBottom != -1)
                                {
                                    int tmpInteger = 0;
                                    if (int.TryParse(child.Name.Substring("Image".Length, child.Name.Length - "Image".Length), out tmpInteger))
                                    {
                                        if (tmpInteger == 1)
                                        {
                                            rect = new Rectangle(PlatePosLeft, PlatePosTop, PlatePosRight - PlatePosLeft, PlatePosBottom - PlatePosTop);
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Percent-to-pixel scaling uses this image's own width and height.
                    if (rect.Width != 0 && rect.Height != 0)
                    {
                        rect = new Rectangle((int)((double)rect.X * tempResultData.pLastSnapshot.wWidth / 100), (int)((double)rect.Y * tempResultData.pLastSnapshot.wHeight / 100), (int)((double)rect.Width * tempResultData.pLastSnapshot.wWidth / 100), (int)((double)rect.Height * tempResultData.pLastSnapshot.wHeight / 100));
                        WindowsApi.DrawRectInJpeg(strSaveResultFileResult, rect);
                    }
                }
                tempResultData.pLastSnapshot.pbData = null;
                tempResultData.pLastSnapshot = null;
                m_tmpPlateResult.LastSnapshot = strSaveResultFileResult;
                m_tmpPlateResult.LastSnapshotTime = tmpDate;
            }
            if (tempResultData.pBeginCapture != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pBeginCapture.dw64TimeMS);
                string strSaveResultFileResult = PlateDataFile.SaveBigImage(tempResultData.dwCarID,
                    tempResultData.pBeginCapture.pbData,
                    tempResultData.pBeginCapture.pbData.Length,
                    m_tmpPlateResult.AddDate,
                    BIGIMAGEKIND.BIGIMG_BEGIN_CAPTURE,
                    m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                    m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                     m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                    m_tmpPlateResult.ResultType == "历史"
                );
                //准备做图像医分析
                if (DrawPlatRectInImage && strSaveResultFileResult != null)
                {
                    // Index 2 selects the begin-capture box.
                    Rectangle rect = new Rectangle(0, 0, 0, 0);
                    var extInfoElement = doc.DocumentElement.SelectSingleNode("ResultExtInfo");
                    if (extInfoElement != null)
                    {
                        foreach (System.Xml.XmlNode child in extInfoElement.ChildNodes)
                        {
                            if (child.Name.Contains("Image"))
                            {
                                int PlatePosLeft = -1;
                                int PlatePosTop = -1;
                                int PlatePosRight = -1;
                                int PlatePosBottom = -1;

                                int.TryParse(child.Attributes["PlatePosLeft"].Value.Trim(), out PlatePosLeft);
                                int.TryParse(child.Attributes["PlatePosTop"].Value.Trim(), out PlatePosTop);
                                int.TryParse(child.Attributes["PlatePosRight"].Value.Trim(), out PlatePosRight);
                                int.TryParse(child.Attributes["PlatePosBottom"].Value.Trim(), out PlatePosBottom);

                                if (PlatePosLeft != -1 && PlatePosTop != -1 && PlatePosRight != -1 && PlatePosBottom != -1)
                                {
                                    int tmpInteger = 0;
                                    if (int.TryParse(child.Name.Substring("Image".Length, child.Name.Length - "Image".Length), out tmpInteger))
                                    {
                                        if (tmpInteger == 2)
                                        {
                                            rect = new Rectangle(PlatePosLeft, PlatePosTop, PlatePosRight - PlatePosLeft, PlatePosBottom - PlatePosTop);
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Skipped when no child matched or the box has zero width or height.
                    if (rect.Width != 0 && rect.Height != 0)
                    {
                        rect = new Rectangle((int)((double)rect.X * tempResultData.pBeginCapture.wWidth / 100), (int)((double)rect.Y * tempResultData.pBeginCapture.wHeight / 100), (int)((double)rect.Width * tempResultData.pBeginCapture.wWidth / 100), (int)((double)rect.Height * tempResultData.pBeginCapture.wHeight / 100));
                        WindowsApi.DrawRectInJpeg(strSaveResultFileResult, rect);
                    }
                }
                tempResultData.pBeginCapture.pbData = null;
                tempResultData.pBeginCapture = null;
                m_tmpPlateResult.BeginCapture = strSaveResultFileResult;
                m_tmpPlateResult.BeginCaptureTime = tmpDate;
            }
            if (tempResultData.pBestCapture != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pBestCapture.dw64TimeMS);
                string strSaveResultFileResult = PlateDataFile.SaveBigImage(tempResultData.dwCarID,
                    tempResultData.pBestCapture.pbData,
                    tempResultData.pBestCapture.pbData.Length,
                    m_tmpPlateResult.AddDate,
                    BIGIMAGEKIND.BIGIMG_BEST_CAPTURE,
                   m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                    m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                     m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                    m_tmpPlateResult.ResultType == "历史"
                );
                //准备做图像医分析
                if (DrawPlatRectInImage && strSaveResultFileResult != null)
                {
                    // Index 3 selects the best-capture box.
                    Rectangle rect = new Rectangle(0, 0, 0, 0);
                    var extInfoElement = doc.DocumentElement.SelectSingleNode("ResultExtInfo");
                    if (extInfoElement != null)
                    {
                        foreach (System.Xml.XmlNode child in extInfoElement.ChildNodes)
                        {
                            if (child.Name.Contains("Image"))
                            {
                                int PlatePosLeft = -1;
                                int PlatePosTop = -1;
                                int PlatePosRight = -1;
                                int PlatePosBottom = -1;

                                int.TryParse(child.Attributes["PlatePosLeft"].Value.Trim(), out PlatePosLeft);
                                int.TryParse(child.Attributes["PlatePosTop"].Value.Trim(), out PlatePosTop);
                                int.TryParse(child.Attributes["PlatePosRight"].Value.Trim(), out PlatePosRight);
                                int.TryParse(child.Attributes["PlatePosBottom"].Value.Trim(), out PlatePosBottom);

                                if (PlatePosLeft != -1 && PlatePosTop != -1 && PlatePosRight != -1 && PlatePosBottom != -1)
                                {
                                    int tmpInteger = 0;
                                    if (int.TryParse(child.Name.Substring("Image".Length, child.Name.Length - "Image".Length), out tmpInteger))
                                    {
                                        if (tmpInteger == 3)
                                        {
                                            rect = new Rectangle(PlatePosLeft, PlatePosTop, PlatePosRight - PlatePosLeft, PlatePosBottom - PlatePosTop);
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Scaling uses the best-capture image's dimensions.
                    if (rect.Width != 0 && rect.Height != 0)
                    {
                        rect = new Rectangle((int)((double)rect.X * tempResultData.pBestCapture.wWidth / 100), (int)((double)rect.Y * tempResultData.pBestCapture.wHeight / 100), (int)((double)rect.Width * tempResultData.pBestCapture.wWidth / 100), (int)((double)rect.Height * tempResultData.pBestCapture.wHeight / 100));
                        WindowsApi.DrawRectInJpeg(strSaveResultFileResult, rect);
                    }
                }
                tempResultData.pBestCapture.pbData = null;
                tempResultData.pBestCapture = null;
                m_tmpPlateResult.BestCapture = strSaveResultFileResult;
                m_tmpPlateResult.BestCaptureTime = tmpDate;
            }
            if (tempResultData.pLastCapture != null)
            {
                tmpDate = WindowsApi.ConvertLongToDateTime((long)tempResultData.pLastCapture.dw64TimeMS);
                string strSaveResultFileResult = PlateDataFile.SaveBigImage(tempResultData.dwCarID,
                    tempResultData.pLastCapture.pbData,
                    tempResultData.pLastCapture.pbData.Length,
                    m_tmpPlateResult.AddDate,
                    BIGIMAGEKIND.BIGIMG_LAST_CAPTURE,
                    m_tmpPlateResult.PlateName.Substring(0, 1),
                    m_tmpPlateResult.PlateName,
                     m_tmpPlateResult.IsVideoScaleSpeedNull() ? 0 : m_tmpPlateResult.VideoScaleSpeed,
                    IP,
                    DeviceName,
                    customStr,
                     m_tmpPlateResult.IsPeccancyReasonNull() ? "" : m_tmpPlateResult.PeccancyReason,
                    m_tmpPlateResult.ResultType == "历史"
                );
                //准备做图像医分析
                if (DrawPlatRectInImage && strSaveResultFileResult != null)
                {
                    // Index 4 selects the last-capture box.
                    Rectangle rect = new Rectangle(0, 0, 0, 0);
                    var extInfoElement = doc.DocumentElement.SelectSingleNode("ResultExtInfo");
                    if (extInfoElement != null)
                    {
                        foreach (System.Xml.XmlNode child in extInfoElement.ChildNodes)
                        {
                            if (child.Name.Contains("Image"))
                            {
                                int PlatePosLeft = -1;
                                int PlatePosTop = -1;
                                int PlatePosRight = -1;
                                int PlatePosBottom = -1;

                                int.TryParse(child.Attributes["PlatePosLeft"].Value.Trim(), out PlatePosLeft);
                                int.TryParse(child.Attributes["PlatePosTop"].Value.Trim(), out PlatePosTop);
                                int.TryParse(child.Attributes["PlatePosRight"].Value.Trim(), out PlatePosRight);
                                int.TryParse(child.Attributes["PlatePosBottom"].Value.Trim(), out PlatePosBottom);

                                if (PlatePosLeft != -1 && PlatePosTop != -1 && PlatePosRight != -1 && PlatePosBottom != -1)
                                {
                                    int tmpInteger = 0;
                                    if (int.TryParse(child.Name.Substring("Image".Length, child.Name.Length - "Image".Length), out tmpInteger))
                                    {
                                        if (tmpInteger == 4)
                                        {
                                            rect = new Rectangle(PlatePosLeft, PlatePosTop, PlatePosRight - PlatePosLeft, PlatePosBottom - PlatePosTop);
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    // Scaling uses the last-capture image's dimensions.
                    if (rect.Width != 0 && rect.Height != 0)
                    {
                        rect = new Rectangle((int)((double)rect.X * tempResultData.pLastCapture.wWidth / 100), (int)((double)rect.Y * tempResultData.pLastCapture.wHeight / 100), (int)((double)rect.Width * tempResultData.pLastCapture.wWidth / 100), (int)((double)rect.Height * tempResultData.pLastCapture.wHeight / 100));
                        WindowsApi.DrawRectInJpeg(strSaveResultFileResult, rect);
                    }
                }
                tempResultData.pLastCapture.pbData = null;
                tempResultData.pLastCapture = null;
                m_tmpPlateResult.LastCapture = strSaveResultFileResult;
                m_tmpPlateResult.LastCaptureTime = tmpDate;
            }

            // Called with the same AddDate as SavePlateInfo, after every image for this result has
            // been saved.
            PlateDataFile.EndPlateRecord(m_tmpPlateResult.AddDate);
            tempResultData.Dispose();
            tempResultData = null;
            if (WriteRecordToMDB)
            {
                try
                {
                    // The database object is created on first use; later results only point it at
                    // the current PlateDataFile.FilePath, which can differ from one result to the
                    // next.
                    if (m_PlateDB == null)
                    {
                        m_PlateDB = new DBAccess.DeviceResultDB(PlateDataFile.FilePath, IP, true, false);
                    }
                    else
                    {
                        m_PlateDB.MDBFilePath = PlateDataFile.FilePath;
                    }
                    // The row is passed by ref. A failure is only logged, so the files saved above
                    // remain even when the database write fails.
                    m_PlateDB.CommitNewPlate(ref m_tmpPlateResult, false);
                }
                catch (Exception ex)
                {
                    LogToolsEx.Error2File(LOGFILE, "FUNCTION_CALLBACK_RESULT CommitNewPlate Fail:DeviceID={0} PlateName={1} CarTime={2} Exception={3}", m_tmpPlateResult.DeviceID, m_tmpPlateResult.PlateName, m_tmpPlateResult.AddDate, ex);
                }
            }
            doc = null;
            // Clearing the shared row leaves the next call to start fresh.
            m_tmpPlateResult = null;
            // Sent last, after all files and the database write, with the XML plate name or
            // "Plate".
            NewPlateResultSaveNotify = strDataFileType;
        }

        /// <summary>
        /// Returns true only when a refresh ran to completion. It returns false when the device has
        /// no handle, when less than five seconds have passed, or when an exception occurred; only
        /// in the exception case does dcCommand carry a message.
        /// </summary>
        protected override bool RealTimeUpdates(SeltedexDevice Device, out DeviceCommand dcCommand)
        {
            dcCommand = null;

            // The handle is checked on the passed device, and the save start/stop calls go to that
            // device, while the status queries use this instance's handle.
            ParkingDevice TempConnDevice = Device as ParkingDevice;
            if (TempConnDevice.m_DeviceHandle == IntPtr.Zero)
            {
                return false;
            }
            // Math.Abs also counts a backward clock jump: if UpdateCameraStatusTime lies 10 s
            // ahead of now, the difference is -10, its absolute value 10 exceeds 5, and the
            // refresh runs.
            if ((Math.Abs((DateTime.Now - UpdateCameraStatusTime).TotalSeconds) > 5) && m_DeviceHandle != IntPtr.Zero)
            {
                // The time is stamped before the try, so a refresh that throws still waits five
                // seconds before the next attempt.
                UpdateCameraStatusTime = DateTime.Now;
                try
                {
                    //检查视频连接状态

                    var tmpConnStatus = ISDKDevice.GetConnStatusEx(m_DeviceHandle, CONNECTTYPE.TYPE_H264VIDEO);
                    // A null status leaves VideoStatus at its previous value.
                    if (tmpConnStatus != null)
                    {
                        VideoStatus = tmpConnStatus.Value;
                        switch (VideoStatus)
                        {
                            // When history video has finished arriving and history receiving is
                            // on, H264 saving stops; statuses not listed here trigger nothing.
                            case CONNECTSTATUS.STATUS_RECVDONE:
                                {
                                    if (RecvHistoryVideo)
                                    {
                                        TempConnDevice.StopSaveH264Video();
                                    }
                                    break;
                                }
                            // A lost or unknown video link restarts H264 saving over the
                            // configured history range, but only when H264 saving is enabled.
                            case CONNECTSTATUS.STATUS_DISCONN:
                            case CONNECTSTATUS.STATUS_UNKNOWN:
                                {
                                    if (SaveH264Value)
                                    {
                                        TempConnDevice.StartSaveH264Video(HistoryVideoFrom, HistoryVideoEnd);
                                    }
                                    break;
                                }
                        }

                    }

                    //检查图像连接状态

                    tmpConnStatus = ISDKDevice.GetConnStatusEx(m_DeviceHandle, CONNECTTYPE.TYPE_JPEGSTREAM);
                    if (tmpConnStatus != null)
                    {
                        ImageStatus = tmpConnStatus.Value;

                        // Reconnecting passes this test but is excluded inside it, so MJPEG saving
                        // restarts only for a disconnected or unknown stream.
                        if (ImageStatus == CONNECTSTATUS.STATUS_DISCONN ||
                        ImageStatus == CONNECTSTATUS.STATUS_UNKNOWN ||
                        ImageStatus == CONNECTSTATUS.STATUS_RECONN)
                        {
                            if (SaveMJPEGValue)
                            {
                                if (ImageStatus != CONNECTSTATUS.STATUS_RECONN)
                                {
                                    TempConnDevice.StartSaveMJPEGVideo();
                                }
                            }
                        }
                    }
                    //检查结果线程
                    if (ResultDataQueque.Count > 10)
                    {
                        if (m_ResultProcessWorker == null)
                        {
                            LogToolsEx.Error2File(LOGFILE, "ResultDataQueque > 10 ResultProcessThread No Alive Resume ResultProcessThread");
                            StartResultProcessThread(this);
                        }
                        else
                        {
                            if (!m_ResultProcessWorker.IsAlive)
                            {
                                LogToolsEx.Error2File(LOGFILE, "ResultDataQueque > 10 ResultProcessThread No Alive Resume ResultProcessThread");
                                StopResultProcessThread(true);
                                StartResultProcessThread(this);
                            }
                        }
                    }
                    //获取连接状态
                    ResultInfo tmpResultInfo = GetDevConnStatus();
                    // Online requires a successful query whose message contains either online
                    // marker; anything else, including a failed query, marks the device offline.
                    if (tmpResultInfo.Success && (tmpResultInfo.Message.Contains("在线") || tmpResultInfo.Message.Contains("online")))
                    {
                        IsOnline = true;
                    }
                    else
                    {
                        IsOnline = false;
                    }
                    // Starts at 1 so that a call which does not write mode cannot look like mode
                    // 0.
                    int mode = 1;
                    tmpResultInfo = GetResetMode(ref mode);
                    Console.WriteLine(string.Format("设备状态: GetResetMode mode={0}.", mode));
                    Console.WriteLine(string.Format("IsInRebootWait={0}.", IsInRebootWait));
                    Console.WriteLine(string.Format("RebootWaitUntilValue={0}.", RebootWaitUntilValue));
                    // Precedence: reboot wait first, then a successful mode 0, and otherwise the
                    // connecting state; each status is written only when it differs from the
                    // current one.
                    if (IsInRebootWait)
                    {
                        if (Status != DeviceStatus.重连)
                        {
                            Status = DeviceStatus.重连;
                        }
                    }
                    else if ((tmpResultInfo.Success && mode == 0))
                    {
                        if (Status != DeviceStatus.连接)
                        {
                            Status = DeviceStatus.连接;
                            // Record receiving starts only on the change into the connected state,
                            // and only when no websocket client exists yet.
                            if (_ws_client == null)
                            {
                                //初始化获取记录
                                StartRecvRecordResult();
                            }
                        }
                    }
                    else if (Status != DeviceStatus.连接中)
                    {
                        Status = DeviceStatus.连接中;
                    }
                    // True here means the refresh ran; it says nothing about whether the device is
                    // connected.
                    return true;
                }
                catch (Exception ex)
                {
                    // Adds the inner exception's message when there is one, and prefixes the
                    // device IP; the same text goes into both the success and fail messages of the
                    // returned command.
                    string strReturnResult = ex.Message;
                    if (ex.InnerException != null)
                    {
                        strReturnResult = strReturnResult + " " + ex.InnerException.Message;
                    }
                    
                    LogToolsEx.Error2File(LOGFILE, "RealTimeUpdates Exception={0}", ex);
                    if (dcCommand == null)
                    {
                        dcCommand = new DeviceCommand();
                    }
                    dcCommand.IsSuccess = false;
                    dcCommand.SuccessMessage = dcCommand.FailMessage = string.Format("【{0}】异常:{1}", this.IP, strReturnResult);
                    return false;
                }
            }
            else
            {
                //不需要刷新
                return false;
            }
        }
    }
}
