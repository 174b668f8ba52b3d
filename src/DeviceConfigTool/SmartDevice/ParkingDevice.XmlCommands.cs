/*
 * Sends single configuration commands to a connected parking device as small XML "HvCmd" documents
 * over TCP. Every public command method follows the same path: it refuses to run when
 * m_DeviceHandle is zero, builds one CmdName element with a Class (SETTER or GETTER), a Type, a
 * Value attribute and the command name, and opens a new CameraTcpClient to IP. It then sends the
 * command through ExecuteXmlCommand and turns the returned RetCode into a ResultInfo. The getter
 * methods also hand RetMsg back through a ref parameter. Dispose tears down the device state that
 * the other parts of this partial class share.
 */
using DeviceConfigTool.CommonUtilityTool;
using Seltedex.SmartDevice;
using System;
using System.Security;

namespace DeviceConfigTool.SmartDevice
{
    #region 摄像机设备类

    /// <summary>
    /// 标志设备
    /// </summary>
    internal partial class ParkingDevice : SeltedexDevice
    {
        /// <summary>
        /// 设置LED广告
        /// </summary>
        /// <param name="strConfig"></param>
        /// <returns></returns>
        public ResultInfo SetLedAdConfig(string strConfig)
        {
            // The handle is only a gate here: the command itself goes over a fresh TCP connection
            // to IP. So a device must already be connected through the handle-based path before
            // any setting can be sent.
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, string.Format("未连接设备"));
            }

            // Any exception from building the client or from the exchange is caught below and
            // returned as a failed ResultInfo, so callers receive a result instead of an
            // exception.
            try
            {
                ResultInfo ret = new ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                // The value is placed inside single quotes, and SecurityElement.Escape turns an
                // apostrophe into &apos;, so a value such as it's cannot end the attribute early
                // or break the surrounding XML.
                string cmd =
                   "<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"STRING\" Value='" + SecurityElement.Escape(strConfig) + "'>SetLedAdConfig</CmdName></HvCmd>\n";


                Console.WriteLine(IP + "正在发送命令: SetLedAdConfig...");
                // The isOverseas flag and the three 3000 arguments are passed through unchanged.
                // Every command method in this class uses the same values.
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                // Only RetCode 0 counts as success. For example, RetCode 0 gives Success true with
                // "执行成功", and RetCode -1 gives Success false with "执行失败". The device's own message
                // text is not copied into the result here.
                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                // The exception message is wrapped as "异常:" plus the message, so the caller can
                // tell an exception from a plain device failure ("执行失败").
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        /// <param name="strNVolume"></param>
        /// <returns></returns>
        public ResultInfo SetDisplayVolume(string strNVolume)
        {
            // This uses the same connection gate as SetLedAdConfig, but with a different
            // not-connected message. The message wording differs between methods in this class.
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                // Escaping runs before the value goes into a double-quoted attribute, so a quote
                // in the input becomes &quot;. For example, 5"x is sent as 5&quot;x.
                string temp = SecurityElement.Escape(strNVolume);
                // Type is INT, but the value arrives as a string and is not parsed or
                // range-checked here. Whatever text the caller gives is sent as it is, after
                // escaping.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">SetDisplayVolume</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: SetDisplayVolume...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                // Success comes only from RetCode; a device that answers with a nonzero code gives
                // Success false, even if the raw XML that was logged holds more detail.
                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }


        /// <summary>
        /// 设置显示模式
        /// </summary>
        /// <param name="strNVolume"></param>
        /// <returns></returns>
        public ResultInfo SetDisplayMode(string strNVolume)
        {
            // This gate and the body below repeat SetDisplayVolume; only the command name in the
            // XML differs.
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                // The parameter name comes from the volume method, but the value here becomes the
                // display mode sent to SetDisplayMode.
                string temp = SecurityElement.Escape(strNVolume);
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">SetDisplayMode</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: SetDisplayMode...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置灯光
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public ResultInfo SetLedLight(string strNum)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                string temp = SecurityElement.Escape(strNum);
                // This is the same INT setter shape as the display methods, sent under the command
                // name SetLedLight. The numeric text is escaped but not validated.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">SetLedLight</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: SetLedLight...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置颜色模式
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public ResultInfo SetColorMode(string strNum)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                string temp = SecurityElement.Escape(strNum);
                // This sends the escaped string under the command name SetColorMode with Type INT.
                // The result handling is the same as in the other setters.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">SetColorMode</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: SetColorMode...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置是否TTS
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public ResultInfo SetLedEnableTTS(string strNum)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                string temp = SecurityElement.Escape(strNum);
                // The command name on the wire is EnableTTS, not the method name, so anyone
                // matching device logs should search for EnableTTS.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">EnableTTS</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: EnableTTS...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置LED显示方向
        /// </summary>
        /// <param name="strNum"></param>
        /// <returns></returns>
        public ResultInfo SetLedDisplayOrientatio(string strNum)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                string temp = SecurityElement.Escape(strNum);
                // The device command name is spelled exactly SetLedDisplayOrientatio, the same as
                // the method. Changing the spelling would change what the device receives.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">SetLedDisplayOrientatio</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: SetLedDisplayOrientatio...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置LED类型
        /// </summary>
        /// <param name="strLedType"></param>
        /// <returns></returns>
        public ResultInfo SetLedType(string strLedType)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                string temp = SecurityElement.Escape(strLedType);
                // The wire command is GuideSetLedType, with a Guide prefix the method name does
                // not carry.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">GuideSetLedType</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: GuideSetLedType...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置UART复用为485双向透传通道
        /// </summary>
        /// <param name="strChannel"></param>
        /// <returns></returns>
        public ResultInfo Set485Channel(string strChannel)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);
                string temp = SecurityElement.Escape(strChannel);
                // This sends GuideSet485Channel with the escaped channel text as an INT value. The
                // console line below prints a different command name from the one that is sent.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"INT\" Value=\"{0}\">GuideSet485Channel</CmdName></HvCmd>\n", temp);

                Console.WriteLine(IP + "正在发送命令: GuideSetLedType...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 获取自定义企业参数列表接口                                                                                     
        /// </summary>
        /// <param name="strConfig"></param>
        /// <returns></returns>
        public ResultInfo GetCustomPlatformList(ref string strConfig)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // This is a GETTER with an empty Value. string.Format is given no arguments, and
                // the template has no placeholders, so the text is used as written.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"GETTER\" Type=\"STRING\" Value=\"\">GetCustomPlatformList</CmdName></HvCmd>\n"
                               );

                Console.WriteLine(IP + "正在发送命令: GetCustomPlatformList...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";
                // RetMsg is copied into strConfig whatever RetCode was, so on failure the caller
                // still gets whatever message text the device returned.
                strConfig = result.RetMsg;

                return ret;
            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 获取指定企业参数接口
        /// </summary>
        /// <param name="strParameters"></param>
        /// <param name="strConfig"></param>
        /// <returns></returns>
        public ResultInfo GetCustomPlatformInfo(string strParameters, ref string strConfig)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // This is the only command here sent with Type CUSTOM. The caller's parameter list
                // goes, escaped, into the Value attribute of a GETTER.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"GETTER\" Type=\"CUSTOM\" Value=\"{0}\">GetCustomPlatformInfo</CmdName></HvCmd>\n",
                                 SecurityElement.Escape(strParameters)       //top_4 top_5 top_9
                                );

                Console.WriteLine(IP + "正在发送命令: GetCustomPlatformInfo...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";
                // As in GetCustomPlatformList, the ref output is filled from RetMsg even when
                // Success is false. Callers should check Success before trusting strConfig.
                strConfig = result.RetMsg;

                return ret;
            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置历史识别信息-车牌号
        /// </summary>
        /// <param name="strParameters"></param>
        /// <returns></returns>
        public ResultInfo SetH264OverlayEnablePlateInfo(string strParameters)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // The plate-overlay setting goes as an escaped STRING in a double-quoted
                // attribute. No value is read back from the reply.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"STRING\" Value=\"{0}\">SetH264OverlayEnablePlateInfo</CmdName></HvCmd>\n",
                                 SecurityElement.Escape(strParameters)
                                );

                Console.WriteLine(IP + "正在发送命令: SetH264OverlayEnablePlateInfo...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;
            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置音频测试
        /// </summary>
        /// <returns></returns>
        public ResultInfo SetAduioTest()
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // The test command has Type NULL and an empty Value, so the call carries no
                // parameter. Success depends only on RetCode.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"NULL\" Value=\"\">AduioTest</CmdName></HvCmd>\n"
                                );

                Console.WriteLine(IP + "正在发送命令: AduioTest...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";

                return ret;
            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 查询设备连接状态
        /// </summary>
        /// <returns></returns>
        public ResultInfo GetDevConnStatus()
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,上传设备参数失败！");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // This is a GETTER with no parameter. Unlike the other getters, its answer comes
                // back in the ResultInfo rather than through a ref argument.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"GETTER\" Type=\"STRING\" Value=\"\">GetDevConnStatus</CmdName></HvCmd>\n"
                               );

                Console.WriteLine(IP + "正在发送命令: GetDevConnStatus...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                // This method does not log the raw reply. On success, Message holds the device's
                // RetMsg, which is the connection status text, instead of the usual "执行成功".
                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? result.RetMsg : "执行失败";

                return ret;
            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 获取复位模式
        /// </summary>
        /// <param name="Mode"></param>
        /// <returns></returns>
        public ResultInfo GetResetMode(ref int Mode)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备,获得复位模式失败！");
            }

            try
            {
                ResultInfo ret = new ResultInfo();

                CameraTcpClient Camera = new CameraTcpClient(IP);

                // The XML is built by concatenation rather than string.Format, but it has the same
                // GETTER shape, for the command OptResetMode.
                string cmd = "<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> " +
                             "<CmdName Class=\"GETTER\" Type=\"STRING\" Value=\"\">OptResetMode</CmdName></HvCmd>\n";

                Console.WriteLine(IP + "正在发送命令: OptResetMode...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                // Only RetCode is logged here, not the raw XML that the other methods print.
                Console.WriteLine(IP + "收到响应: " + result.RetCode + "\n");

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";
                // Mode receives the same RetCode that decides Success. For example, RetCode 0
                // gives Success true and Mode 0, and RetCode 2 gives Success false and Mode 2.
                Mode = result.RetCode;
                return ret;
            }
            catch (Exception ex)
            {
                // This is the only method in the class that also writes the exception to the
                // console before returning the failed result.
                Console.WriteLine("OptResetMode 异常：" + ex.Message);
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }


        /// <summary>
        /// 获取有效期配置命令接口
        /// </summary>
        /// <returns></returns>
        public ResultInfo GetValidPeriodConfig(ref string strConfig)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();


                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // The validity-period getter sends an empty STRING value and reads the
                // configuration from RetMsg.
                string cmd =
                    string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"GETTER\" Type=\"STRING\" Value=\"\">GetValidPeriodCfg</CmdName></HvCmd>\n"
                              );

                Console.WriteLine(IP + "正在发送命令: GetValidPeriodCfg...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";
                // strConfig is overwritten with RetMsg on every completed exchange, failed ones
                // included. On an exception it keeps the value the caller passed in.
                strConfig = result.RetMsg;
                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 设置有效期配置命令接口
        /// </summary>
        /// <param name="strParameters"></param>
        /// <returns></returns>
        public ResultInfo SetValidPeriodConfig(string strParameters)
        {
            if (m_DeviceHandle == IntPtr.Zero)
            {
                return new ResultInfo(false, "未连接设备");
            }

            try
            {
                Seltedex.SmartDevice.ResultInfo ret = new Seltedex.SmartDevice.ResultInfo();

                //连接下位机并发送字符串命令
                CameraTcpClient Camera = new CameraTcpClient(IP);

                // As in SetLedAdConfig, the value sits in single quotes, and
                // SecurityElement.Escape handles apostrophes as well as <, > and &.
                string cmd =
                   string.Format("<?xml version=\"1.0\" encoding=\"GB2312\" standalone=\"yes\"?><HvCmd Ver=\"3.0\"> <CmdName Class=\"SETTER\" Type=\"STRING\" Value='{0}'>SetValidPeriodCfg</CmdName></HvCmd>\n", SecurityElement.Escape(strParameters));

                Console.WriteLine(IP + "正在发送命令: SetValidPeriodCfg...");
                CommandResult result = Camera.ExecuteXmlCommand(cmd, isOverseas, 3000, 3000, 3000);

                Console.WriteLine("收到响应: \n" + result.RawXml);

                ret.Success = result.RetCode == 0;
                ret.Message = result.RetCode == 0 ? "执行成功" : "执行失败";
                return ret;

            }
            catch (Exception ex)
            {
                return new ResultInfo(false, string.Format("异常:{0}", ex.Message));
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Returning at once makes repeated Dispose calls do nothing once the flag is set.
            if (m_disposed) //不允许用户再释放
                return;

            // All release work happens only when disposing is true. A call with false returns
            // without touching any field.
            if (disposing)
            {
                // The device ID is logged as "N/A" when IDValue has no value, so disposal of a
                // device that never got an ID still logs cleanly.
                LogToolsEx.Info2File(LOGFILE, "Dispose:DeviceID={0} IP={1}", this.IDValue.HasValue ? this.IDValue.Value.ToString() : "N/A", IP);

                // The flag is set before the teardown calls, so any call back into Dispose made
                // during disconnect or thread stop returns at the first check.
                m_disposed = true;

                // The device is disconnected first, before the threads are stopped and the shared
                // tables released. "Dispose" is passed as the reason argument.
                DisconnectDevice("Dispose"); //断开设备

                // Passing false here does not wait for the threads to exit, so Dispose returns
                // without blocking on them.
                StopDataProcessThread(false); //不需要等线程退出
                StopWorkerThread(false); //不需要等线程退出

                // The callbacks are cleared and the field set to null, so later code in the class
                // can test for null to see that no callbacks remain.
                if (m_callbacks != null)
                {
                    m_callbacks.Clear(); //清除回调集合
                    m_callbacks = null;
                }

                // The frame-rate timer is stopped before it is disposed. Unlike the fields below,
                // it is not null-checked or set to null.
                MJPEGFPS_Timer.Stop();
                MJPEGFPS_Timer.Dispose();

                // The temporary plate table is released and set to null, so a later null check
                // elsewhere in the class sees it as gone.
                if (m_TempPlateTable != null)
                {
                    m_TempPlateTable.Dispose();
                    m_TempPlateTable = null;
                }

                // The plate database is released last, after the connection and threads are down,
                // and is then set to null.
                if (m_PlateDB != null)
                {
                    m_PlateDB.Dispose();
                    m_PlateDB = null;
                }
            }
        }
    }
    #endregion
}
