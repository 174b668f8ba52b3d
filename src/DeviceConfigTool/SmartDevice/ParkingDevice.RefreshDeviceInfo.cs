/*
 * Reads the device's current settings through the SDK, using m_DeviceHandle, and copies them into
 * the ParameterKey entries of Parameters, which are matched by exact Path text. It also sets the
 * identity and version properties and the Current* camera values. The reads run in a fixed order:
 * basic info, camera basic info, camera state, AGC zones, AE scene, video state, three OSD
 * channels with the second-stream bit rate, AWB and auto-control modes, and H264 resolution. Each
 * read changes only the keys whose paths it names, and a path missing from Parameters is skipped.
 * Afterwards every entry in Parameters is saved, including any whose value no read touched.
 */
using DeviceConfigTool.CommonUtilityTool;
using Seltedex.DeviceSDK;
using Seltedex.SmartDevice;
using System;
using System.Linq;

namespace DeviceConfigTool.SmartDevice
{
    partial class ParkingDevice : SeltedexDevice
    {
        /// <summary>
        /// Reads every setting the device reports and copies it into the matching Parameters
        /// entries. Each section has its own try/catch, so one failed SDK call only skips the rest
        /// of that section. The later sections still run and the save at the end still happens. The
        /// returned ResultInfo is built with true unless the final save throws. Section errors show up
        /// only in NotifyResult and the log, not in the return value.
        /// </summary>
        private ResultInfo RefreshDeviceInfo()
        {
            // Every path that reaches the return assigns this, either the completion line after
            // the save loop or the outer catch, so it is never returned as null.
            ResultInfo result = null;
            try
            {
                // Both are passed by ref further down, so C# requires them to be assigned first;
                // the reset to 0 just before the AWB read does that.
                int workMode;
                int videoResolution;

                #region Basic Parameter
                //更新基本参数
                try
                {
                    // A null result means the SDK gave no basic info. None of the identity
                    // properties or TCP/IP keys change then, and their earlier values are what the
                    // final save writes.
                    CDevBasicInfo? _basicInfo = ISDKDevice.GetDevBasicInfo(m_DeviceHandle);
                    if (_basicInfo != null)
                    {
                        // The properties are set in the order shown. If one of these reads throws,
                        // everything above it keeps its new value and everything below keeps the
                        // old one.
                        ModelVersion = _basicInfo.Value.szModelVersion;
                        ProductName = _basicInfo.Value.szDevType;
                        WorkMode = _basicInfo.Value.szWorkMode;
                        DevVersion = _basicInfo.Value.szDevVersion;
                        // Upper-casing keeps the stored MAC the same whatever case the device
                        // uses. If szMac were null, ToUpper would throw here, and the IP, mask,
                        // gateway, serial number and version fields below would be skipped.
                        MAC = _basicInfo.Value.szMac.ToUpper();
                        // The lookup is an exact, case-sensitive match on Path with
                        // FirstOrDefault. When several entries share a path only the first is
                        // updated, and when none matches the device value is dropped without
                        // error.
                        ParameterKey _ipParaKey = (from r in Parameters where r.Path == "System//TcpipCfg//CommIPAddr" select r).FirstOrDefault<ParameterKey>();
                        if (_ipParaKey != null)
                        {
                            _ipParaKey.Value = _basicInfo.Value.szIP;
                        }

                        ParameterKey _maskParaKey = (from r in Parameters where r.Path == "System//TcpipCfg//CommMask" select r).FirstOrDefault<ParameterKey>();
                        if (_maskParaKey != null)
                        {
                            _maskParaKey.Value = _basicInfo.Value.szMask;
                        }

                        ParameterKey _gatewayParaKey = (from r in Parameters where r.Path == "System//TcpipCfg//CommGateway" select r).FirstOrDefault<ParameterKey>();
                        if (_gatewayParaKey != null)
                        {
                            _gatewayParaKey.Value = _basicInfo.Value.szGateway;
                        }
                        DeviceSN = _basicInfo.Value.szSN;
                        BackupVersion = _basicInfo.Value.szBackupVersion;
                        FPGAVersion = _basicInfo.Value.szFPGAVersion;
                        KernelVersion = _basicInfo.Value.szKernelVersion;
                        UbootVersion = _basicInfo.Value.szUbootVersion;
                        FirwareVersion = _basicInfo.Value.szFirmwareVersion;
                        DotNetVersion = _basicInfo.Value.szNetPackageVersion;
                    }
                }
                catch (Exception ex)
                {
                    // Every section catch overwrites NotifyResult, so after several failures it
                    // holds only the last message while the log file keeps each one.
                    NotifyResult = string.Format("更新设备基本信息 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {
                    // In this section the H and L paths take the maximum and minimum limits:
                    // nAGCShutterMax goes to AGCShutterHOri, nAGCShutterMin to AGCShutterLOri, and
                    // the gain pair works the same way.
                    CCameraBasicInfo? _cameraBasicInfo = ISDKDevice.GetCameraBasicInfo(m_DeviceHandle);
                    if (_cameraBasicInfo != null)
                    {
                        // One variable is reused for every lookup in the section, and each query
                        // replaces the previous match, including with null when a path is absent.
                        ParameterKey _matchParaKey = null;
                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCEnable" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            // Values are stored as their ToString() text, so the save and any
                            // later reader of the key see strings, not numbers.
                            _matchParaKey.Value = _cameraBasicInfo.Value.fAGCEnable.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCTh" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraBasicInfo.Value.nAGCLightBaseLine.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCShutterHOri" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraBasicInfo.Value.nAGCShutterMax.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCShutterLOri" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraBasicInfo.Value.nAGCShutterMin.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCGainHOri" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraBasicInfo.Value.nAGCGainMax.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCGainLOri" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraBasicInfo.Value.nAGCGainMin.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//AWBEnable" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraBasicInfo.Value.fAWBEnable.ToString();
                        }
                    }

                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("更新相机基本信息 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }
                #endregion

                #region CamApp


                try
                {
                    // Camera state holds the live shutter, gain and RGB gains. Each value goes to
                    // its CamApp key and also to a Current* property.
                    CCameraState? _cameraState = ISDKDevice.GetCameraState(m_DeviceHandle);
                    if (_cameraState != null)
                    {
                        ParameterKey _matchParaKey = null;
                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//Shutter" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraState.Value.nShutter.ToString();
                        }
                        // The Current* property is set even when its CamApp key is missing from
                        // Parameters. The property then follows the device while the stored
                        // parameter keeps its old value.
                        CurrentShutter = _cameraState.Value.nShutter;

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//Gain" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraState.Value.nGain.ToString();
                        }
                        CurrentGrain = _cameraState.Value.nGain;

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//GainR" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraState.Value.nGainR.ToString();
                        }
                        CurrentR = _cameraState.Value.nGainR;

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//GainG" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraState.Value.nGainG.ToString();
                        }
                        CurrentG = _cameraState.Value.nGainG;

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//GainB" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _cameraState.Value.nGainB.ToString();
                        }
                        CurrentB = _cameraState.Value.nGainB;
                    }
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("GetCameraState 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo" + result.Message);
                }

                try
                {
                    // Zone values are positional: element 0 belongs to AGC1 and element 15 to
                    // AGC16.
                    int[] phAGCZone = ISDKDevice.GetAGCZone(m_DeviceHandle);
                    if (phAGCZone != null)
                    {
                        // The loop always reads 16 entries. If the array is shorter, say 9
                        // elements, AGC1 to AGC9 are updated and i = 10 throws
                        // IndexOutOfRangeException, which the catch handles while AGC10 to AGC16
                        // keep their old values. Elements past the sixteenth are ignored.
                        for (int i = 1; i <= 16; i++)
                        {
                            ParameterKey _matchParaKey = (from r in Parameters where r.Path == string.Format("CamApp//AGCZone//AGC{0}", i) select r).FirstOrDefault<ParameterKey>();
                            if (_matchParaKey != null)
                            {
                                _matchParaKey.Value = phAGCZone[i - 1].ToString();
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("设置测光区域 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {
                    // The key is written only when the call reports success, so a failed read
                    // leaves CamApp//AGCScene unchanged instead of storing the initial 0.
                    int pnScene = 0;
                    bool isOK = ISDKDevice.GetAEScene(m_DeviceHandle, ref pnScene);
                    if (isOK)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "CamApp//AGCScene" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = pnScene.ToString();
                        }
                    }

                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("设置情景模式 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {

                    // Each video value gets a lower bound from its key. The key's Min is parsed as
                    // an int, and when the device reports less than that, the Min text itself is
                    // stored instead of the reported number.
                    CVideoState? _videoState = ISDKDevice.GetVideoState(m_DeviceHandle);
                    if (_videoState != null)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "CamApp//CVBSMode" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            // For example, with Min "1" a reported 0 stores "1" and a reported 3
                            // stores "3". Nothing caps the value from above. If Min is null or not
                            // an integer, int.Parse throws and the remaining video keys in this
                            // section are skipped.
                            _matchParaKey.Value = _videoState.Value.nCVBSDisplayMode < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.nCVBSDisplayMode.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//JpegAutoCompressEnable" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            // fAutoJpegCompressEnable goes through the same int comparison as the
                            // sizes and rates, so it is stored as numeric text under the same Min
                            // bound.
                            _matchParaKey.Value = _videoState.Value.fAutoJpegCompressEnable < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.fAutoJpegCompressEnable.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//JpegExpectSize" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _videoState.Value.nJpegFileSize < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.nJpegFileSize.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//JpegCompressRateHigh" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _videoState.Value.nJpegCompressMaxRate < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.nJpegCompressMaxRate.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//JpegCompressRateLow" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _videoState.Value.nJpegCompressMinRate < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.nJpegCompressMinRate.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//JpegCompressRate" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _videoState.Value.nJpegCompressRate < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.nJpegCompressRate.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "CamApp//TargetBitRate" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            // The main-stream bit rate gets the same Min bound as the fields
                            // above. The second stream's rate is read separately below and is
                            // stored without any bound.
                            _matchParaKey.Value = _videoState.Value.nH264BitRate < int.Parse(_matchParaKey.Min) ? _matchParaKey.Min : _videoState.Value.nH264BitRate.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("更新视频基本信息 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }


                #endregion

                #region Overlay

                try
                {
                    // The second argument picks the OSD channel: 0 fills the H264 keys here, 2 the
                    // H264Second keys and 1 the JPEG keys further down. A channel number and its
                    // path prefix must be changed together.
                    COSDInfo? _osdInfo = ISDKDevice.GetOSDInfo(m_DeviceHandle, 0);
                    if (_osdInfo != null)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//Enable" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.fEnable.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//DateTime" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.fTimeStampEnable.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//String" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            // The overlay text is copied without conversion, so whatever text the
                            // device reports, even an empty one, replaces the stored string.
                            _matchParaKey.Value = _osdInfo.Value.szText;
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//Size" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontSize.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//X" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nPosX.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//Y" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nPosY.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//R" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorR.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//G" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorG.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264//B" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorB.ToString();
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("更新H264字符叠加 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {
                    int secondBitRate = 0;
                    // secondBitRate receives the second stream's H264 bit rate, which goes to
                    // CamApp//TargetBitRateSecond.
                    bool isOK = ISDKDevice.GetH264SecondBitRate(m_DeviceHandle, ref secondBitRate);
                    // Only a successful read writes CamApp//TargetBitRateSecond. When the read
                    // fails, the stored value stays as it was.
                    if (isOK)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "CamApp//TargetBitRateSecond" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = secondBitRate.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("更新H264分辨率 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {
                    // Channel 2 is read before channel 1. The sections do not depend on each
                    // other, so this order only decides which failure message NotifyResult ends up
                    // holding.
                    COSDInfo? _osdInfo = ISDKDevice.GetOSDInfo(m_DeviceHandle, 2);
                    if (_osdInfo != null)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//Enable" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.fEnable.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//DateTime" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.fTimeStampEnable.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//String" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.szText;
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//Size" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontSize.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//X" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nPosX.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//Y" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nPosY.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//R" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorR.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//G" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorG.ToString();
                        }
                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//H264Second//B" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorB.ToString();
                        }
                    }

                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("更新第二路H264字符叠加 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {
                    // Channel 1 uses the same field layout as the two H264 channels and maps it
                    // onto the JPEG overlay paths.
                    COSDInfo? _osdInfo = ISDKDevice.GetOSDInfo(m_DeviceHandle, 1);
                    if (_osdInfo != null)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//Enable" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.fEnable.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//DateTime" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.fTimeStampEnable.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//String" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.szText;
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//Size" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontSize.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//X" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nPosX.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//Y" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nPosY.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//R" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorR.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//G" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorG.ToString();
                        }

                        _matchParaKey = (from r in Parameters where r.Path == "Overlay//JPEG//B" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = _osdInfo.Value.nFontColorB.ToString();
                        }
                    }

                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("更新MJPEG字符叠加 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                // These resets happen only here. workMode is shared by the AWB read and the
                // auto-control read that follows, so the auto-control call receives whatever value
                // the AWB call left in it.
                workMode = 0;
                videoResolution = 0;
                try
                {
                    // On success the AWB mode is written at once. The auto-control read below may
                    // then overwrite workMode, but that does not change the key already set here.
                    bool isOK = ISDKDevice.GetAWBWorkMode(m_DeviceHandle, ref workMode);
                    if (isOK)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "CamApp//AWBWorkMode" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = workMode.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("GetAWBWorkMode 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }

                try
                {
                    // CamApp//AutoControlAll gets a value only when this call reports success. On
                    // failure workMode may still hold the AWB mode, but it is not written
                    // anywhere.
                    bool isOK = ISDKDevice.GetAutoControlCammeraEnable(m_DeviceHandle, ref workMode);
                    if (isOK)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "CamApp//AutoControlAll" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            _matchParaKey.Value = workMode.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("GetAutoControlCammeraEnable 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo " + result.Message);
                }

                try
                {
                    // The device reports the resolution as a line count, which the code below
                    // turns into the option index stored under CamApp//Resolution.
                    bool isOK = ISDKDevice.GetH264Resolution(m_DeviceHandle, ref videoResolution);
                    if (isOK)
                    {
                        ParameterKey _matchParaKey = (from r in Parameters where r.Path == "CamApp//Resolution" select r).FirstOrDefault<ParameterKey>();
                        if (_matchParaKey != null)
                        {
                            // Every branch below overwrites this default: 1080 gives "0", 720
                            // gives "1", 540 gives "3", and any other count, such as 480, gives
                            // "-1". No count maps to "2".
                            string pnVideoResolution = "1";
                            if (videoResolution == 1080)
                            {
                                pnVideoResolution = "0";
                            }
                            else if (videoResolution == 720)
                            {
                                pnVideoResolution = "1";
                            }
                            else if (videoResolution == 540)
                            {
                                pnVideoResolution = "3";
                            }
                            else
                            {
                                pnVideoResolution = "-1";
                            }
                            _matchParaKey.Value = pnVideoResolution;
                        }
                    }
                }
                catch (Exception ex)
                {
                    NotifyResult = string.Format("GetH264Resolution 异常:{0}", ex.Message);
                    result = new ResultInfo(true, NotifyResult);
                    LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
                }
                #endregion

                //保存到数据库
                foreach (ParameterKey _parameter in Parameters)
                {
                    // Entries are saved in list order. If one save throws, the entries after it
                    // are not saved and the outer catch produces a false result.
                    _parameter.SaveParameterKey();
                }

                // This line does not reset NotifyResult, so after a run with section failures
                // NotifyResult still holds the last section's error while the returned message
                // reports completion.
                result = new ResultInfo(true, "获取设备信息完成.");
            }
            catch (Exception ex)
            {
                // Besides a failing save, this also catches an exception thrown inside a section
                // catch block, such as from the logger. That ends the refresh at that point, and
                // the save loop is skipped.
                NotifyResult = string.Format("获取设备参数 异常:{0}", ex.Message);
                result = new ResultInfo(false, NotifyResult);
                LogToolsEx.Error2File(LOGFILE, "RefreshDeviceInfo:" + result.Message);
            }
            return result;
        }
    }
}
