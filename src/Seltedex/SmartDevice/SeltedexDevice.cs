/*
 * Abstract base for a networked camera device: it keeps connection, stream, storage and status
 * properties that raise change notifications, defines command-name constants, and declares the
 * operations that subclasses implement against the device SDK. Three background loops share
 * ThreadStatus flags with their Start/Stop methods. DeviceWorker drains m_CommandQueue, polls for
 * real-time and timed updates, and reports each outcome through NotifyCMDExcuted on pool threads.
 * ProcessWorker and ProcessResultWorker repeatedly call overridable hooks. Configuration is parsed
 * from device XML into ParameterSection/ParameterKey trees by XMLToParameter, written back by
 * ParameterToXML, and exchanged with INI-style text files.
 */
using DBAccess;
using Seltedex.DeviceSDK;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Drawing;
using System.Windows;
using Seltedex;
using Newtonsoft.Json;
using DeviceConfigTool.CommonUtilityTool;
namespace Seltedex.SmartDevice
{
    /// <summary>
    /// Subclasses provide connection, streaming, command and parameter handling; this base supplies
    /// shared state, the INI and XML conversion helpers, and the worker-thread plumbing they are
    /// expected to start and stop.
    /// </summary>
    public abstract class SeltedexDevice : Seltedex.SmartDevice.NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Signature of command-completion handlers: the device that ran the command, the command
        /// itself, and whether it succeeded.
        /// </summary>
        public delegate void NotifyCMDExcute(object sender, DeviceCommand cmd, bool isSuccess);
        /// <summary>
        /// Raised through FireCMDExcuteEvent, so handlers run on ThreadPool threads rather than on
        /// the worker that processed the command, and two events raised back to back may reach
        /// handlers in either order.
        /// </summary>
        public event NotifyCMDExcute NotifyCMDExcuted;
        #region 命令

        #region 设备参数设置命令
        /// <summary>
        /// Command names are plain string constants; their values are kept exactly as written,
        /// including case, so a value must not be changed without changing every place that matches
        /// on it.
        /// </summary>
        public const string CMD_ADDMEMBER = "AddUser";
        public const string CMD_EDITMEMBER = "EditUser";
        public const string CMD_DELMEMBER = "DelUser";
        public const string CMD_SETTIME = "SetTime";
        public const string CMD_SETNAME = "SetName";
        public const string CMD_RESETDEFAULT = "RestoreDefault";
        public const string CMD_RESETFACTORY = "RestoreFactory";
        public const string CMD_SAVEPARAMETER = "SaveParameterEx";
        public const string CMD_REFRESHPARAMETER = "RefreshParameter";
        public const string CMD_RESETDEVICE = "ResetDevice";
        public const string CMD_TRIGGER_OUT1 = "SetTriggerOut1";
        public const string CMD_TRIGGER_OUT2 = "SetTriggerOut2";

        public const string CMD_UPLOADINIPARAMETER = "UploadINIParameter";
        public const string CMD_UPDATEPARAMETERFROMINI = "UpdateParameterFromINI";
        /// <summary>
        /// CMD_SETH264RESOLUTION ("H264Resolution") and CMD_SET_H264RESOLUTION
        /// ("SetH264Resolution") further down are two distinct strings and are not interchangeable.
        /// </summary>
        public const string CMD_SETH264RESOLUTION = "H264Resolution";
        public const string CMD_SETH264FPS = "H264Fps";
        public const string CMD_SETH264IFRAMEINTERVAL = "H264IFrameInterval";
        public const string CMD_SETH264BITRATECONTROL = "H264BitRateControlType";
        public const string CMD_SETH264BITRATE = "H264BitRate";

        public const string CMD_SETATTACHH264IFRAMEINTERVAL = "AttachH264IFrameInterval";
        public const string CMD_SETATTACHH264BITRATECONTROL = "AttachH264BitRateControlType";
        public const string CMD_SETATTACHH264BITRATE = "AttachH264BitRate";
        public const string CMD_JPEGCOMPRESSRATE = "JpegCompressRate";
        public const string CMD_JPEGENABLEAUTORATE = "JpegEnableAutoRate";
        public const string CMD_JPEGCOMPRESSPARAM = "JpegCompressParam";
        public const string CMD_DEBUGSTREAM = "DebugStream";
        public const string CMD_TIMESTAMPENABLE = "TimeStampEnable";
        public const string CMD_OSDENABLE = "OSDEnable";
        public const string CMD_OSDTEXT = "OSDText";
        public const string CMD_OSDFONT = "OSDFont";
        public const string CMD_OSDPOS = "OSDPos";

        public const string CMD_OSDMJPEGENABLE = "OSDMJPEGEnable";
        public const string CMD_OSDMJPEGTIME = "OSDMJPEGTime";
        public const string CMD_OSDMJPEGPLATE = "OSDMJPEGPlate";
        public const string CMD_OSDMJPEGTEXT = "OSDMJPEGText";
        public const string CMD_OSDMJPEGFONT = "OSDMJPEGFont";
        public const string CMD_OSDMJPEGPOS = "OSDMJPEGPos";

        public const string CMD_OSDH264ENABLE = "OSDH264Enable";
        public const string CMD_OSDH264TIME = "OSDH264Time";
        public const string CMD_OSDH264TEXT = "OSDH264Text";
        public const string CMD_OSDH264FONT = "OSDH264Font";
        public const string CMD_OSDH264POS = "OSDH264Pos";

        public const string CMD_OSDATTACHH264ENABLE = "OSDAttachH264Enable";
        public const string CMD_OSDATTACHH264TIME = "OSDAttachH264Time";
        public const string CMD_OSDATTACHH264TEXT = "OSDAttachH264Text";
        public const string CMD_OSDATTACHH264FONT = "OSDAttachH264Font";
        public const string CMD_OSDATTACHH264POS = "OSDAttachH264Pos";

        public const string CMD_CVBSDISPLAYMODE = "CVBSDisplayMode";
        public const string CMD_EXTERNSYNCMODE = "ExternSyncMode";
        public const string CMD_STOPMJPEGOSD = "StopMjpegOSD";

        public const string CMD_TRIGERIO = "TrigerIO";
        public const string CMD_LIGHTIO = "LightIO";
        public const string CMD_LED_PLUSEWIDTH = "LEDPluseWidth";
        public const string CMD_ALERTIO = "AlertIO";
        public const string CMD_CAPTUREIO = "CaptureIO";
        public const string CMD_F1FLASHLIGHT = "F1FlashLight";
        public const string CMD_ALMFLASHLIGHT = "AlmFlashLight";

        public const string CMD_COLORMATRIXMODE = "ColorMatrixMode";
        public const string CMD_BRIGHTNESS = "Brightness";
        public const string CMD_CONTRAST = "Contrast";
        public const string CMD_SATURATION = "Saturation";
        public const string CMD_EDGEENALBE = "EdgeEnalbe";
        public const string CMD_ENABLESHARPEN = "EnableSharpen";
        public const string CMD_SHARPNESS = "Sharpness";
        public const string CMD_BLACKWHITEMODE = "BlackWhiteMode";
        public const string CMD_COLORGRADATION = "ColorGradation";
        public const string CMD_AGCSCENE = "AGCScene";
        public const string CMD_TEMTHRESHOLD = "Temthreshold";
        public const string CMD_FILTERMODE = "FilterMode";
        public const string CMD_CTRLCPL = "CtrlCpl";

        public const string CMD_DCIRISENABLE = "DCIRISEnable";
        public const string CMD_DCIRISZOOM = "DCIRISZoom";
        public const string CMD_DCIRISHRINK = "DCIRISShrink";
        public const string CMD_AUTOTESTIMAGE = "AutoTestImage";
        public const string CMD_WDRENABLE = "WDREnable";
        public const string CMD_WDRLEVEL = "WDRLevel";
        public const string CMD_AWBENABLE = "AWBEnable";
        public const string CMD_AGCENABLE = "AGCEnable";
        public const string CMD_AGCLIGHTBASELINE = "LightBaseLine";
        public const string CMD_AGCPARAMETER = "AGCParameter";
        public const string CMD_MANUALSHUTTER = "ManualShutter";
        public const string CMD_GETCURRENTSHUTTER = "GetCurrentShutter";
        public const string CMD_MANUALGAIN = "ManualGain";
        public const string CMD_GETCURRENTGAIN = "GetCurrentGAIN";
        public const string CMD_MANUALRGB = "ManualRGB";
        public const string CMD_GETCURRENTRGB = "GetCurrentRGB";

        public const string CMD_DENOISETNFENABLE = "DeNoiseTNFEnable";
        public const string CMD_DENOISESNFENABLE = "DeNoiseSNFEnable";
        public const string CMD_DENOISEMODE = "DeNoiseMode";
        public const string CMD_DENOISELEVEL = "DeNoiseLevel";
        public const string CMD_DENOISE2DENABLE = "DeNoise2DEnable";
        public const string CMD_DENOISE2DSTRENG = "DeNoise2DStreng";
        public const string CMD_GETLOG = "GetLog";
        public const string CMD_ENABLENTP = "EnableNTP";
        public const string CMD_NTPSERVERADDR = "NTPServerAddr";
        public const string CMD_TIMEZONE = "TimeZone";
        public const string CMD_TRACERANK = "TraceRank";
        public const string CMD_SETIP = "SetIP";
        public const string CMD_TRIGGERIMAGE = "TriggerImage";
        public const string CMD_SOFTTRIGGER = "SoftTrigger";
        public const string CMD_SOFTTRIGGER_PLATE = "SoftTriggerWithPlate";
        public const string CMD_SETLUT = "SetLUT";
        public const string CMD_SETAGCZONE = "AGCZone";
        /// <summary>
        /// Unlike most values in this list, this one is all lower case, as are CMD_UPGRAD_FACEDB
        /// and the first letter of CMD_SELECTPLATEMODE.
        /// </summary>
        public const string CMD_GAMMA = "gamma";
        public const string CMD_GAMMASTRENGTH = "GammaStrength";
        #endregion

        #region 视频取流命令
        /// <summary>
        /// Names for starting and stopping the live H264, attached H264 and MJPEG streams;
        /// CMD_MJPEGRTSPBUFFERTIME is also used as a property-change name by MJPEGRtspBufferTime.
        /// </summary>
        public const string CMD_STARTH264 = "StartH264";
        public const string CMD_STOPH264 = "StopH264";
        public const string CMD_STARTATTACHH264 = "StartAttachH264";
        public const string CMD_STOPATTACHH264 = "StopAttachH264";
        public const string CMD_STARTMJPEG = "StartMJPEG";
        public const string CMD_STOPMJPEG = "StopMJPEG";
        public const string CMD_SHOWMJPEGRECT = "ShowMJPEGRect";
        public const string CMD_STOPALLCONNECTED = "StopAllConnected";
        public const string CMD_H264VIDEOOPTION = "H264VideoOption";
        public const string CMD_MJPEGRTSPBUFFERTIME = "MJPEGRtspBufferTime";
        #endregion

        #region 视频存储命令
        public const string CMD_STARTSAVEH264 = "StartSaveH264";
        public const string CMD_STOPSAVEH264 = "StopSaveH264";
        public const string CMD_STARTSAVEATTACHH264 = "StartSaveAttachH264";
        public const string CMD_STOPSAVEATTACHH264 = "StopSaveAttachH264";
        #endregion

        #region 数据接收命令
        public const string CMD_STARTRECVDATA = "StartRecvData";
        public const string CMD_STOPRECVDATA = "StopRecvData";
        public const string CMD_STARTSAVEMJPEG = "EnableSaveMJPEG";
        public const string CMD_STOPSAVEMJPEG = "DisableSaveMJPEG";
        public const string CMD_RECVDATAFINISH = "RecvDataFinish";
        public const string CMD_RECVVIDEOFINISH = "RecvVideoFinish";
        public const string CMD_ENABLERECOGVIDEO = "EnableRecogVideo";
        #endregion

        #region 欧6闸口
        public const string CMD_OCGATE = "OCGate";
        #endregion
        #region 断开/重连
        /// <summary>
        /// Connection-state names, kept with the command constants so they travel in the same
        /// string form as other commands.
        /// </summary>
        public const string CMD_DISCONNECT = "Disconnect";
        public const string CMD_RECONNECTED = "Reconnected";
        public const string CMD_RECONNECTING = "Reconnecting";
        public const string CMD_FORMATED = "Formated";
        #endregion

        #region 查询
        public const string CMD_QUERYPLATERESULT = "QueryPlateResult";
        public const string CMD_QUERYCOMPOSEFILE = "QueryComposeFile";
        #endregion
        #region 设置抓拍参数

        public const string CMD_SET_CAPTURE_AUTO = "AutoCaptureParameter";
        public const string CMD_SET_CAPTURE_SHUTTER = "CapShutterText";
        public const string CMD_SET_CAPTURE_GAIN = "CapGainText";
        public const string CMD_SET_CAPTURE_RGBGAIN = "CapRGBText";
        public const string CMD_SET_CAPTURE_SHARPEN = "CapSharpenText";
        
        public const string CMD_SET_AWBWORKMODE = "SetAWBWorkMode";
        
        public const string CMD_SET_H264RESOLUTION = "SetH264Resolution";
        
        public const string CMD_SET_AUTOCONTROL_CAMMERAENABLE = "SetAutoControlCammeraEnable";
        #endregion

        #region 设置人脸库
        public const string CMD_UPGRAD_FACEDB = "upgrad_facedb";
        #endregion
        #region 电调控制
        public const string CMD_ASSISTANTFOCUS = "AssistantFocus";
        public const string CMD_ISFINISHAUTOFOCUS = "IsFinishAutoFocus";
        public const string CMD_SETFOCUS = "SetFocus";
        public const string CMD_MANUSFOCUS = "ManusFocus";
        public const string CMD_SETZOOM = "SetZoom";
        public const string CMD_STOPZOOM = "StopZoom";
        #endregion
        #region 升级
        public const string CMD_UPGRADE = "UpGrade";
        public const string CMD_GETUPGRADESTATUS = "GetUpGradeStatus";

        public const string CMD_UPGRADE_CHANNEL = "UpGradeChannel";
        public const string CMD_GETUPGRADESTATUS_CHANNEL= "GetUpGradeStatusChannel";
        #endregion
        #region 辅助安装
        public const string CMD_ASSISTANTINSTALLATION = "AssistantInstallation";
        public const string CMD_GETASSISTANTINSTALLATIONSTATUS = "GetAssistantInstallationStatus";
        #endregion
        #region 识别模式切换

    
        public const string CMD_GETPLATEMODE = "GetPlateMode";
        public const string CMD_SETPLATEMODE = "SetPlateMode";//型号更改换模式
        public const string CMD_SELECTPLATEMODE = "selectPlateMode";//界面上选择模式
        #endregion

        #region 多景象模式
        public const string CMD_GETSCENEMODE = "GetSceneMode";
        public const string CMD_SETSCENEMODE = "SetSceneMode";
        public const string CMD_GETCURPLATEPOS = "GetCurPlatePos";
        #endregion
        #region 节能控制
        public const string CMD_SETOPEN_LIGHT = "SetOpenLight";
        public const string CMD_SETCLOSE_LIGHT = "SetCloseLight";
        #endregion
        #region LED屏相关命令
        public const string CMD_LED_SYNCTIME_ONCE = "LedSyncTimeOnce";//LED点阵，时间同步
        public const string CMD_LED_PLAYTEST_TEXT_AND_SOUND = "LedTestDisPlayTextAndSound";//LED点阵，播放测试语音并显示文字
        public const string CMD_LED_AD_CONFIG = "GetLedAdConfig";//LED点阵获取LED屏动态广告编写
        public const string CMD_SET_LED_AD_CONFIG = "SetLedAdConfig";//LED点阵设置动态广告编写
        public const string CMD_SET_LED_DISPLAY_VOLUME = "SetDisplayVolume"; //设置音量
        public const string CMD_SET_LED_DISPLAY_MODE = "SetDisplayMode"; //LED屏显示模式//1广告，2车辆过车，3平台下发，4交警执法，5字符串模式
        public const string CMD_SET_LED_LIGHT = "SetLedLight"; //亮度等级
        public const string CMD_SET_LED_COLOR_MODE = "SetColorMode";  //显示颜色
        public const string CMD_SET_LED_ENABLE_TTS = "EnableTTS"; //设置文字播报
        public const string CMD_SET_LED_MODE = "GuideSetLedType";//led屏类型
        public const string CMD_SET_LED_485_CHANNEL = "GuideSet485Channel";//led屏485通道
        public const string CMD_GET_DEV_CONN_STATUS = "GetDevConnStatus";//获取平台状态
        public const string CMD_GET_CUSTOM_PLATFORM_STATUS = "GetCustomPlatformList";//获取平台状态
        public const string CMD_GET_CUSTOM_PLATFORM_INFO = "GetCustomPlatformInfo";//获取单个平台信息
        public const string CMD_SET_H264_ENABLE_PLATE_INFO = "SetH264OverlayEnablePlateInfo";//H264 叠加车牌信息
        public const string CMD_SET_ADUIOTEST = "SetAduioTest";//登录音频测试
        public const string CMD_SET_LED_DISPLAYORIENTATION = "SetLedDisplayOrientatio";//显示方式
        #endregion

        #region 判断指定时段加密
        public const string CMD_GET_VALID_PERIOD_CFG = "GetValidPeriodCfg";
        public const string CMD_SET_VALID_PERIOD_CFG = "SetValidPeriodCfg";
        #endregion

        #endregion

 

       

        #region 属性
       
        /// <summary>
        /// Nullable, so a device that has no assigned ID reports null rather than 0; the setter
        /// notifies on every assignment, even when the value is unchanged.
        /// </summary>
        protected int? IDValue = null;
        public int? ID
        {
            get { return IDValue; }
            set
            {
                IDValue = value;
                NotifyPropertyChang("ID");
            }
        }
        protected string DeviceNameValue = "";
        public string DeviceName
        {
             get { return DeviceNameValue; }
             set
             {
                 DeviceNameValue = value;
                 NotifyPropertyChang("DeviceName");
             }
        }
        /// <summary>
        /// The Support* setters notify only when the value actually changes, unlike ID or
        /// DeviceName, which notify on every assignment.
        /// </summary>
        protected bool SupportH264Value = false;
        public bool SupportH264
        {
            get { return SupportH264Value; }
            set {
                    if (value != SupportH264Value)
                    {
                        SupportH264Value = value;
                        NotifyPropertyChang("SupportH264");
                    }
                }
        }
        protected bool SupportPlateValue = false;
        public bool SupportPlate
        {
            get { return SupportPlateValue; }
            set
            {
                if (value != SupportPlateValue)
                {
                    SupportPlateValue = value;
                    NotifyPropertyChang("SupportPlate");
                }
            }
        }
        protected bool SupportEventValue = false;
        public bool SupportEvent
        {
            get { return SupportEventValue; }
            set
            {
                if (value != SupportEventValue)
                {
                    SupportEventValue = value;
                    NotifyPropertyChang("SupportEvent");
                }
            }
        }
        /// <summary>
        /// Default requested H264 frame rate; H264FPS further down holds the rate actually measured
        /// and is a separate value.
        /// </summary>
        protected int H264StreamFPSValue = 15;
        public int H264StreamFPS
        {
            get
            {
                return H264StreamFPSValue;
            }
            set
            {
                H264StreamFPSValue = value;
                NotifyPropertyChang("H264StreamFPS");
            }
        }
        protected int MJPEGStreamFPSValue = 10;
        public int MJPEGStreamFPS
        {
            get
            {
                return MJPEGStreamFPSValue;
            }
            set
            {
                MJPEGStreamFPSValue = value;
                NotifyPropertyChang("MJPEGStreamFPS");
            }
        }
        /// <summary>
        /// Frame dimensions start at 0 until a subclass sets them; each setter notifies on every
        /// assignment.
        /// </summary>
        protected int MJPEGImageWidthValue = 0;
        protected int MJPEGImageHeightValue = 0;
        protected int H264ImageWidthValue = 0;
        protected int H264ImageHeightValue = 0;
        public int MJPEGImageWidth { get { return MJPEGImageWidthValue; } set { MJPEGImageWidthValue = value; NotifyPropertyChang("MJPEGImageWidth"); } }
        public int MJPEGImageHeight { get { return MJPEGImageHeightValue; } set { MJPEGImageHeightValue = value; NotifyPropertyChang("MJPEGImageHeight"); } }
        public int H264ImageWidth { get { return H264ImageWidthValue; } set { H264ImageWidthValue = value; NotifyPropertyChang("H264ImageWidth"); } }
        public int H264ImageHeight { get { return H264ImageHeightValue; } set { H264ImageHeightValue = value; NotifyPropertyChang("H264ImageHeight"); } }
        /// <summary>
        /// 存储路径
        /// </summary>
        protected string SavePathValue = string.Empty;
        /// <summary>
        /// Setting a new root creates it if needed and then assigns H264, MJPEG, Record,
        /// CaptureImage and Compose subfolders through their own setters, each of which creates its
        /// folder. For example, "D:\Data" yields "D:\Data\H264", "D:\Data\MJPEG" and so on.
        /// </summary>
        public string SavePath
        {
            get
            {
                return SavePathValue;
            }
            set
            {
                // Assigning the same string again does nothing: no directories are checked and no
                // notification is raised.
                if (value != SavePathValue)
                {
                    try
                    {
                        if (!Directory.Exists(value))
                        {
                            Directory.CreateDirectory(value);
                        }
                        SavePathValue = value;
                        // The sub-path setters catch their own directory errors and fall back to
                        // empty, so the outer catch is reached mainly when the root itself cannot
                        // be created, such as with a null or malformed path.
                        H264SavePath = System.IO.Path.Combine(value, "H264");
                        MJPEGSavePath = System.IO.Path.Combine(value, "MJPEG");
                        ResultSavePath = System.IO.Path.Combine(value, "Record");
                        CaptureImagePath = System.IO.Path.Combine(value, "CaptureImage");
                        ComposeImagePath = System.IO.Path.Combine(value, "Compose");
                    }
                    catch
                    {
                        // Most paths are cleared through their backing fields, so they raise no
                        // notifications and MJPEGVideoFile is not given the empty path;
                        // CaptureImagePath alone is cleared through its setter.
                        SavePathValue = string.Empty;
                        H264SavePathValue = string.Empty;
                        MJPEGSavePathValue = string.Empty;
                        ResultSavePathValue = string.Empty;
                        CaptureImagePath = string.Empty;
                        ComposeImagePathValue = string.Empty;
                    }
                    // Raised whether the new root was accepted or the catch cleared everything, so
                    // listeners must read SavePath back to learn which happened.
                    NotifyPropertyChang("SavePath");
                }
            }
        }
        /// <summary>
        /// H264存储路径
        /// </summary>
        protected string H264SavePathValue = string.Empty;
        /// <summary>
        /// Like the other storage-path setters, it creates the folder on demand, and any failure
        /// leaves the path empty rather than throwing.
        /// </summary>
        public string H264SavePath
        {
            get
            {
                return H264SavePathValue;
            }
            set
            {
                if (value != H264SavePathValue)
                {
                    try
                    {
                        if (!Directory.Exists(value))
                        {
                            Directory.CreateDirectory(value);
                        }
                        H264SavePathValue = value;
                    }
                    catch
                    {
                        H264SavePathValue = string.Empty;
                    }
                    NotifyPropertyChang("H264SavePath");
                }
            }
        }
        /// <summary>
        /// MJPEG存储路径
        /// </summary>
        protected string MJPEGSavePathValue = string.Empty;
        public string MJPEGSavePath
        {
            get
            {
                return MJPEGSavePathValue;
            }
            set
            {
                if (value != MJPEGSavePathValue)
                {
                    try
                    {
                        if (!Directory.Exists(value))
                        {
                            Directory.CreateDirectory(value);
                        }

                        MJPEGSavePathValue = value;
                    }
                    catch
                    {
                        MJPEGSavePathValue = string.Empty;
                    }

                    // The MJPEG file manager, once created, follows the path change immediately,
                    // receiving the empty string when directory creation failed.
                    if (MJPEGVideoFile != null)
                    {
                        MJPEGVideoFile.FilePath = MJPEGSavePathValue;
                    }

                    NotifyPropertyChang("MJPEGSavePath");
                }
            }
        }
        /// <summary>
        /// 结果存储路径
        /// </summary>
        protected string ResultSavePathValue = string.Empty;
        /// <summary>
        /// The folder used for results; QueryPlateResult and QueryComposeFile open their result
        /// database from this path.
        /// </summary>
        public string ResultSavePath
        {
            get
            {
                return ResultSavePathValue;
            }
            set
            {
                if (value != ResultSavePathValue)
                {
                    try
                    {
                        if (!Directory.Exists(value))
                        {
                            Directory.CreateDirectory(value);
                        }

                        ResultSavePathValue = value;
                    }
                    catch
                    {
                        ResultSavePathValue = string.Empty;
                    }
                    NotifyPropertyChang("ResultSavePath");
                }
            }
        }
        /// <summary>
        /// 回看图片存储路径
        /// </summary>
        protected string CaptureImagePathValue = string.Empty;
        public string CaptureImagePath
        {
            get
            {
                return CaptureImagePathValue;
            }
            set
            {
                if (value != CaptureImagePathValue)
                {
                    try
                    {
                        if (!Directory.Exists(value))
                        {
                            Directory.CreateDirectory(value);
                        }

                        CaptureImagePathValue = value;
                    }
                    catch
                    {
                        CaptureImagePathValue = string.Empty;
                    }
                    NotifyPropertyChang("CaptureImagePath");
                }
            }
        }
        /// <summary>
        /// 合成图片存储路径
        /// </summary>
        protected string ComposeImagePathValue = string.Empty;
        public string ComposeImagePath
        {
            get
            {
                return ComposeImagePathValue;
            }
            set
            {
                if (value != ComposeImagePathValue)
                {
                    try
                    {
                        if (!Directory.Exists(value))
                        {
                            Directory.CreateDirectory(value);
                        }

                        ComposeImagePathValue = value;
                    }
                    catch
                    {
                        ComposeImagePathValue = string.Empty;
                    }
                    NotifyPropertyChang("ComposeImagePath");
                }
            }
        }

        /// <summary>
        /// H264视频文件长度
        /// </summary>
        protected int H264VideoLengthValue = 5;
        public  int H264VideoLength 
        {
            get
            {
                return H264VideoLengthValue;
            }
            set
            {
                if (value != H264VideoLengthValue)
                {
                    H264VideoLengthValue = value;
                    NotifyPropertyChang("H264VideoLength");
                }
            }
        }
        /// <summary>
        /// MJPEG视频文件长度
        /// </summary>
        protected int MJPEGLengthValue = 60;
        /// <summary>
        /// MJPEG file length, default 60, in whatever unit MJPEGFrameManage.Interval uses; a change
        /// is pushed to an existing MJPEGVideoFile at once.
        /// </summary>
        public int MJPEGLength
        {
            get
            {
                return MJPEGLengthValue;
            }
            set
            {
                if (value != MJPEGLengthValue)
                {
                    MJPEGLengthValue = value;
                    if (MJPEGVideoFile != null)
                    {
                        MJPEGVideoFile.Interval = MJPEGLengthValue;
                    }
                    NotifyPropertyChang("MJPEGLength");
                }
            }
        }
        /// <summary>
        /// 结果文件长度
        /// </summary>
        protected int ResultLengthValue = 1;
        /// <summary>
        /// Forwarded to PlateDataFile.Interval when that object exists; otherwise it is only stored
        /// and applies to a PlateDataFile created later.
        /// </summary>
        public int ResultLength
        {
            get
            {
                return ResultLengthValue;
            }
            set
            {
                if (value != ResultLengthValue)
                {
                    ResultLengthValue = value;
                    if (PlateDataFile != null)
                    {
                        PlateDataFile.Interval = value;
                    }
                    NotifyPropertyChang("ResultLength");
                }
            }
        }
        /// <summary>
        /// 大图命名规则
        /// </summary>
        protected string BigImgFileValue = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}_${ImageNo}";
        /// <summary>
        /// File-name templates built from ${...} tokens. This and the other template setters store
        /// the string as given, forward it to PlateDataFile when present, and notify on every
        /// assignment.
        /// </summary>
        public string BigImgFile
        {
            get
            {
                return BigImgFileValue;
            }
            set
            {
                BigImgFileValue = value;

                if (PlateDataFile != null)
                {
                    PlateDataFile.BigImgFile = value;
                }
                NotifyPropertyChang("BigImgFile");
            }
        }
        /// <summary>
        /// 小图命名规则
        /// </summary>
        protected string SmallImgFileValue = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}";
        public string SmallImgFile {
            get
            {
                return SmallImgFileValue;
            }
            set
            {
                SmallImgFileValue = value;

                if (PlateDataFile != null)
                {
                    PlateDataFile.SmallImgFile = value;
                }
                NotifyPropertyChang("SmallImgFile");
            }
        }
        /// <summary>
        /// 二值化图命名规则
        /// </summary>
        protected string BinImgFileValue = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}";
        public string BinImgFile
        {
            get
            {
                return BinImgFileValue;
            }
            set
            {
                BinImgFileValue = value;
                if (PlateDataFile != null)
                {
                    PlateDataFile.BinImgFile = value;
                }
                NotifyPropertyChang("BinImgFile");
            }
        }
        /// <summary>
        /// 附加图命名规则
        /// </summary>
        protected string AttachFileValue = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}";
        public string AttachFile
        {
            get
            {
                return AttachFileValue;
            }
            set
            {
                AttachFileValue = value;
                if (PlateDataFile != null)
                {
                    PlateDataFile.AttachFile = value;
                }
                NotifyPropertyChang("AttachFile");
            }
        }
        /// <summary>
        /// 车牌命名规则
        /// </summary>
        protected string PlateFileValue = "${Year}${Month}${Day}${Hour}${Minute}${Second}_${CardID}";
        public string PlateFile
        {
            get
            {
                return PlateFileValue;
            }
            set
            {
                PlateFileValue = value;
                if (PlateDataFile != null)
                {
                    PlateDataFile.PlateFileName = value;
                }
                NotifyPropertyChang("PlateFile");
            }
        }
        /// <summary>
        /// 过车信息记录命名规则
        /// </summary>
        protected string RecodeFileValue = "PlateNO";
        /// <summary>
        /// Unlike the image templates, the default here is the bare word "PlateNO" rather than a
        /// ${...} pattern.
        /// </summary>
        public string RecodeFile
        {
            get
            {
                return RecodeFileValue;
            }
            set
            {
                RecodeFileValue = value;
                if (PlateDataFile != null)
                {
                    PlateDataFile.RecodeFile = value;
                }
                NotifyPropertyChang("RecodeFile");
            }
        }
        /// <summary>
        /// 自动连接
        /// </summary>
        protected bool AutoConnectValue = true;
        public bool AutoConnect
        {
            get
            {
                return AutoConnectValue;
            }
            set
            {
                if (value != AutoConnectValue)
                {
                    AutoConnectValue = value;
                    NotifyPropertyChang("AutoConnect");
                }
            }
        }
        /// <summary>
        /// 备注信息
        /// </summary>
        protected string CommentValue = string.Empty;
        public string Comment
        {
            get { return CommentValue; }
            set
            {
                if (value != CommentValue)
                {
                    CommentValue = value;
                    NotifyPropertyChang("Comment");
                }
            }
        }

        /// <summary>
        /// 设备IP
        /// </summary>
        private string IPValue = string.Empty;
        /// <summary>
        /// Setting IP also derives IPNum. The string must be a dotted quad of decimal octets from 0
        /// to 255; otherwise the conversion throws after IPValue has already changed, leaving IPNum
        /// and the notification behind.
        /// </summary>
        public string IP
        {
            get { return IPValue; }
            set
            {
                if (value != IPValue)
                {
                    IPValue = value;
                    // Reads back through the property, which already returns the new value because
                    // IPValue was just assigned.
                    string[] ipbuf = IP.Split('.');
                    byte[] ipindex = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        ipindex[i] = Convert.ToByte(ipbuf[3 - i], 10);
                    }
                    // On a little-endian machine those bytes give 0xC0A8010A (3232235786), a
                    // number whose first octet is the most significant byte.
                    IPNum = BitConverter.ToUInt32(ipindex, 0);
                    NotifyPropertyChang("IP");
                }
            }
        }
        /// <summary>
        /// IP（数值表示）
        /// </summary>
        private uint IPNumValue = 0;
        /// <summary>
        /// Normally written only by the IP setter, but it is public, so a direct write can make it
        /// disagree with IP.
        /// </summary>
        public uint IPNum
        {
            get
            {
                return IPNumValue;
            }
            set
            {
                if (IPNumValue != value)
                {
                    IPNumValue = value;
                    NotifyPropertyChang("IPNum");
                }
            }
        }

        /// <summary>
        /// 通道号
        /// </summary>
        private int ChannelNumValue = 0;
        public int ChannelNum 
        {
            get
            {
                return ChannelNumValue;
            }
            set
            {
                if (ChannelNumValue != value)
                {
                    ChannelNumValue=value;
                    NotifyPropertyChang("ChannelNum");
                }
            }
        }

        /// <summary>
        /// MAC地址
        /// </summary>
        protected string MACValue = string.Empty;
        public string MAC {
            get
            {
                return MACValue;
            }
            set
            {
               MACValue = value;
               NotifyPropertyChang("MAC");
            }
        }
        /// <summary>
        /// The live list is returned, not a copy, so callers add to or clear the device's log in
        /// place, and no change notification is raised.
        /// </summary>
        protected List<SysLog> deviceLogs = new List<SysLog>();
        public List<SysLog> DeviceLogs
        {
            get { return deviceLogs; }
        }
        /// <summary>
        /// 设备SN号
        /// </summary>
        protected string DeviceSNValue = "";
        public string DeviceSN
        {
             get
             {
                 return DeviceSNValue;
             }
             set
             {
                 DeviceSNValue = value;
                 NotifyPropertyChang("DeviceSN");
             }
        }
        /// <summary>
        /// 产品型号
        /// </summary>
        protected string ProductNameValue = "";
        public string ProductName
        {
            get
            {
                return ProductNameValue;
            }
            set
            {
                ProductNameValue = value;
                NotifyPropertyChang("ProductName");
            }
        }
        /// <summary>
        /// True only when WorkMode is exactly "PARKING" (case-sensitive); the value is sent as the
        /// overseas flag in GetOverseasSelectRegion.
        /// </summary>
        public bool isOverseas
        {
            get {
                if (WorkMode == "PARKING") {
                    return true;
                }
                return false;
            
            }
            // The setter discards its value, so the result always follows WorkMode.
            protected set { 
            
            }
        }
        /// <summary>
        /// 型号
        /// </summary>
        protected string ModelVersionValue = "";
        public string ModelVersion
        {
            get
            {
                return ModelVersionValue;
            }
            set
            {
                ModelVersionValue = value;
                NotifyPropertyChang("ModelVersion");
            }
        }
        /// <summary>
        /// 设备版本
        /// </summary>
        protected string DevVersionValue = "";
        public string DevVersion
        {
            get
            {
                return DevVersionValue;
            }
            set
            {
                DevVersionValue = value;
                NotifyPropertyChang("DevVersion");
            }
        }
        /// <summary>
        /// 工作模式
        /// </summary>
        protected string WorkModeValue = string.Empty;
        public string WorkMode {
            get
            {
                return WorkModeValue;
            }
            set
            {
                WorkModeValue = value;
                NotifyPropertyChang("WorkMode");
            }
        
        }

        /// <summary>
        /// FPGA版本
        /// </summary>
        protected string FPGAVersionValue = string.Empty;
        public string FPGAVersion
        {
            get
            {
                return FPGAVersionValue;
            }
            set
            {
                FPGAVersionValue = value;
                NotifyPropertyChang("FPGAVersion");
            }
        }
        /// <summary>
        /// 内核版本
        /// </summary>
        protected string KernelVersionValue = string.Empty;
        public string KernelVersion
        {
            get
            {
                return KernelVersionValue;
            }
            set
            {
                KernelVersionValue = value;
                NotifyPropertyChang("KernelVersion");
            }
        }
        /// <summary>
        /// UBoot版本
        /// </summary>
        protected string UbootVersionValue = string.Empty;
        public string UbootVersion
        {
            get
            {
                return UbootVersionValue;
            }
            set
            {
                UbootVersionValue = value;
                NotifyPropertyChang("UbootVersion");
            }
        }
        /// <summary>
        /// 备份文件系统版本
        /// </summary>
        protected string BackupVersionValue = string.Empty;
        public string BackupVersion {
            get
            {
                return BackupVersionValue;
            }
            set
            {
                BackupVersionValue = value;
                NotifyPropertyChang("BackupVersion");
            }
        }
        /// <summary>
        /// 当前固件版本
        /// </summary>
        protected string FirwareVersionValue = string.Empty;
        public string FirwareVersion
        {
            get
            {
                return FirwareVersionValue;
            }
            set
            {
                FirwareVersionValue = value;
                NotifyPropertyChang("FirwareVersion");
            }
        }

        protected string DotNetVersionValue = string.Empty;
        public string DotNetVersion
        {
            get
            {
                return DotNetVersionValue;
            }
            set
            {
                DotNetVersionValue = value;
                NotifyPropertyChang("DotNetVersion");
            }
        }
        /// <summary>
        /// 配置分组设置
        /// </summary>
        protected List<ParameterSection> ParameterGroups = new List<ParameterSection>();
        /// <summary>
        /// Exposes the live list of parameter sections that UpLoadIniFile matches against, so it
        /// must be filled before an INI upload can assign any key.
        /// </summary>
        public List<ParameterSection> Sections
        {
            get
            {
                return ParameterGroups;
            }
        }
        protected List<ParameterKey> Parameters = new List<ParameterKey>();
        /// <summary>
        /// Flat list of every loaded key, alongside the tree in Sections; it is returned directly,
        /// not copied.
        /// </summary>
        public List<ParameterKey> Keys
        {
            get
            {
                return Parameters;
            }
        }

        private string CaptureImageFileValue = string.Empty;
        /// <summary>
        /// 回看图片文件
        /// </summary>
        public string CaptureImageFile 
        {
            get
            {
                return CaptureImageFileValue;
            }
            set {
                // Null or empty assignments are ignored, so the property keeps pointing at the
                // last real capture file.
                if (value != CaptureImageFileValue && !string.IsNullOrEmpty(value))
                {
                    CaptureImageFileValue = value;
                    NotifyPropertyChang("CaptureImageFile");
                }
            }
                 
        }
        private bool selected = false;

        public bool IsSelected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                NotifyPropertyChang("IsSelected");
            }
        }

        private bool recvHistoryData = false;

        public bool RecvHistoryData
        {
            get
            {
                return recvHistoryData;
            }
            set
            {
                recvHistoryData = value;
                NotifyPropertyChang("RecvHistoryData");
            }
        }

        /// <summary>
        /// History filters kept for the record-result request; each null means the corresponding
        /// criterion is not applied.
        /// </summary>
        public DateTime? HistoryDataFrom { get; set; }
        public DateTime? HistoryDataEnd { get; set; }
        public int? HistoryDataIndex { get; set; }
        public bool? HistoryDataPeccancy { get; set; }

        private bool recvHistoryVideo = false;

        public bool RecvHistoryVideo
        {
            get
            {
                return recvHistoryVideo;
            }
            set
            {
                recvHistoryVideo = value;
                NotifyPropertyChang("RecvHistoryVideo");
            }
        }

        public DateTime? HistoryVideoFrom { get; set; }
        public DateTime? HistoryVideoEnd { get; set; }

        protected int H264RtspBufferTimeValue = 500;
        public int H264RtspBufferTime
        {
            get
            {
                return H264RtspBufferTimeValue;
            }
            set
            {
                if (H264RtspBufferTimeValue != value)
                {
                    H264RtspBufferTimeValue = value;
                    NotifyPropertyChang("H264RtspBufferTime");
                }
            }
        }

        protected int MJPEGRtspBufferTimeValue = 100;
        public int MJPEGRtspBufferTime
        {
            get
            {
                return MJPEGRtspBufferTimeValue;
            }
            set
            {
                if (MJPEGRtspBufferTimeValue != value)
                {
                    MJPEGRtspBufferTimeValue = value;

                    // Uses the command constant as the property name; its value,
                    // "MJPEGRtspBufferTime", matches this property's own name.
                    NotifyPropertyChang(CMD_MJPEGRTSPBUFFERTIME);
                }
            }
        }

        protected bool DecodeH264HardwareValue = true;
        public bool DecodeH264Hardware
        {
            get
            {
                return DecodeH264HardwareValue;
            }
            set
            {
                if (DecodeH264HardwareValue != value)
                {
                    DecodeH264HardwareValue = value;
                    NotifyPropertyChang("DecodeH264Hardware");
                }
            }
        }
        /// <summary>
        /// Starts true, so a new device counts as being on the configuration screen until told
        /// otherwise.
        /// </summary>
        protected bool m_isConfig = true;
        /// <summary>
        /// 是否正在配置界面
        /// </summary>
        public bool IsConfig
        {
            get
            {
                return m_isConfig;
            }
            set
            {
                if (value != m_isConfig)
                {
                    m_isConfig = value;

                    NotifyPropertyChang("IsConfig");
                }
            }
        }

        bool isManualStoped = false;

        public bool IsManualStoped
        {
            get
            {
                return isManualStoped;
            }
            set
            {
                isManualStoped = value;
                NotifyPropertyChang("IsManualStoped");
            }
        }

        private bool DrawPlatRectInImageValue = false;
        public bool DrawPlatRectInImage
        {
            get
            {
                return DrawPlatRectInImageValue;
            }
            set
            {
                DrawPlatRectInImageValue = value;
                NotifyPropertyChang("DrawPlatRectInImage");
            }
        }
        private Member currentMember = null;

        public Member CurrentMember
        {
            get
            {
                return currentMember;
            }
            set
            {
                currentMember = value;
            }
        }
        /// <summary>
        /// 在保存H264
        /// </summary>
        protected bool SaveH264Value = false;
        /// <summary>
        /// Read-only outside the class; subclasses flip SaveH264Value directly and no change
        /// notification is raised for it.
        /// </summary>
        public bool SaveingH264
        {
            get {
                return SaveH264Value;
            }
        }

        /// <summary>
        /// 在保存MJPEG
        /// </summary>
        protected bool SaveMJPEGValue = false;
        public bool SaveingMJPEG
        {
            get {
                return SaveMJPEGValue;
            }
        }
        /// <summary>
        /// 是否正在接收抓拍结果
        /// </summary>
        protected bool m_RecordResulting = false;
        public bool RecordResulting
        {
            get
            {
                return m_RecordResulting;
            }
            set
            {
                m_RecordResulting = value;
                NotifyPropertyChang("RecordResulting");
            }
        }

        /// <summary>
        /// 是否正在显示H264视频
        /// </summary>
        public bool IsShowH264Video
        {
            get
            {
                // Backed by m_H264Videoing, declared lower down among the worker fields and also
                // writable directly by subclasses without a notification.
                return m_H264Videoing;
            }
            set
            {
                m_H264Videoing = value;
                NotifyPropertyChang("IsShowH264Video");
            }
        }
        /// <summary>
        /// 是否正在显示MJPEG视频
        /// </summary>
        public bool IsShowMJPEGVideo
        {
            get
            {
                return m_MJPEGVideoing;
            }
            set
            {
                m_MJPEGVideoing = value;
                NotifyPropertyChang("IsShowMJPEGVideo");
            }
        }
        /// <summary>
        /// 链路状态报告
        /// </summary>
        protected string LinkReportValue = string.Empty;
        public string LinkReport
        {
            get { return LinkReportValue; }
            set
            {
                if (value != LinkReportValue)
                {
                    LinkReportValue = value;
                    NotifyPropertyChang("LinkReport");
                }
            }
        }
        /// <summary>
        /// 设置时间
        /// </summary>
        protected DateTime DeviceTimeValue = DateTime.MinValue;
        public DateTime DeviceTime
        {
            get { return DeviceTimeValue; }
            protected set
            {
                if (value != DeviceTimeValue)
                {
                    DeviceTimeValue = value;
                    NotifyPropertyChang("DeviceTime");
                }
            }
        }
        /// <summary>
        /// CPU温度
        /// </summary>
        protected double CpuTemperatureValue = 0;
        public double CPUTemperature {
            get {
                return CpuTemperatureValue;
            }
            protected set
            {
                if (value != CpuTemperatureValue)
                {
                    CpuTemperatureValue = value;
                    NotifyPropertyChang("CPUTemperature");
                }
            }
        }
        /// <summary>
        /// CPU占用
        /// </summary>
        protected double CpuUsageValue = 0;
        public double CPUUsage {
            get
            {
                return CpuUsageValue;
            }
            protected set
            {
                if (value != CpuUsageValue)
                {
                    CpuUsageValue = value;
                    NotifyPropertyChang("CPUUsage");
                }
            }
        }


        protected double memUsageValue = 0;
        public double MEMUsage
        {
            get { return memUsageValue; }
            set
            {
                if (value != memUsageValue)
                {
                    memUsageValue = value;
                    NotifyPropertyChang("MEMUsage");
                }
            }
        }

        /// <summary>
        /// 复位次数
        /// </summary>
        protected int ResetCountValue = 0;
        public int ResetCount
        {
            get { return ResetCountValue; }
            protected set
            {
                if (value != ResetCountValue)
                {
                    ResetCountValue = value;
                    NotifyPropertyChang("ResetCount");
                }
            }
        }
        /// <summary>
        /// 复位报告
        /// </summary>
        protected string ResetReportValue = string.Empty;
        public string ResetReport
        {
            get { return ResetReportValue; }
            protected set
            {
                if (value != ResetReportValue)
                {
                    ResetReportValue = value;
                    NotifyPropertyChang("ResetReport");
                }
            }
        }
        /// <summary>
        /// 硬盘检测报告
        /// </summary>
        protected string HDDCheckreportValue = string.Empty;
        public string HDDCheckreport
        {
            get { return HDDCheckreportValue; }
            protected set
            {
                if (value != HDDCheckreportValue)
                {
                    HDDCheckreportValue = value;
                    NotifyPropertyChang("HDDCheckreport");
                }
            }
        }
        protected string CameraStatusValue = string.Empty;
        public string CameraStatus
        {
            get { return CameraStatusValue; }
            set
            {
                if (value != CameraStatusValue)
                {
                    CameraStatusValue = value;
                    NotifyPropertyChang("CameraStatus");
                }
            }
        }
        protected int CurrentShutterValue = 0;
        public int CurrentShutter
        {
            get
            {
                return CurrentShutterValue;
            }
            set
            {
                CurrentShutterValue = value;
                NotifyPropertyChang("CurrentShutter");
            }
        }
        protected int CurrentGrainValue = 0;
        public int CurrentGrain
        {
            get
            {
                return CurrentGrainValue;
            }
            set
            {
                CurrentGrainValue = value;
                NotifyPropertyChang("CurrentGrain");
            }
        }
        protected int CurrentRValue = 0;
        public int CurrentR
        {
            get
            {
                return CurrentRValue;
            }
            set
            {
                CurrentRValue = value;
                NotifyPropertyChang("CurrentR");
            }
        }
        protected int CurrentGValue = 0;
        public int CurrentG
        {
            get
            {
                return CurrentGValue;
            }
            set
            {
                CurrentGValue = value;
                NotifyPropertyChang("CurrentG");
            }
        }
        protected int CurrentBValue = 0;
        public int CurrentB
        {
            get
            {
                return CurrentBValue;
            }
            set
            {
                CurrentBValue = value;
                NotifyPropertyChang("CurrentB");
            }
        }
        /// <summary>
        /// 设备操作状态
        /// </summary>
        protected DeviceStatus StatusValue = DeviceStatus.断开;
        public DeviceStatus Status
        {
            get
            {
                return StatusValue;
            }
            protected set
            {
                if (value != StatusValue)
                {
                    StatusValue = value;
                    NotifyPropertyChang("Status");
                }
            }
        }

        /// <summary>
        /// A public field: DateTime.MinValue means no reboot wait is active, and any other value is
        /// the local time at which the wait ends.
        /// </summary>
        public DateTime RebootWaitUntilValue = DateTime.MinValue;
        private string RebootWaitReasonValue = string.Empty;

        /// <summary>
        /// 是否处于“重启等待期”（重启完成前，不进入重连，不显示离线）
        /// </summary>
        public bool IsInRebootWait
        {
            // The getter has a side effect: once the deadline has passed, the first read clears
            // the deadline and reason and reports false from then on.
            get
            {
                if (RebootWaitUntilValue == DateTime.MinValue)
                {
                    return false;
                }
                // Inclusive: a wait begun at 10:00:00 with 50 seconds is still active at 10:00:50
                // and ends on the first read after that.
                if (DateTime.Now <= RebootWaitUntilValue)
                {
                    return true;
                }
                RebootWaitUntilValue = DateTime.MinValue;
                RebootWaitReasonValue = string.Empty;
                return false;
            }
        }
        public string RebootWaitReason => RebootWaitReasonValue;

        /// <summary>
        /// 进入重启等待期（传入秒数，默认 50s）
        /// </summary>
        public void BeginRebootWait(string reason, int seconds = 50)
        {
            // A null reason is stored as empty, so RebootWaitReason never returns null.
            RebootWaitReasonValue = reason ?? string.Empty;
            // Measured from local DateTime.Now; with zero or negative seconds the deadline is
            // already past, and the next IsInRebootWait read clears it.
            RebootWaitUntilValue = DateTime.Now.AddSeconds(seconds);
            // 对外状态显示“重连”更直观，而且和“离线”区分开
            Status = DeviceStatus.重连;   // 直接设置，避免走 SendCommand 的逻辑
            Console.WriteLine($"RebootWaitUntilValue={RebootWaitUntilValue}");
        }

        /// <summary>
        /// 手动结束重启等待期（重启完成或提前取消时调用）
        /// </summary>
        public void EndRebootWait()
        {
            // Clears the wait but leaves Status as it is; whatever moves the device out of
            // DeviceStatus.重连 has to set Status itself.
            RebootWaitUntilValue = DateTime.MinValue;
            RebootWaitReasonValue = string.Empty;
            Console.WriteLine($"EndRebootWait(): RebootWaitUntilValue={RebootWaitUntilValue}");
        }
        protected bool IsOnlineValue = false;
        /// <summary>
        /// 设备是否在线
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return IsOnlineValue;
            }
            protected set
            {
                if (value != IsOnlineValue)
                {
                    IsOnlineValue = value;
                    NotifyPropertyChang("IsOnline");
                }
            }
        }
        /// <summary>
        /// Each of the three status arrays starts with three DeviceStatus.断开 entries. Their setters
        /// compare array references, so changing an element in place raises no notification; only
        /// assigning a new array does.
        /// </summary>
        protected DeviceStatus[] ResultStatusValue = new DeviceStatus[] { DeviceStatus.断开, DeviceStatus.断开, DeviceStatus.断开 };
        /// <summary>
        /// 抓拍结果状态
        /// </summary>
        public DeviceStatus[] ResultStatus {
            get
            {
                return ResultStatusValue;
            }
            protected set
            {
                if (value != ResultStatusValue)
                {
                    ResultStatusValue = value;
                    NotifyPropertyChang("ResultStatus");
                }
            }
        
        }
        protected DeviceStatus[] MJPEGStatusValue = new DeviceStatus[] { DeviceStatus.断开, DeviceStatus.断开, DeviceStatus.断开 };
        /// <summary>
        /// MJPEG取流状态
        /// </summary>
        public DeviceStatus[] MJPEGStatus
        {
            get
            {
                return MJPEGStatusValue;
            }
            protected set
            {
                if (value != MJPEGStatusValue)
                {
                    MJPEGStatusValue = value;
                    NotifyPropertyChang("MJPEGStatus");
                }
            }

        }
        protected DeviceStatus[] H264StatusValue = new DeviceStatus[] { DeviceStatus.断开, DeviceStatus.断开, DeviceStatus.断开 };
        /// <summary>
        /// H264取流状态
        /// </summary>
        public DeviceStatus[] H264Status
        {
            get
            {
                return H264StatusValue;
            }
            protected set
            {
                if (value != H264StatusValue)
                {
                    H264StatusValue = value;
                    NotifyPropertyChang("H264Status");
                }
            }

        }
        protected int ReconnectTimeValue = 0;
        public int ReconnectTime
        {
            get
            {
                return ReconnectTimeValue;
            }
            protected set
            {
                if (value != ReconnectTimeValue)
                {
                    ReconnectTimeValue = value;
                    NotifyPropertyChang("ReconnectTime");
                }
            }
        }

        protected bool connected = false;
        /// <summary>
        /// 设备是否连接成功
        /// </summary>
        public bool Connected
        {
            get
            {
                return connected;
            }
            protected set
            {
                if (value != connected)
                {
                    connected = value;
                    NotifyPropertyChang("Connected");
                }
            }
        }
        /// <summary>
        /// Starts disconnected, and only subclasses can change it because the setter is protected.
        /// </summary>
        private CONNECTSTATUS m_CommandLinkStatus = CONNECTSTATUS.STATUS_DISCONN;
        /// <summary>
        /// 命令链路状态
        /// </summary>
        public CONNECTSTATUS CommandLinkStatus { 
            get
            {
                return m_CommandLinkStatus;
            }
            protected set
            {
                if (value != m_CommandLinkStatus)
                {
                    m_CommandLinkStatus = value;
                    NotifyPropertyChang("CommandLinkStatus");
                }
            }
        }

        /// <summary>
        /// 数据状态
        /// </summary>
        protected CONNECTSTATUS RecordStatusValue = CONNECTSTATUS.STATUS_UNKNOWN;
        public CONNECTSTATUS RecordStatus {
            get
            {
                return RecordStatusValue;
            }
            protected set
            {
                if (value != RecordStatusValue)
                {
                    RecordStatusValue = value;
                    NotifyPropertyChang("RecordStatus");
                }
            }
        }
        /// <summary>
        /// MJPEG状态
        /// </summary>
        protected CONNECTSTATUS ImageStatusValue = CONNECTSTATUS.STATUS_UNKNOWN;
        public CONNECTSTATUS ImageStatus
        {
            get
            {
                return ImageStatusValue;
            }
            protected set
            {
                if (value != ImageStatusValue)
                {
                    ImageStatusValue = value;
                    NotifyPropertyChang("ImageStatus");
                }
            }
        }
        /// <summary>
        /// 视频状态
        /// </summary>
        protected CONNECTSTATUS VideoStatusValue = CONNECTSTATUS.STATUS_UNKNOWN;
        public CONNECTSTATUS VideoStatus
        {
            get
            {
                return VideoStatusValue;
            }
            protected set
            {
                if (value != VideoStatusValue)
                {
                    VideoStatusValue = value;
                    NotifyPropertyChang("VideoStatus");
                }
            }
        }     
        protected Bitmap BitmapJpegFrameValue = null;
        /// <summary>
        /// Frame properties replace the reference and notify on every set, using the two-argument
        /// NotifyPropertyChang form with false.
        /// </summary>
        public Bitmap MJPEGFrame { get { return BitmapJpegFrameValue; } protected set { BitmapJpegFrameValue = value; NotifyPropertyChang("MJPEGFrame",false); } }
        protected FrameData MJPEGFrameDataValue = null;
        public FrameData MJPEGFrameData { get { return MJPEGFrameDataValue; } protected set { MJPEGFrameDataValue = value; NotifyPropertyChang("MJPEGFrameData",false); } }
        protected int MJPEGFPSValue = 0;
        public int MJPEGFPS { 
            get
            {
                return MJPEGFPSValue;
            }
            protected set
            {
                if (value != MJPEGFPSValue)
                {
                    MJPEGFPSValue = value;
                    NotifyPropertyChang("MJPEGFPS");
                }
            }
        }
        protected FrameData H264FrameDataValue = null;
        public FrameData H264FrameData { get { return H264FrameDataValue; } protected set { H264FrameDataValue = value; NotifyPropertyChang("H264FrameData",false); } }
        protected Bitmap BitmapH264FrameValue = null;
        public Bitmap H264Frame
        {
            get
            {
                return BitmapH264FrameValue;
            }
            protected set
            {
                BitmapH264FrameValue = value;
                NotifyPropertyChang("H264Frame", false);
            }
        }
        protected int H264FPSValue = 0;
        public int H264FPS
        {
            get
            {
                return H264FPSValue;
            }
            protected set
            {
                if (value != H264FPSValue)
                {
                    H264FPSValue = value;
                    NotifyPropertyChang("H264FPS");
                }
            }
        }
        /// <summary>
        /// 提示对话窗
        /// </summary>
        private string NotifyResultValue = string.Empty;
        public string NotifyResult
        {
            get { return NotifyResultValue; }
            set
            {
                NotifyResultValue = value;
                NotifyPropertyChang("NotifyResult", false);
            }
        }
        bool isOCGateEnable = false;
        /// <summary>
        /// 车辆过车提示（在闸壳内）
        /// </summary>
        public bool IsOCGateEnable
        {
            get
            {
                return isOCGateEnable;
            }
            set
            {
                if (value != isOCGateEnable)
                {
                    isOCGateEnable = value;

                    NotifyPropertyChang("IsOCGateEnable");
                }
            }
        }
        protected ResultData newPlateResult = null;
        /// <summary>
        /// 新的抓拍结果
        /// </summary>
        public ResultData NewPlateResult
        {
            get
            {
                return newPlateResult;
            }
            set
            {
                // The old reference is dropped before assignment; nothing here disposes or keeps
                // the previous result.
                if (newPlateResult != null)
                {
                    newPlateResult = null;
                }
                newPlateResult = value;
                NotifyPropertyChang("NewPlateResult", false);
            }
        }
        /// <summary>
        /// 新的抓拍结果保存通知.
        /// </summary>
        public string NewPlateResultSaveNotifyValue = string.Empty;
        public string NewPlateResultSaveNotify
        {
            get { return NewPlateResultSaveNotifyValue; }
            set
            {
                NewPlateResultSaveNotifyValue = value;
                NotifyPropertyChang("NewPlateResultSaveNotify");
            }
        }
        /// <summary>
        /// json行驶记录仪数据保存通知
        /// </summary>
        public string StorageResultNotifyValue = string.Empty;
        public string StorageResultNotify
        {
            get { return StorageResultNotifyValue; }
            set
            {
                StorageResultNotifyValue = value;
                NotifyPropertyChang("StorageResultNotify");
            }
        }
        /// <summary>
        /// 抓拍结果通知
        /// </summary>
        protected string PlateResultNotifyValue = string.Empty;
        public string PlateResultNotify
        {
            get { return PlateResultNotifyValue; }
            set
            {
                if (PlateResultNotifyValue != value)
                {
                    PlateResultNotifyValue = value;
                    NotifyPropertyChang("PlateResultNotify");
                }
            }
        }
        /// <summary>
        /// 事件消息通知
        /// </summary>
        protected string EventMessageInfoValue = string.Empty;
        public string EventMessageNotify
        {
            get { return EventMessageInfoValue; }
            set
            {
                if (EventMessageInfoValue != value)
                {
                    EventMessageInfoValue = value;
                    NotifyPropertyChang("EventMessageNotify", false);
                }
            }
        }
        protected string TFDMessageInfoValue = string.Empty;
        /// <summary>
        /// 1里5里84TFD识别结果上报状态
        /// </summary>
        public string TFDEventMessageNotify 
        {
            get { return TFDMessageInfoValue; }
            set
            {
                TFDMessageInfoValue = value;
                NotifyPropertyChang("TFDEventMessageNotify",false);
            }
        }
        protected string IoStatusMessageValue = "";
        /// <summary>
        /// io状态
        /// </summary>
        public string IoStatusMessage
        {
            get
            {
                return IoStatusMessageValue;
            }
            set
            {
                IoStatusMessageValue = value;
                NotifyPropertyChang("IoStatusMessage");
            }
        }
        bool isEncryptEnable = false;
        /// <summary>
        /// 加密是否可用
        /// </summary>
        public bool IsEncryptEnable
        {
            get
            {
                return isEncryptEnable;
            }
            set
            {
                if (value != isEncryptEnable)
                {
                    isEncryptEnable = value;

                    NotifyPropertyChang("IsEncryptEnable");
                }
            }
        }
        protected FrameData AttachH264FrameDataValue = null;
        public FrameData AttachH264FrameData { get { return AttachH264FrameDataValue; } protected set { AttachH264FrameDataValue = value; NotifyPropertyChang("AttachH264FrameData",false); } }
        protected Bitmap AttachBitmapH264FrameValue = null;
        public Bitmap AttachH264Frame
        {
            get
            {
                return AttachBitmapH264FrameValue;
            }
            protected set
            {
                AttachBitmapH264FrameValue = value;
                NotifyPropertyChang("AttachH264Frame", false);
            }
        }
        protected int AttachH264FPSValue = 0;
        public int AttachH264FPS
        {
            get
            {
                return AttachH264FPSValue;
            }
            protected set
            {
                if (value != AttachH264FPSValue)
                {
                    AttachH264FPSValue = value;
                    NotifyPropertyChang("AttachH264FPS");
                }
            }
        }
        protected int AttachH264StreamFPSValue = 10;
        public int AttachH264StreamFPS
        {
            get
            {
                return AttachH264StreamFPSValue;
            }
            set
            {
                AttachH264StreamFPSValue = value;
                NotifyPropertyChang("AttachH264StreamFPS");
            }
        }
        protected int AttachH264ImageWidthValue = 0;
        public int AttachH264ImageWidth { get { return AttachH264ImageWidthValue; } set { AttachH264ImageWidthValue = value; NotifyPropertyChang("AttachH264ImageWidth"); } }
        protected int AttachH264ImageHeightValue = 0;
        public int AttachH264ImageHeight { get { return AttachH264ImageHeightValue; } set { AttachH264ImageHeightValue = value; NotifyPropertyChang("AttachH264ImageHeight"); } }
        /// <summary>
        /// 是否正在显示附加H264视频
        /// </summary>
        protected bool m_AttachH264Videoing = false;
        public bool IsShowAttachH264Video
        {
            get
            {
                return m_AttachH264Videoing;
            }
            set
            {
                m_AttachH264Videoing = value;
                NotifyPropertyChang("IsShowAttachH264Video");
            }
        }
        /// <summary>
        /// 在保存H264
        /// </summary>
        protected bool SaveAttachH264Value = false;
        public bool SaveingAttachH264
        {
            get
            {
                return SaveAttachH264Value;
            }
        }
        /// <summary>
        /// Set by Dispose(bool) implementations; nothing in this class reads it.
        /// </summary>
        protected bool m_disposed = false;
        /// <summary>
        /// Zero means no SDK session. DownLoadIniFile, UpLoadIniFile, StartCOMCheck and
        /// DeviceWorker's update calls all check it before doing any work.
        /// </summary>
        protected IntPtr m_DeviceHandle = IntPtr.Zero;
        public IntPtr DeviceHandle
        {
            get
            {
                return m_DeviceHandle;
            }
        }
        /// <summary>
        /// Created by subclasses; until then the path, length and naming setters just store values,
        /// and a later-created object must be given them explicitly.
        /// </summary>
        protected MJPEGFile.MJPEGFrameManage MJPEGVideoFile = null;
        protected PlateResultFile.PlateFile PlateDataFile = null;
        /// <summary>
        /// Seconds between timed device-info refreshes in DeviceWorker.
        /// </summary>
        protected int UpdateFrecuqte = 30;

        protected IntPtr m_RtspRecvH264Handle = IntPtr.Zero;
        protected IntPtr Func_RtspRecvH264 = IntPtr.Zero;
        protected IntPtr m_RtspRecvMJPEGHandle = IntPtr.Zero;
        protected IntPtr Func_RtspRecvMJPEG = IntPtr.Zero;
        protected DateTime m_BeginRecvH264VideoTime = DateTime.MinValue;

        /// <summary>
        /// Lock objects for the H264 and MJPEG frame and image data; the frame hooks below take the
        /// MJPEG ones.
        /// </summary>
        protected object lockH264FrameData = new object();
        protected object lockMJPEGFrameData = new object();
        protected object lockH264ImageData = new object();
        protected object lockMJPEGImageData = new object();
 
        protected const int MaxCommandSize = 30;
        /// <summary>
        /// Commands that the DeviceWorker thread reads one at a time.
        /// </summary>
        protected CommandQueque m_CommandQueue;
        /// <summary>
        /// Each flag is shared between a worker loop and its Start/Stop pair: Start sets Running,
        /// Stop sets Stop, and the loop writes Exit just before it returns.
        /// </summary>
        protected ThreadStatus m_isWork = ThreadStatus.Running;
        protected ThreadStatus m_isProcess = ThreadStatus.Running;
        protected ThreadStatus m_isSaveResult = ThreadStatus.Running;
        
        /// <summary>
        /// Each worker runs on its own background thread, so none of them keeps the process alive
        /// on shutdown.
        /// </summary>
        protected Thread m_CommandWorker = null;
        protected Thread m_DataProcessWorker = null;
        protected Thread m_ResultProcessWorker = null;

        #region
        protected bool m_MJPEGVideoing = false;
        protected bool m_H264Videoing = false;
        /// <summary>
        /// A list of delegates held for the object's lifetime, for subclass use; the constructor
        /// replaces it with a fresh list.
        /// </summary>
        protected List<Delegate> m_callbacks = new List<Delegate>();
        /// <summary>
        /// Unbounded BlockingCollections used as hand-off queues between producers and the
        /// processing threads in subclasses.
        /// </summary>
        protected BlockingCollection<DeviceManageDataSet.PlateResultRow> ComposeImageQueque = new BlockingCollection<DeviceManageDataSet.PlateResultRow>();
        protected BlockingCollection<ResultData> ResultDataQueque = new BlockingCollection<ResultData>();
        protected bool VideoCaptureH264 = false;
        protected bool VideoCaptureMJPEG = false;
        #endregion
        #endregion

        /// <summary>
        /// The constructor sets global state as well: it turns off LogToolsEx debug, error, info
        /// and warning output for the whole process.
        /// </summary>
        protected SeltedexDevice()
        {
            LogToolsEx.ShowDebug = false;
            LogToolsEx.ShowError = false;
            LogToolsEx.ShowInfo = false;
            LogToolsEx.ShowWarning = false;
            // Replaces the whole process PATH with the application's base directory, so libraries
            // loaded later by name are searched for there, and earlier PATH entries are no longer
            // seen by this process.
            Environment.SetEnvironmentVariable("Path", AppDomain.CurrentDomain.BaseDirectory, EnvironmentVariableTarget.Process);
            m_CommandQueue = new CommandQueque();
            StatusValue = DeviceStatus.断开;
            m_callbacks = new List<Delegate>();
        }

        /// <summary>
        /// Subclasses open the SDK session; the INI and COM helpers here rely on them to set
        /// m_DeviceHandle when it succeeds.
        /// </summary>
        public abstract ResultInfo ConnectDevice();
        public abstract ResultInfo DisconnectDevice(string reason);
        /// <summary>
        /// Defaults to an ordinary disconnect; subclasses can override it to tear down differently
        /// when a reconnect will follow.
        /// </summary>
        public virtual ResultInfo DisconnectDeviceForReconnect(string reason) { return DisconnectDevice(reason); }
        public abstract ResultInfo Login(string name, string pwd);
        /// <param name="fromTime">给NULL，不使用时间筛选。</param>
        /// <param name="fromNo">给NULL，不使用序号筛选。</param>
        /// <param name="endTime">给NULL，不使用时间筛选。</param>
        /// <param name="Peccancy">给NULL，不使用抓拍违规标志筛选。</param>
        /// <returns></returns>
        public abstract ResultInfo StartRecvRecordResult(DateTime? fromTime, int? fromNo, DateTime? endTime, bool? Peccancy);
        public abstract ResultInfo StopRecvRecordResult(string Reason);
        public abstract ResultInfo StartShowMJPEGVideo();
        public abstract ResultInfo StopShowMJPEGVideo(string Reason);
        public abstract ResultInfo StartSaveMJPEGVideo();
        public abstract ResultInfo StopSaveMJPEGVideo();
        public abstract ResultInfo StartShowH264Video();
        public abstract ResultInfo StopShowH264Video(string Reason);
        public abstract ResultInfo StartSaveH264Video(DateTime? fromTime, DateTime? endTime);
        public abstract ResultInfo StopSaveH264Video();
        /// <summary>
        /// Takes a batch of commands at once; what is queued and how results are reported is up to
        /// the subclass.
        /// </summary>
        public abstract ResultInfo SendCommand(params DeviceCommand[] Commands);
        /// <summary>
        /// XML转设备参数
        /// </summary>
        /// <param name="xml"></param>
        /// <param name="IsUpdate"></param>
        public abstract ResultInfo ConvertXMLToParameter(string xml,bool IsUpdate=false);
        /// <summary>
        /// 设备参数转XML
        /// </summary>
        /// <returns></returns>
        public abstract XmlDocument ConvertParameterToXML();
        /// <summary>
        /// 立即保存设备参数到设备
        /// </summary>
        /// <returns></returns>
        public abstract ResultInfo UpdateParameterToDevice();
        /// <summary>
        /// 上传设备配置文件
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public abstract ResultInfo UploadParameterToDevice(string xml);
        /// <summary>
        /// 下载设备配置文件
        /// </summary>
        /// <returns></returns>
        public abstract string DownLoadDeviceXML();

        /// <summary>
        /// The meaning of mode is left to the subclass.
        /// </summary>
        public abstract ResultInfo RestartDevice(int mode);
        public abstract ResultInfo RestoreToDefault();
        public abstract ResultInfo RestoreToFactory();
        /// <summary>
        /// 强制时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public abstract ResultInfo SyncLocalTime(DateTime time);
        public abstract ResultInfo InitDeviceInfo(bool isUpdate=false);
        /// <summary>
        /// 上传白名单列表
        /// </summary>
        /// <param name="whiteNameList"></param>
        /// <returns></returns>
        public abstract ResultInfo UpLoadWhiteNameList(string whiteNameList);
        /// <summary>
        /// 下载白名单列表
        /// </summary>
        /// <param name="whiteList"></param>
        /// <returns></returns>
        public abstract ResultInfo DownLoadWhiteNameList(ref string whiteList);
        /// <summary>
        /// 增加白名单列表
        /// </summary>
        /// <param name="whiteNameList"></param>
        /// <returns></returns>
        public abstract ResultInfo AddWhiteNameList(string whiteNameList);
        /// <summary>
        /// 删除白名单列表
        /// </summary>
        /// <param name="whiteNameList"></param>
        /// <returns></returns>
        public abstract ResultInfo DeleteWhiteNameList(string whiteNameList);

        public abstract ResultInfo GetOneWhiteNameList(string plate);

        /// <summary>
        /// Nullable struct, so a null result can mean the basic info could not be read.
        /// </summary>
        public abstract Seltedex.DeviceSDK.CDevBasicInfo? GetDevBasicInfo();

        /// <summary>
        /// Called with true by the public Dispose.
        /// </summary>
        protected abstract void Dispose(bool disposing);

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(DeviceName))
            {
                return DeviceName + Environment.NewLine + "【" + StatusValue.ToString() + "】";
            }
            return IP + Environment.NewLine + "【" + StatusValue.ToString() + "】";
        }

        /// <summary>
        /// Runs subclass cleanup and then forces a full garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.Collect();
        }
        #region 设备上传下载设置
        /// <summary>
        /// Exports the device's current parameters to an INI-style text file, keeping only keys
        /// whose Rank is at least rank. It builds its own section list from fresh device XML and
        /// does not read or change ParameterGroups.
        /// </summary>
        public virtual ResultInfo DownLoadIniFile(string fileName, int rank)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,下载设备参数失败！");
            }
            // A null result from the SDK counts as a failed download; malformed XML is caught
            // below and logged.
            string xmlcontent = ISDKDevice.GetXMLParamEx(m_DeviceHandle);
            if (xmlcontent == null)
            {
                return new ResultInfo(false, "从设备下载XML配置失败！");
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xmlcontent);
            }
            catch(Exception err)
            {
                LogToolsEx.Error2File("SmartDevice", "DownLoadIniFile Exception={0}", err);
                return new ResultInfo(false, string.Format("下载XML配置失败 异常:{0}", err.Message));
            }
            // Sections are taken from the children of the first child of the document element, not
            // from the document element itself.
            XmlNode root = doc.DocumentElement.FirstChild;
            List<ParameterSection> sections = new List<ParameterSection>();
            List<ParameterKey> keys = new List<ParameterKey>();
            // XMLToParameter numbers sections from 1 in document order; the walk below relies on
            // those IDs.
            foreach (XmlNode node in root.ChildNodes)
            {
                XMLToParameter(null, node, sections, keys);
            }
            
            // The file is overwritten with the default UTF-8 StreamWriter encoding.
            using (System.IO.StreamWriter sw = new StreamWriter(fileName, false))
            {
                foreach (ParameterSection pg in sections)
                {
                    // A section with no key of high enough rank produces no header at all,
                    // although its child sections are still considered in their own turn.
                    var ks = pg.KeySet.Where(r => r.Rank >= rank).ToList();
                    if (ks.Count > 0)
                    {
                        string path = pg.Name;
                        // Walks up through ParentSectionID until it reaches 0, which no section
                        // has. For example, a section Video under Camera becomes "Camera//Video"
                        // and is written as "[Camera\Video]".
                        var parent = sections.FirstOrDefault(r => r.SectionID == pg.ParentSectionID);
                        while (parent != null)
                        {
                            path = string.Format("{0}//{1}", parent.Name, path);
                            parent = sections.FirstOrDefault(r => r.SectionID == parent.ParentSectionID);
                        }
                        path=path.Replace("//","\\");
                        sw.WriteLine("[" + path + "]");
                     
                        foreach (ParameterKey key in ks)
                        {
                            // Writes "Name = Type:Value" padded to 80 characters, so "Brightness =
                            // INT:50" is followed by spaces up to column 80 and then the ';'
                            // separator.
                            string keystr = string.Format("{0} = {1}:{2}", key.Name, key.Type, key.Value).PadRight(80);
                            // Semicolons in CHName and Comment become spaces so that the separator
                            // written here stays the last ';' on the line, which UpLoadIniFile
                            // uses to split off the value. A STR value holding line breaks
                            // continues onto further lines before the ';'.
                            sw.WriteLine(string.Format("{0};{1} {2}",keystr , string.IsNullOrEmpty(key.CHName) ? "" : key.CHName.Replace(";", " "), string.IsNullOrEmpty(key.Comment) ? "" : key.Comment.Replace(";", " ")));
                        }
                        sw.WriteLine();
                    }
                }
                sw.Flush();
                sw.Close();
            }
            // The parsed lists were only needed for this export and are emptied before returning.
            sections.Clear();
            keys.Clear();
            return new ResultInfo(true, "下载设备参数完成！");
        }


        /// <summary>
        /// Reads an INI file in the format DownLoadIniFile writes and assigns values to matching
        /// keys already loaded in ParameterGroups; this method makes no SDK call itself. It returns
        /// success when at least one key was assigned, and logs the skipped lines.
        /// </summary>
        public virtual ResultInfo UpLoadIniFile(string fileName, int rank)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }
            try
            {

                List<string> ignored = new List<string>();
                int keycount = 0;
                int assignedCount = 0;
                // The reader uses StreamReader's default encoding detection; any I/O or parsing
                // exception not caught inside the loop ends the whole upload as a failure.
                using (StreamReader fileread = new System.IO.StreamReader(fileName))
                {
                    string line;
                    ParameterSection section = null;
                    while ((line = fileread.ReadLine()) != null)
                    {
                        line = line.Trim();
                        if (line != "")
                        {
                            int start = line.IndexOf('[');
                            int end = line.IndexOf(']');
                            // A line counts as a header only when it begins with '[' and the first
                            // ']' is its last character; anything else is treated as a key line.
                            if (start == 0 && end == line.Length - 1)
                            {

                                section = null;
                                // Headers containing NetWork, BasicInfo, TcpipCfg or System leave
                                // section null, so all keys beneath them are skipped as ignored.
                                if (!line.Contains("NetWork") && !line.Contains("BasicInfo") && !line.Contains("TcpipCfg") && !line.Contains("System"))
                                {
                                    line = line.Replace("\\", "//");
                                    // "[Camera\Video]" becomes "Camera//Video" and is split into
                                    // Camera and Video; empty segments are dropped.
                                    string[] sectionNames = line.Trim(new char[] { '[', ']' }).Split(new string[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
                                    for (int i = 0; i < sectionNames.Length; i++)
                                    {
                                        string sname = sectionNames[i];
                                        if (i == 0)
                                        {
                                            // The first name must match a top-level section
                                            // (ParentSectionID 0); each later name is looked up in
                                            // the child Sections of the previous match, and any
                                            // miss leaves section null.
                                            section = ParameterGroups.FirstOrDefault(r => r.Name == sname && r.ParentSectionID == 0);
                                        }
                                        else
                                        {
                                            if (section != null)
                                            {
                                                section = section.Sections.FirstOrDefault(r => r.Name == sname);
                                            }
                                        }
                                    }
                                }
                                // Headers, including skipped ones, never count toward keycount.
                                continue;

                            }
                            string temp = "";
                            // Keeps appending following lines until a ';' appears, which rebuilds
                            // multi-line STR values; if the file ends first, the partial text is
                            // parsed as is.
                            while (line.LastIndexOf(";") == -1 && (temp = fileread.ReadLine()) != null)
                            {
                                line = line + Environment.NewLine + temp;
                            }
                            keycount++;
                            // Everything before the first '=' is the name; a line without '=' is
                            // listed as an invalid key and skipped.
                            int position = line.IndexOf("=");
                            if (position == -1)
                            {
                                ignored.Add(line + "--无效Key");
                            }
                            else
                            {
                                string[] content = new string[2];
                                content[0] = line.Substring(0, position);
                                content[1] = line.Substring(position + 1, line.Length - position - 1);
                                // Drops the "Type:" prefix at the first colon. For " INT:50
                                // ;text" this leaves "50    ;text"; colons after the first one
                                // stay in the value.
                                if (content[1].IndexOf(':') != -1)
                                {
                                    content[1] = content[1].Substring(content[1].IndexOf(':') + 1);
                                }
                                if (section == null)
                                {
                                    ignored.Add(content[0] + "--忽略Section");
                                }
                                else
                                {
                                    string name = "";
                                    string value = "";
                                    try
                                    {
                                        name = content[0].Trim();
                                        // Takes the text before the last ';', which is the
                                        // separator because DownLoadIniFile strips semicolons from
                                        // the trailing text. "50    ;text" gives "50" after
                                        // trimming spaces and tabs.
                                        position = content[1].LastIndexOf(';');
                                        if (position != -1)
                                        {
                                            value = content[1].Substring(0, position);
                                        }
                                        else
                                        {
                                            value = content[1];
                                        }

                                        value = value.Trim().Trim('\t');
                                        // When nothing comes before the separator, the value is
                                        // taken up to the first space: "   ;x" yields "", while
                                        // ";x", which has no space, throws, and the key is
                                        // recorded as invalid.
                                        if (value.Trim() == "")
                                        {
                                            value = content[1].Substring(0, content[1].IndexOf(' '));
                                        }
                                    }
                                    catch
                                    {
                                        ignored.Add(name + "--无效Key值");
                                        continue;
                                    }


                                    // Key names are matched exactly within the chosen section
                                    // only, so a key placed under the wrong header is reported as
                                    // an invalid name.
                                    ParameterKey key = section.KeySet.FirstOrDefault(r => r.Name == name);
                                    if (key == null)
                                    {
                                        ignored.Add(name + "--无效Key名称");
                                        continue;
                                    }
                                    // Keys ranked below rank are reported as read-only along with
                                    // true ReadOnly keys, so the same rank limit that filtered the
                                    // download also guards the upload.
                                    if (key.Rank < rank || key.ReadOnly)
                                    {
                                        ignored.Add(name + "--只读Key值");
                                        continue;
                                    }
                                    try
                                    {
                                        key.Value = value.Trim();
                                        // Counts the keys that were assigned successfully.
                                        assignedCount++;
                                    }
                                    catch
                                    {
                                        ignored.Add(name + "--Key值无效");
                                        continue;
                                    }

                                }
                            }

                        }
                    }
                    fileread.Close();
                }
                // Overall success needs only one assigned key; keys skipped for other reasons only
                // show up in the Info log, not in the returned message.
                if (assignedCount > 0)
                {
                    string info = "上传设备参数完成!";

                    if (ignored.Count > 0)
                    {
                        string item = string.Join(" | ", ignored.ToArray());
                        LogToolsEx.Info2File("SmartDevice", "UpLoadIniFile:IP={0} Ignore Param={1}", IPValue, item);
                    }
                    return new ResultInfo(true, info);
                }
                else
                {
                    return new ResultInfo(false, "设备参数文件无效");
                }
            }
            catch (Exception err)
            {
                return new ResultInfo(false, string.Format("异常:{0}", err.Message));
            }

        }
        #endregion

        public virtual DeviceManageDataSet.PlateResultDataTable QueryPlateResult(string plateNo, string recorderType, string roadNo, string peccancy, string cardType, string mark, DateTime? from, DateTime? end)
        {
            try
            {
                // Opens the result database under ResultSavePath, where results are stored, for
                // this query only. Any exception is swallowed.
                using (DeviceResultDB ResultDB = new DeviceResultDB(this.ResultSavePathValue, "", false, false))
                {
                    return ResultDB.QueryPlateResult(plateNo, recorderType, roadNo, peccancy, cardType, mark, from, end);
                }
            }
            catch (Exception)
            { }
            // Reached when opening or querying the database throws, so callers cannot tell a
            // failure from a null query result.
            return null;
        }
        /// <summary>
        /// Like QueryPlateResult, it opens the database under ResultSavePath for this call only and
        /// returns null if anything throws.
        /// </summary>
        public virtual DeviceManageDataSet.ComposeFileDataTable QueryComposeFile(int DeviceResultID)
        {
            DeviceManageDataSet.ComposeFileDataTable tablecomposefile = null;
            try
            {
                using (DeviceResultDB ResultDB = new DeviceResultDB(this.ResultSavePathValue, "", false, false))
                {
                    tablecomposefile = ResultDB.QueryComposeFile(DeviceResultID);
                }
            }
            catch (Exception)
            { }
            return tablecomposefile;
        }
        
        /// <summary>
        /// The result's Success comes straight from the SDK call; only its message changes on
        /// failure.
        /// </summary>
        public virtual ResultInfo StartCOMCheck(int port, bool enable)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备..");
            }
            ResultInfo result = new ResultInfo(true, "执行串口测试模式成功.");
            result.Success = ISDKDevice.StartCOMCheck(m_DeviceHandle, port, enable);
            if (!result.Success)
            {
                result.Message = "执行串口测试模式失败.";
            }
            return result;
        }
        /// <summary>
        /// Sends the OnGetAlgCountry getter over a new CameraTcpClient to IP, without checking
        /// m_DeviceHandle, and passes isOverseas along with the three 3000 timeout arguments.
        /// </summary>
        public ResultInfo GetOverseasSelectRegion()
        {
            ResultInfo resultArea = new ResultInfo();
            CameraTcpClient gc = new CameraTcpClient(IP);
            string xmlcommand = "<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"GETTER\" Type=\"STRING\" Value=\"0\">OnGetAlgCountry</CmdName></HvCmd>\n";

            Console.WriteLine(IP + $"正在发送命令: OnGetAlgCountry...");
            // Sent and raw-response text is written to the console only, not to the log files.
            CommandResult res = gc.ExecuteXmlCommand(xmlcommand, isOverseas, 3000, 3000, 3000);
            Console.WriteLine("收到响应: \n" + res.RawXml);

            // Success means RetCode 0; RetMsg is returned as the message in both cases.
            resultArea.Success = res.RetCode==0;
            resultArea.Message = res.RetMsg;
            return resultArea;

        }
        #region SDK数据回调
        /// <summary>
        /// Overridable frame hook; the base only takes lockMJPEGImageData and returns, so overrides
        /// that touch shared image data should take the same lock.
        /// </summary>
        protected virtual void DecodeMJPEGFrame(Bitmap frame)
        {
            lock (lockMJPEGImageData)
            {

            }
        }
        /// <summary>
        /// Same pattern for raw MJPEG frames, using lockMJPEGFrameData.
        /// </summary>
        protected virtual void NewMJPEGStreamFrame(FrameData frame)
        {
            lock (lockMJPEGFrameData)
            {

            }
        }
        #endregion
        #region 配置读写
        /// <summary>
        /// Recursively turns one SECTION node into a ParameterSection, adding it to paramGroup
        /// before its children so SectionIDs follow document order from 1. For example, sibling
        /// sections A and C with B inside A get A=1, B=2, C=3. A zero ParentSectionID marks a
        /// top-level section.
        /// </summary>
        protected void XMLToParameter(ParameterSection ParentSection, XmlNode sectionNode, List<ParameterSection> paramGroup, List<ParameterKey> paramKeys)
        {
            ParameterSection section = new ParameterSection();
            // The section is added before its ID is taken, so the ID equals its 1-based position
            // in paramGroup.
            paramGroup.Add(section);
            section.SectionID = paramGroup.Count;
            // Every SECTION and KEY node needs a name attribute; a missing one throws, and nothing
            // in this method catches it.
            section.Name = sectionNode.Attributes["name"].Value.Trim();
            if (ParentSection != null)
            {
                section.Path = ParentSection.Path + "//" + section.Name;
                section.ParentSectionID = ParentSection.SectionID;
                ParentSection.Sections.Add(section);
            }
            else
            {
                section.Path = section.Name;
                section.ParentSectionID = 0;
            }
            if (sectionNode.Attributes["cname"] != null)
            {
                section.CHName = sectionNode.Attributes["cname"].Value.Trim();
            }
            int i = 0;
            foreach (XmlNode xmlnode in sectionNode.ChildNodes)
            {
                if (xmlnode.Name == "KEY")
                {
                    ParameterKey key = new ParameterKey();
                    key.ReadOnly = false;
                    key.Name = xmlnode.Attributes["name"].Value.Trim();
                    string path = string.Format("{0}//{1}", section.Name, key.Name);
                    ParameterSection tempSection = section;

                    // Builds the key's full path by walking up to the top-level section, so a key
                    // Gain in Video under Camera gets "Camera//Video//Gain".
                    while (tempSection.ParentSectionID != 0)
                    {
                        tempSection = paramGroup.First(r => r.SectionID == tempSection.ParentSectionID);
                        path = string.Format("{0}//{1}", tempSection.Name, path);
                    }
                    key.Path = path;
                    foreach (XmlNode node in xmlnode.ChildNodes)
                    {
                        switch (node.Name.ToUpper())
                        {
                            case "VALUE":
                                key.Type = node.Attributes["type"].Value.Trim();
                                try
                                {
                                    if (key.Type == "STR")
                                    {
                                        // STR values decode the "{0D0A}" marker into line breaks;
                                        // ParameterToXML encodes them back the same way.
                                        key.Value = node.InnerText.Trim().Replace("{0D0A}", System.Environment.NewLine);
                                    }
                                    else
                                    {
                                        key.Value = node.InnerText.Trim();
                                    }
                                }
                                catch
                                {
                                    // Falls back to whatever Min holds at that point, which is
                                    // null if the MIN child comes after VALUE in the XML.
                                    key.Value = key.Min;
                                }
                                // The literal "NULL" stands for an empty string, mirroring
                                // ParameterToXML, which writes "NULL" for empty STR values.
                                if (key.Type == "STR" && key.Value.Trim() == "NULL")
                                {
                                    key.Value = "";
                                }
                                break;
                            case "DEFAULT":
                                key.Default = node.InnerText.Trim();
                                break;
                            case "MIN":
                                key.Min = node.InnerText.Trim();
                                break;
                            case "MAX":
                                key.Max = node.InnerText.Trim();
                                break;
                            case "CHNAME":
                                key.CHName = node.InnerText.Trim();
                                break;
                            case "COMMENT":
                                key.Comment = node.InnerText.Trim();
                                break;
                            case "ENUM":
                                // Parses "number:label" pairs separated by ';'. For example,
                                // "0:Off;1:On" adds (Off, 0) and (On, 1), and a pair whose number
                                // part does not parse is skipped.
                                string[] itemstr = node.InnerText.Trim().Split(';');
                                for (int j = 0; j < itemstr.Length; j++)
                                {
                                    string[] itemvs = itemstr[j].Split(':');
                                    // i is shared by ENUM, ONLYREAD and RANK parsing; each use
                                    // writes it before reading, so the value does not carry over
                                    // between them.
                                    if (int.TryParse(itemvs[0].Trim(), out i))
                                    {
                                        key.AddEnumItem(new EnumItem(itemvs[1].Trim(), i));
                                    }
                                }
                                break;
                            case "ONLYREAD":
                                if (int.TryParse(node.InnerText, out i))
                                {
                                    key.ReadOnly = (i == 1);
                                }
                                break;
                            case "RANK":
                                if (int.TryParse(node.InnerText, out i))
                                {
                                    key.Rank = i;
                                }
                                break;
                        }
                    }
                    // Keys without a positive Rank are left out of both lists, while their section
                    // remains in the tree with whatever keys did qualify.
                    if (key.Rank > 0)
                    {
                        paramKeys.Add(key);
                        section.KeySet.Add(key);
                    }
                }
                else if (xmlnode.Name == "SECTION")
                {
                    // Nested sections are processed in place, so their IDs are assigned before any
                    // later sibling of this section.
                    XMLToParameter(section, xmlnode, paramGroup, paramKeys);
                }
            }
        }
       
        /// <summary>
        /// Writes ParentSection, which is the section being serialized, as a SECTION element under
        /// root, with its keys first and then its child sections recursively. This is the inverse
        /// of XMLToParameter.
        /// </summary>
        protected void ParameterToXML(ParameterSection ParentSection, XmlElement root, XmlDocument xmlDoc)
        {
            XmlElement elenode = xmlDoc.CreateElement("SECTION");
            elenode.SetAttribute("name", ParentSection.Name);
            if (!string.IsNullOrEmpty(ParentSection.CHName))
            {
                elenode.SetAttribute("cname", ParentSection.CHName);
            }
            else
            {
                // An empty cname attribute is always written so that every SECTION carries one.
                elenode.SetAttribute("cname", "");
            }
            root.AppendChild(elenode);
            XmlElement subnode;
            foreach (ParameterKey key in ParentSection.KeySet)
            {
                XmlElement kenode = xmlDoc.CreateElement("KEY");
                kenode.SetAttribute("name", key.Name);
                if (key.Value != null)
                {
                    subnode = xmlDoc.CreateElement("VALUE");
                    subnode.IsEmpty = false;
                    subnode.SetAttribute("type", key.Type);
                    if (key.Type == "STR")
                    {
                        if (key.Value != null)
                        {
                            // STR values are normalized on the key object itself, so serializing
                            // changes key.Value in memory as well.
                            key.Value = key.Value.Trim();
                        }
                        if (string.IsNullOrEmpty(key.Value))
                        {
                            key.Value = "NULL";
                        }

                        // '<', '>' and '&' are replaced with spaces rather than escaped, and a key
                        // named STRING in any case also loses '[' and ']'.
                        key.Value = key.Value.Replace('<', ' ').Replace('>', ' ').Replace('&', ' ');
                        if (key.Name.ToUpper() == "STRING")
                        {
                            key.Value = key.Value.Replace('[', ' ').Replace(']', ' ');
                        }
                        // Line breaks become "{0D0A}" so that XMLToParameter restores them when
                        // reading.
                        XmlText text = xmlDoc.CreateTextNode(key.Value.Replace(System.Environment.NewLine, "{0D0A}"));
                        subnode.AppendChild(text);
                    }
                    else
                    {
                        subnode.InnerText = key.Value;
                    }
                    kenode.AppendChild(subnode);
                }
                if (key.CHName != null)
                {
                    subnode = xmlDoc.CreateElement("CHNAME");
                    subnode.IsEmpty = false;
                    subnode.SetAttribute("type", "STR");
                    subnode.InnerText = key.CHName;
                    kenode.AppendChild(subnode);
                }
                if (key.Comment != null)
                {
                    subnode = xmlDoc.CreateElement("COMMENT");
                    subnode.IsEmpty = false;
                    subnode.SetAttribute("type", "STR");
                    // An empty comment still produces an empty, non-self-closing COMMENT element.
                    if (string.IsNullOrEmpty(key.Comment))
                    {
                        subnode.InnerXml = key.Comment;
                    }
                    else
                    {
                        subnode.InnerText = key.Comment;
                    }
                    kenode.AppendChild(subnode);
                }
                if (key.Default != null)
                {
                    subnode = xmlDoc.CreateElement("DEFAULT");
                    subnode.IsEmpty = false;
                    // ENUM keys store numeric indexes, so their DEFAULT, MIN and MAX are typed
                    // INT.
                    subnode.SetAttribute("type", key.Type == "ENUM" ? "INT" : key.Type);
                    subnode.InnerText = key.Default;
                    kenode.AppendChild(subnode);
                }
                if (key.Min != null)
                {
                    subnode = xmlDoc.CreateElement("MIN");
                    subnode.IsEmpty = false;
                    subnode.SetAttribute("type", key.Type == "ENUM" ? "INT" : key.Type);
                    subnode.InnerText = key.Min;
                    kenode.AppendChild(subnode);
                }
                if (key.Max != null)
                {
                    subnode = xmlDoc.CreateElement("MAX");
                    subnode.IsEmpty = false;
                    subnode.SetAttribute("type", key.Type == "ENUM" ? "INT" : key.Type);
                    subnode.InnerText = key.Max;
                    kenode.AppendChild(subnode);
                }
                subnode = xmlDoc.CreateElement("RANK");
                subnode.IsEmpty = false;
                subnode.SetAttribute("type", "INT");
                subnode.InnerText = key.Rank.ToString();
                kenode.AppendChild(subnode);
                if (key.Type == "ENUM")
                {
                    subnode = xmlDoc.CreateElement("ENUM");
                    subnode.IsEmpty = false;
                    subnode.SetAttribute("type", "STR");
                    // Items are joined with ';' using EnumItem's string form, which must match the
                    // "number:label" pairs that XMLToParameter parses.
                    subnode.InnerText = string.Join<EnumItem>(";", key.Enum);
                    kenode.AppendChild(subnode);
                }
                subnode = xmlDoc.CreateElement("ONLYREAD");
                subnode.IsEmpty = false;
                subnode.SetAttribute("type", "INT");
                subnode.InnerText = key.ReadOnly ? "1" : "0";
                kenode.AppendChild(subnode);
                elenode.AppendChild(kenode);
            }
            // Recursion follows the Sections tree, not the flat list, so only sections reachable
            // from here are written.
            foreach (ParameterSection section in ParentSection.Sections)
            {
                ParameterToXML(section, elenode, xmlDoc);
            }
        }
        #endregion
        /// <summary>
        /// Returns whether the event was queued; with no subscribers it does nothing and returns
        /// false.
        /// </summary>
        protected virtual bool FireCMDExcuteEvent(object sender, DeviceCommand cmd, bool ExcuteResult)
        {
            if (NotifyCMDExcuted != null)
            {
                CommandEvent args = new CommandEvent(sender, cmd, ExcuteResult);
                // Each notification is queued on its own ThreadPool work item, so the calling
                // worker is never blocked by handlers.
                return ThreadPool.QueueUserWorkItem(FireEvent, args);
            }
            return false;
        }
        private void FireEvent(object parameter)
        {
            CommandEvent args = (CommandEvent)parameter;
            // Subscribers are checked again because they may have been removed before the pool
            // thread runs; the handler is read once, so the last one leaving in between is no fault.
            if (NotifyCMDExcuted != null)
            {
                this.NotifyCMDExcuted?.Invoke(args.Sender, args.Command, args.Result);
            }
        }
        /// <summary>
        /// Overridable hook; the base reports success without doing anything, and DeviceWorker sets
        /// cmd.IsSuccess from this return value.
        /// </summary>
        protected virtual bool ProcessCommand(SeltedexDevice Device, DeviceCommand dcCommand)
        {
            return true;
        }
        /// <summary>
        /// Called by DeviceWorker at most once every UpdateFrecuqte seconds; a non-null command it
        /// returns is passed to listeners using that command's own IsSuccess.
        /// </summary>
        protected virtual bool TimerUpdateDeviceInfo(SeltedexDevice Device, out DeviceCommand dcCommand)
        {
            dcCommand = null;
            return true;
        }

        /// <summary>
        /// Called on every pass while the handle is set; DeviceWorker ignores the return value and
        /// reacts only to a non-null command.
        /// </summary>
        protected virtual bool RealTimeUpdates(SeltedexDevice Device, out DeviceCommand dcCommand)
        {
            dcCommand = null;
            return false;
        }
        /// <summary>
        /// Command loop run on m_CommandWorker until m_isWork leaves Running. On each pass it polls
        /// real-time updates, handles at most one queued command, runs the timed refresh only when
        /// no command was handled, and sleeps 300 ms only when nothing was done.
        /// </summary>
        protected void DeviceWorker(object parameter)
        {
            SeltedexDevice Device = parameter as SeltedexDevice;
            // Starts UpdateFrecuqte+1 seconds in the past (31 with the default 30), so the first
            // idle pass with a handle refreshes at once.
            DateTime dtTimeUpdateDeviceInfo = DateTime.Now.AddSeconds(-UpdateFrecuqte - 1);
            DeviceCommand cmd = null;

            bool isWrited = false; //true:已执行过命令
            bool isSuccess = false;
            while (m_isWork == ThreadStatus.Running)
            {
                try
                {
                    isWrited = false;
                    try
                    {
                        if (m_DeviceHandle != IntPtr.Zero)
                        {
                            // Exceptions here are swallowed so that a failed poll cannot stop
                            // queued commands from being processed.
                            RealTimeUpdates(Device, out cmd);
                            if (cmd != null)
                            {
                                FireCMDExcuteEvent(Device, cmd, cmd.IsSuccess);
                                cmd = null;
                            }
                        }
                    }
                    catch
                    {
                        //获取设备信息异常响应.
                    }

                    // Commands take priority: a pass that handles one skips the timed refresh and
                    // does not sleep, so a busy queue can delay refreshes.
                    cmd = m_CommandQueue.ReadCommand();
                    //优先处理命令
                    if (cmd != null)
                    {
                        isSuccess = ProcessCommand(Device, cmd);
                        string notifyinfo = isSuccess ? cmd.SuccessMessage : cmd.FailMessage;
                        if (!string.IsNullOrEmpty(notifyinfo))
                        {
                            Device.NotifyResult = notifyinfo;
                        }
                        // IsSuccess is set before the event so that handlers and later readers of
                        // the command see the same outcome.
                        cmd.IsSuccess = isSuccess;
                        FireCMDExcuteEvent(Device, cmd, cmd.IsSuccess);
                        cmd = null;
                        isWrited = true;
                    }
                    TimeSpan tsTimeElapsed = DateTime.Now - dtTimeUpdateDeviceInfo;
                    // Math.Abs also triggers a refresh when the clock moves backwards, since the
                    // elapsed time then turns negative.
                    if (!isWrited && Math.Abs(tsTimeElapsed.TotalSeconds) > UpdateFrecuqte && m_DeviceHandle != IntPtr.Zero)
                    {
                        isWrited = true;
                        dtTimeUpdateDeviceInfo = DateTime.Now;
                        try
                        {
                            TimerUpdateDeviceInfo(Device, out cmd);
                        }
                        catch
                        { 
                            //获取命令异常响应.
                        }
                        if (cmd != null)
                        {
                            FireCMDExcuteEvent(Device, cmd, cmd.IsSuccess);
                            cmd = null;
                        }
                    }//定时刷新设备信息
                    // With no sleep after work, a queue with several commands is drained back to
                    // back.
                    if (!isWrited)
                    {
                        Thread.Sleep(300);
                    }
                }
                catch (Exception err)
                {
                    string exception = err.Message;
                    if (err.InnerException != null)
                    {
                        exception = exception + " " + err.InnerException.Message;
                    }
                    LogToolsEx.Error2File("SmartDevice", "Thread CommandQueueWorker Exception={0}", err);
                    Device.NotifyResult = string.Format("【{0}】异常:{1}", IPValue, exception);
                    // cmd is non-null here only if ProcessCommand or the code right after it
                    // threw; that command is then reported as failed, with the exception text in
                    // both messages.
                    if (cmd != null)
                    {
                        cmd.IsSuccess = false;
                        cmd.SuccessMessage = cmd.FailMessage = string.Format("【{0}】异常:{1}", IPValue, exception);
                        FireCMDExcuteEvent(Device, cmd, cmd.IsSuccess);
                    }
                }
            }
            // The Exit write is what StopWorkerThread waits for.
            m_isWork = ThreadStatus.Exit;
        }
        /// <summary>
        /// If the worker is alive and running, it does nothing; otherwise it starts a new
        /// background thread with a 512 KB stack.
        /// </summary>
        protected void StartWorkerThread(object parameter)
        {
            if (m_CommandWorker != null && m_CommandWorker.IsAlive && m_isWork == ThreadStatus.Running)
            {
                m_isWork = ThreadStatus.Running;
                return;
            }
            m_isWork = ThreadStatus.Running;
            m_CommandWorker = new Thread(new ParameterizedThreadStart(DeviceWorker), 1024 * 512);
            m_CommandWorker.Name = "Work Thread";
            m_CommandWorker.IsBackground = true;
            m_CommandWorker.Start(parameter);
        }
        /// <summary>
        /// Signals the loop to stop. When Waited is true it polls every 300 ms for up to 60 s for
        /// Exit and aborts the thread if it never arrives. When Waited is false it returns at once
        /// and the thread ends on its next loop check.
        /// </summary>
        protected void StopWorkerThread(bool Waited)
        {
            m_isWork = ThreadStatus.Stop;
            if (Waited && m_CommandWorker != null)
            {
                DateTime dtThreadWating = DateTime.Now;
                // Stop is written again on every poll while waiting for the worker to publish
                // Exit.
                while (m_isWork != ThreadStatus.Exit && (DateTime.Now - dtThreadWating).TotalMilliseconds < 60000)
                {
                    m_isWork = ThreadStatus.Stop;
                    Thread.Sleep(300);
                }
                if (m_isWork != ThreadStatus.Exit && m_CommandWorker != null)
                {
                    m_CommandWorker.Abort();//关闭断连等待.
                }
            }
            // The reference is dropped in both modes, so a later StartWorkerThread always creates
            // a new thread.
            m_CommandWorker = null;
        }
        /// <summary>
        /// Overridable per-pass work for ProcessWorker; the base does nothing.
        /// </summary>
        protected virtual void ProcessData(SeltedexDevice Device)
        {
        }
        /// <summary>
        /// Calls ProcessData every 100 ms. Unlike ProcessResultWorker, it catches no exceptions, so
        /// an override that throws ends this thread without writing Exit.
        /// </summary>
        protected void ProcessWorker(object parameter)
        {
            SeltedexDevice Device = parameter as SeltedexDevice;

            while (m_isProcess == ThreadStatus.Running)
            {
                ProcessData(Device);
                Thread.Sleep(100);
            }
            m_isProcess = ThreadStatus.Exit;
        }
        /// <summary>
        /// Same start rule as StartWorkerThread, with a thread named "Compose Image".
        /// </summary>
        protected void StartDataProcessThread(object parameter)
        {
            if (m_DataProcessWorker != null && m_DataProcessWorker.IsAlive && m_isProcess == ThreadStatus.Running)
            {
                m_isProcess = ThreadStatus.Running;
                return;
            }
            m_isProcess = ThreadStatus.Running;
            m_DataProcessWorker = new Thread(new ParameterizedThreadStart(ProcessWorker), 1024 * 512);
            m_DataProcessWorker.Name = "Compose Image";
            m_DataProcessWorker.IsBackground = true;
            m_DataProcessWorker.Start(parameter);
        }
        /// <summary>
        /// Same stop procedure as StopWorkerThread: signal, optionally wait up to 60 s, abort if
        /// needed, then drop the reference.
        /// </summary>
        protected void StopDataProcessThread(bool Waited)
        {
            m_isProcess = ThreadStatus.Stop;
            if (Waited && m_DataProcessWorker != null)
            {
                DateTime dtThreadWating = DateTime.Now;
                while (m_isProcess != ThreadStatus.Exit && (DateTime.Now - dtThreadWating).TotalMilliseconds < 60000)
                {
                    m_isProcess = ThreadStatus.Stop;
                    Thread.Sleep(300);
                }
                if (m_isProcess != ThreadStatus.Exit)
                {
                    m_DataProcessWorker.Abort();//关闭断连等待.
                }
            }
            m_DataProcessWorker = null;

        }
        /// <summary>
        /// Overridable per-pass work for ProcessResultWorker; the base does nothing.
        /// </summary>
        protected virtual void ProcessResultData(SeltedexDevice Device)
        {
        }
        /// <summary>
        /// Calls ProcessResultData every 20 ms until m_isSaveResult leaves Running, then writes
        /// Exit for StopResultProcessThread.
        /// </summary>
        protected void ProcessResultWorker(object parameter)
        {
            SeltedexDevice Device = parameter as SeltedexDevice;

            while (m_isSaveResult == ThreadStatus.Running)
            {
                try
                {
                    ProcessResultData(Device);
                }
                catch (Exception err)
                {
                    // Exceptions are logged and the loop continues, so one bad result does not
                    // stop later ones from being saved.
                    LogToolsEx.Error2File("SmartDevice", "ProcessResultWorker Exception={0}", err);
                }
                Thread.Sleep(20);
            }
            m_isSaveResult = ThreadStatus.Exit;
        }
        /// <summary>
        /// Same start rule as the other workers, with a thread named "Result Data Save Thread".
        /// </summary>
        protected void StartResultProcessThread(object parameter)
        {
            if (m_ResultProcessWorker != null && m_ResultProcessWorker.IsAlive && m_isSaveResult == ThreadStatus.Running)
            {
                m_isSaveResult = ThreadStatus.Running;
                return;
            }
            m_isSaveResult = ThreadStatus.Running;
            m_ResultProcessWorker = new Thread(new ParameterizedThreadStart(ProcessResultWorker), 1024 * 512);
            m_ResultProcessWorker.Name = "Result Data Save Thread";
            m_ResultProcessWorker.IsBackground = true;
            m_ResultProcessWorker.Start(parameter);
        }
        /// <summary>
        /// Same signal, wait, abort and release sequence as the other Stop methods, applied to the
        /// result thread.
        /// </summary>
        protected void StopResultProcessThread(bool Waited)
        {
            m_isSaveResult = ThreadStatus.Stop;
            if (Waited && m_ResultProcessWorker != null)
            {
                DateTime dtThreadWating = DateTime.Now;
                while (m_isSaveResult != ThreadStatus.Exit && (DateTime.Now - dtThreadWating).TotalMilliseconds < 60000)
                {
                    m_isSaveResult = ThreadStatus.Stop;
                    Thread.Sleep(300);
                }
                if (m_isSaveResult != ThreadStatus.Exit)
                {
                    m_ResultProcessWorker.Abort();//关闭断连等待.
                }
            }
            m_ResultProcessWorker = null;

        }

    }
}
