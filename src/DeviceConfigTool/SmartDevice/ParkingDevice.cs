/*
 * Carries out one device command against the connected camera and reports whether it worked.
 * ProcessCommand switches on the command key and either calls the SDK directly with m_DeviceHandle
 * or hands off to helpers of the device class (streaming, record results, INI upload and download,
 * LED and platform settings). Most parameter commands follow one pattern: parse the ParameterKey
 * values, call the SDK setter, then on failure copy OldValue back into Value or on success copy
 * Value into OldValue, so each key pair matches what the camera accepted. Saving parameters
 * rewrites the filter-rule text into a '$'-delimited form around UpdateParameterToDevice and may
 * then push new IP settings. Any exception is logged and turned into a failed command whose
 * message names the device IP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Seltedex.SmartDevice;
using Seltedex.DeviceSDK;

using DeviceConfigTool.CommonUtilityTool;
using System.IO;

namespace DeviceConfigTool.SmartDevice
{
    /// <summary>
    /// 智能相机
    /// </summary>
    partial class ParkingDevice : SeltedexDevice
    {
	    
	    /// <summary>
	    /// Returns the outcome and also writes it to dcCommand.IsSuccess. Every case that leaves
	    /// the switch normally reaches that assignment, including a case that breaks early. A wrong
	    /// payload type, a missing array slot or a non-numeric value makes a cast, index or
	    /// int.Parse throw; the catch block turns that into a failed command. When the exception
	    /// comes from int.Parse, the rollback for that key never runs, so its Value keeps the
	    /// edited text.
	    /// </summary>
	    protected override bool ProcessCommand(SeltedexDevice Device, DeviceCommand dcCommand)
		{
			// Every SDK call below uses this instance's m_DeviceHandle. The cast result is read
			// only for its IP, in the disconnect message.
			ParkingDevice device = Device as ParkingDevice;

			// Stays false for keys that match no case, so the default branch reports failure.
			bool isOK = false;
			ResultInfo info = null;
			// Shared by every case that takes a single ParameterKey. Each of those cases assigns
			// it again before using it.
			ParameterKey pk = null;

			try 
			{    
				switch (dcCommand.CommandKey)
				{
					case CMD_ADDMEMBER:
                        // The payload must be a Member. Its MemberLevel is cast to int before the
                        // SDK call.
                        isOK = ISDKDevice.AddUser(m_DeviceHandle,(dcCommand.Parameters as Member).MemberName, (dcCommand.Parameters as Member).Password, (int)((dcCommand.Parameters as Member).MemberLevel));                    
						break;
					case CMD_EDITMEMBER:
						// Sends the current Password and the NewPassword together. The SDK call
						// decides whether the change is accepted.
						isOK = ISDKDevice.ModifyUser(m_DeviceHandle,(dcCommand.Parameters as Member).MemberName, (dcCommand.Parameters as Member).Password, (dcCommand.Parameters as Member).NewPassword);
						break;
					case CMD_DELMEMBER:
						// Only the member name is needed to remove a user.
						isOK = ISDKDevice.DelUser(m_DeviceHandle,(dcCommand.Parameters as Member).MemberName);
						break;
					case CMD_SETTIME:
						// A null payload means "use this PC's current local time". Otherwise the
						// payload must be a boxed DateTime, or the unboxing throws.
						DateTime dt = DateTime.Now;
						if (dcCommand.Parameters != null)
						{
							dt = (DateTime)dcCommand.Parameters;
						}
						// Sends every component down to milliseconds. DeviceTime is cached only
						// after the camera accepts the time, so a failed call leaves the previous
						// cached value.
						isOK = ISDKDevice.SetTime(m_DeviceHandle,dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
						if (isOK)
						{
							DeviceTime = dt;
						}
						break;
					case CMD_SETNAME:
						// Takes the payload's ToString() as the name. A null payload throws here
						// before the SDK is called.
						isOK = ISDKDevice.SetCustomizedDevName(m_DeviceHandle,dcCommand.Parameters.ToString());
						if (isOK)
						{
							// DeviceName is updated only after the SDK reports success.
							DeviceName = dcCommand.Parameters.ToString();
						}                        
						break;
                    case CMD_ENABLENTP:
                        // Only the text "1" switches the feature on. Any other Value, including
                        // "0" or an empty string, sends false.
                        pk = (ParameterKey)dcCommand.Parameters;
                        isOK = ISDKDevice.SetNTPEnable(m_DeviceHandle,pk.Value == "1");
                        if (!isOK)
                        {
                            // On failure, restoring Value from OldValue makes the edited key show
                            // the setting the camera still has.
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            // On success, OldValue becomes the accepted value. A later rollback
                            // then returns to this value, not the one before it.
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_NTPSERVERADDR:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // The server text is passed through as typed, with no parsing or checking
                        // here.
                        isOK = ISDKDevice.SetNTPServer(m_DeviceHandle, pk.Value);
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_TIMEZONE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // The zone is parsed as an int. For example, "8" sends 8, while "+8:00"
                        // makes int.Parse throw and the command fail through the catch block.
                        isOK = ISDKDevice.SetTimeZone(m_DeviceHandle,int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;    

                    case CMD_TRACERANK:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Same parse, call and rollback pattern as the other single integer
                        // settings.
                        isOK = ISDKDevice.SetTraceRank(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_AGCENABLE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Same rule as the other switches: "1" enables and any other text
                        // disables.
                        isOK = ISDKDevice.SetAGCEnable(m_DeviceHandle, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_AGCLIGHTBASELINE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged. Any range limit is left to the
                        // device.
                        isOK = ISDKDevice.SetAgcLightBaseLine(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_AGCPARAMETER:
                        // Expects an array of four slots, and a slot may be null. A null slot
                        // falls back to a fixed default string before parsing. For example, slots
                        // [k0, null, k2, null] send k0's value, 30000, k2's value and 480, in slot
                        // order.
                        ParameterKey[] pkAgcParas = (ParameterKey[])dcCommand.Parameters;
                        isOK = ISDKDevice.SetAGCParam(m_DeviceHandle, int.Parse(pkAgcParas[0] == null ? "1000" : pkAgcParas[0].Value),
                            int.Parse(pkAgcParas[1] == null ? "30000" : pkAgcParas[1].Value), int.Parse(pkAgcParas[2] == null ? "10" : pkAgcParas[2].Value),
                            int.Parse(pkAgcParas[3] == null ? "480" : pkAgcParas[3].Value));                     
                        // Null slots are skipped here because they carry no key to commit or roll
                        // back. Only the keys actually supplied are updated.
                        foreach (ParameterKey paraKey in pkAgcParas)
                        {
                            if (paraKey != null)
                            {
                                if (!isOK)
                                {
                                    paraKey.Value = paraKey.OldValue;
                                }
                                else
                                {
                                    paraKey.OldValue = paraKey.Value;
                                }
                            }
                        }
                        break;
                    case CMD_AGCSCENE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // This command key maps to the SDK's AE scene setter. The mode number is
                        // parsed from the key's text.
                        isOK = ISDKDevice.SetAEScene(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_MANUALSHUTTER:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Manual shutter value, parsed and sent as a single int.
                        isOK = ISDKDevice.SetManualShutter(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_MANUALGAIN:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Manual gain value, parsed and sent as a single int.
                        isOK = ISDKDevice.SetManualGain(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_SETAGCZONE:
                        ParameterKey[] pkAgcZones = (ParameterKey[])dcCommand.Parameters;
                        // Builds the zone list in array order, one int per key. Slots are not
                        // null-checked here, unlike the AGC parameter case, so every slot must
                        // hold a key with numeric text.
                        List<int> agcValues = new List<int>();
                        foreach (ParameterKey paraKey in pkAgcZones)
                        {
                            agcValues.Add(int.Parse(paraKey.Value));
                        }
                        // The whole zone array goes in one SDK call. The loop below therefore
                        // commits or rolls back every key together, based on that single result.
                        isOK = ISDKDevice.SetAGCZone(m_DeviceHandle, agcValues.ToArray());
                        foreach (ParameterKey paraKey in pkAgcZones)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_AWBENABLE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // "1" turns automatic white balance on. Any other value turns it off.
                        isOK = ISDKDevice.SetAWBEnable(m_DeviceHandle, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_MANUALRGB:
                        ParameterKey[] pkRgbs = (ParameterKey[])dcCommand.Parameters;
                        // Slots 0, 1 and 2 are sent as the first, second and third integers of the
                        // manual RGB call. All three keys then share one commit or rollback.
                        isOK = ISDKDevice.SetManualRGB(m_DeviceHandle,int.Parse(pkRgbs[0].Value), int.Parse(pkRgbs[1].Value), int.Parse(pkRgbs[2].Value));
                        foreach (ParameterKey paraKey in pkRgbs)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_COLORMATRIXMODE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // This key maps to the SDK's image-enhancement switch. "1" enables it.
                        isOK = ISDKDevice.SetImageEnhancementEnable(m_DeviceHandle,pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_CONTRAST:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetContrast(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_SATURATION:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetSaturation(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_EDGEENALBE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Although named like a switch, this sends the parsed integer, not a bool.
                        // For example, "2" sends 2.
                        isOK = ISDKDevice.SetEdgeEnhance(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_GAMMA:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Boolean switch: "1" enables gamma, any other text disables it.
                        isOK = ISDKDevice.SetGammaEnable(m_DeviceHandle, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_GAMMASTRENGTH:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Integer setting that uses the same rollback pattern.
                        isOK = ISDKDevice.SetGammaStrength(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_BLACKWHITEMODE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // "1" asks for a grayscale image. Any other value sends false.
                        isOK = ISDKDevice.SetGrayImageEnable(m_DeviceHandle, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_COLORGRADATION:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetColorGradation(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_WDRLEVEL:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetWDRLevel(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_DENOISEMODE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Mode number parsed from text.
                        isOK = ISDKDevice.SetDeNoiseMode(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_DENOISELEVEL:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Level number parsed from text.
                        isOK = ISDKDevice.SetDeNoiseLevel(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_JPEGCOMPRESSRATE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Fixed compression rate, parsed as an int.
                        isOK = ISDKDevice.SetJpegCompressRate(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_JPEGENABLEAUTORATE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // "1" enables automatic JPEG compression. Any other text disables it.
                        isOK = ISDKDevice.SetAutoJpegCompressEnable(m_DeviceHandle, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_JPEGCOMPRESSPARAM:
                        // Defaults used when slot 0 (max) or slot 1 (min) is null. Slot 2 has no
                        // default and must be present.
                        int paraMinJpegCompressValue = 20;
                        int paraMaxJpegCompressValue = 80;
                        ParameterKey[] pkJpags = (ParameterKey[])dcCommand.Parameters;
                        // Slot 0 overrides the maximum. For example, [null, "30", "50"] keeps max
                        // 80, sets min 30 and sends 50 as the third value.
                        if(pkJpags[0] != null)
                        {
                            paraMaxJpegCompressValue = int.Parse(pkJpags[0].Value);
                        }
                        if (pkJpags[1] != null)
                        {
                            paraMinJpegCompressValue = int.Parse(pkJpags[1].Value);
                        }
                        // Argument order is max, then min, then slot 2, which is the reverse of
                        // the local variables' declaration order.
                        isOK = ISDKDevice.SetAutoJpegCompressParam(m_DeviceHandle, paraMaxJpegCompressValue,
                            paraMinJpegCompressValue, int.Parse(pkJpags[2].Value));
                        foreach (ParameterKey paraKey in pkJpags)
                        {
                            // 空槽位用的是默认值，没有键可提交或回退
                            if (paraKey == null) continue;
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_SETH264BITRATECONTROL:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetH264BitRateControl(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_SETH264BITRATE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Main-stream bit rate, parsed as an int.
                        isOK = ISDKDevice.SetH264BitRate(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_SETATTACHH264BITRATE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // This key maps to the SDK's second bit-rate setter.
                        isOK = ISDKDevice.SetH264SecondBitRate(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDMJPEGENABLE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // All the MJPEG OSD cases pass channel index 1. The H264 cases pass 0 and
                        // the attached-H264 cases pass 2. The same three indexes repeat across the
                        // enable, time, text, font and position commands.
                        isOK = ISDKDevice.SetOSDEnable(m_DeviceHandle, 1, pk.Value == "1");                        
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDMJPEGTIME:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Time overlay switch on index 1. "1" enables it.
                        isOK = ISDKDevice.SetOSDTimeEnable(m_DeviceHandle, 1, pk.Value == "1");                        
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDMJPEGPLATE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Plate overlay switch on index 1. Only the MJPEG group has this command
                        // here.
                        isOK = ISDKDevice.SetOSDPlateEnable(m_DeviceHandle, 1, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDMJPEGTEXT:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // The overlay text is sent as typed.
                        isOK = ISDKDevice.SetOSDText(m_DeviceHandle, 1, pk.Value);
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDMJPEGFONT:
                        ParameterKey[] osdMjpegKeys = (ParameterKey[])dcCommand.Parameters;
                        // Slot 0 is sent as the first integer argument. Slots 1 to 3 become the
                        // red, green and blue parts of Color.FromArgb. Color.FromArgb throws
                        // ArgumentException for parts outside 0–255, and that exception ends up in
                        // the catch block with no rollback.
                        isOK = ISDKDevice.SetOSDFont(m_DeviceHandle, 1, int.Parse(osdMjpegKeys[0].Value), Color.FromArgb(int.Parse(osdMjpegKeys[1].Value), int.Parse(osdMjpegKeys[2].Value), int.Parse(osdMjpegKeys[3].Value)));
                        foreach (ParameterKey paraKey in osdMjpegKeys)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_OSDMJPEGPOS:
                        ParameterKey[] osdMjpegPosKeys = (ParameterKey[])dcCommand.Parameters;
                        // Slots 0 and 1 are sent as two integers, in that order. Both keys share
                        // one commit or rollback.
                        isOK = ISDKDevice.SetOSDPos(m_DeviceHandle, 1, int.Parse(osdMjpegPosKeys[0].Value), int.Parse(osdMjpegPosKeys[1].Value));
                        foreach (ParameterKey paraKey in osdMjpegPosKeys)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break; 
                    case CMD_OSDH264ENABLE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Same as the MJPEG enable, but on channel index 0.
                        isOK = ISDKDevice.SetOSDEnable(m_DeviceHandle, 0, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDH264TIME:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Time overlay switch on index 0.
                        isOK = ISDKDevice.SetOSDTimeEnable(m_DeviceHandle, 0, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDH264TEXT:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Overlay text on index 0, sent as typed.
                        isOK = ISDKDevice.SetOSDText(m_DeviceHandle, 0, pk.Value);
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDH264FONT:
                        ParameterKey[] osdH264Parameterkeys = (ParameterKey[])dcCommand.Parameters;
                        // Same slot layout as the MJPEG font: one integer, then three colour
                        // parts. The colour parts must be in 0–255.
                        isOK = ISDKDevice.SetOSDFont(m_DeviceHandle, 0, int.Parse(osdH264Parameterkeys[0].Value), Color.FromArgb(int.Parse(osdH264Parameterkeys[1].Value), int.Parse(osdH264Parameterkeys[2].Value), int.Parse(osdH264Parameterkeys[3].Value)));
                        foreach (ParameterKey paraKey in osdH264Parameterkeys)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_OSDH264POS:
                        ParameterKey[] osdH264Poskeys = (ParameterKey[])dcCommand.Parameters;
                        // Two position integers on index 0.
                        isOK = ISDKDevice.SetOSDPos(m_DeviceHandle, 0, int.Parse(osdH264Poskeys[0].Value), int.Parse(osdH264Poskeys[1].Value));
                        foreach (ParameterKey paraKey in osdH264Poskeys)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;                    
                    case CMD_OSDATTACHH264ENABLE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Enable switch on channel index 2.
                        isOK = ISDKDevice.SetOSDEnable(m_DeviceHandle, 2, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDATTACHH264TIME:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Time overlay switch on index 2.
                        isOK = ISDKDevice.SetOSDTimeEnable(m_DeviceHandle, 2, pk.Value == "1");
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDATTACHH264TEXT:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Overlay text on index 2.
                        isOK = ISDKDevice.SetOSDText(m_DeviceHandle, 2, pk.Value);
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    case CMD_OSDATTACHH264FONT:
                        ParameterKey[] osdAttachH264Parameterkeys = (ParameterKey[])dcCommand.Parameters;
                        // Font on index 2, with the same four-slot layout as the other font
                        // commands.
                        isOK = ISDKDevice.SetOSDFont(m_DeviceHandle, 2, int.Parse(osdAttachH264Parameterkeys[0].Value), Color.FromArgb(int.Parse(osdAttachH264Parameterkeys[1].Value), int.Parse(osdAttachH264Parameterkeys[2].Value), int.Parse(osdAttachH264Parameterkeys[3].Value)));
                        foreach (ParameterKey paraKey in osdAttachH264Parameterkeys)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_OSDATTACHH264POS:
                        ParameterKey[] osdAttachH264Poskeys = (ParameterKey[])dcCommand.Parameters;
                        // Two position integers on index 2.
                        isOK = ISDKDevice.SetOSDPos(m_DeviceHandle, 2, int.Parse(osdAttachH264Poskeys[0].Value), int.Parse(osdAttachH264Poskeys[1].Value));
                        foreach (ParameterKey paraKey in osdAttachH264Poskeys)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break; 
                    case CMD_STOPMJPEGOSD:
                        // The payload is a boxed int, not a ParameterKey, so nothing is committed
                        // or rolled back for this command.
                        int enable = (int)dcCommand.Parameters;
                        isOK = ISDKDevice.SetMJPEGOverlay(m_DeviceHandle, enable);
                        break;
                    case CMD_EXTERNSYNCMODE:
                        ParameterKey[] pkLightIO = (ParameterKey[])dcCommand.Parameters;
                        // Slots 0 and 1 are parsed and sent as two integers. Both keys are then
                        // committed or restored together.
                        isOK = ISDKDevice.SyncPower(m_DeviceHandle,int.Parse(pkLightIO[0].Value), int.Parse(pkLightIO[1].Value));
                        foreach (ParameterKey paraKey in pkLightIO)
                        {
                            if (!isOK)
                            {
                                paraKey.Value = paraKey.OldValue;
                            }
                            else
                            {
                                paraKey.OldValue = paraKey.Value;
                            }
                        }
                        break;
                    case CMD_CVBSDISPLAYMODE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetCVBDisPlayMode(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    
                    case CMD_AUTOTESTIMAGE:
                        // Takes no payload. The result is only the SDK's return value.
                        isOK = ISDKDevice.StartCameraTest(m_DeviceHandle);
                        break;
					case CMD_RESETDEFAULT:
						// Once the camera accepts the restore, the local side starts the reboot
						// wait and stops every live view, every recording and result reception.
						// Without these steps they would keep targeting a device that is
						// restarting.
						isOK = ISDKDevice.RestoreDefaultParam(m_DeviceHandle); 
						if (isOK)
						{
							BeginRebootWait("恢复默认参数", 50);
							StopShowH264Video("复位设备");
							StopShowMJPEGVideo("复位设备");
                            StopSaveH264Video();
                            StopSaveMJPEGVideo();
							StopRecvRecordResult("复位设备");
						}
						break;
					case CMD_RESETFACTORY:
						// Once the factory reset succeeds, the same local streams and recordings
						// are stopped. No reboot wait is started in this case.
						isOK = ISDKDevice.RestoreFactoryParam(m_DeviceHandle);
						if (isOK)
						{
							// IP is overwritten with a fixed literal, so later commands address
							// the camera there instead of at its previous address.
							IP = "100.100.100.101";
							StopShowH264Video("复位设备");
							StopShowMJPEGVideo("复位设备");
                            StopSaveH264Video();
                            StopSaveMJPEGVideo();
							StopRecvRecordResult("复位设备");							
						}
						break;		
					case CMD_SAVEPARAMETER:
						#region 除了当前值的处理

						// Converts the edited rule text into the form sent to the device. Lines
						// are split on Environment.NewLine, empty lines are dropped, and the
						// result is wrapped in '$'. For example, "A\r\nB\r\n" becomes "$A$B$".
						var filterParameter = Parameters.FirstOrDefault(r=>r.Path == "HvDsp//FilterRule//Compaty");
						if(filterParameter != null && !string.IsNullOrWhiteSpace(filterParameter.Value))
						{
							string[] values = filterParameter.Value.Trim().Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
							filterParameter.Value = "$" + string.Join("$", values) + "$";
							filterParameter.SaveParameterKey();
						}
						// Same conversion for the second filter-rule key.
						filterParameter = Parameters.FirstOrDefault(r=>r.Path == "HvDsp//FilterRule//Replace");
						if(filterParameter != null && !string.IsNullOrWhiteSpace(filterParameter.Value))
						{
							string[] values = filterParameter.Value.Trim().Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
							filterParameter.Value = "$" + string.Join("$", values) + "$";
							filterParameter.SaveParameterKey();
						}
						// Same conversion for the third filter-rule key.
						filterParameter = Parameters.FirstOrDefault(r=>r.Path == "HvDsp//FilterRule//Leach");
						if(filterParameter != null && !string.IsNullOrWhiteSpace(filterParameter.Value))
						{
							string[] values = filterParameter.Value.Trim().Split(new string[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
							filterParameter.Value = "$" + string.Join("$", values) + "$";
							filterParameter.SaveParameterKey();
						}
						
						#endregion
						
						// Sends the whole parameter set. On failure, its message becomes both the
						// success and the failure text, so the caller shows the device's reason
						// either way.
						info = UpdateParameterToDevice();
						isOK = info.Success;
						if (!isOK)
						{
							dcCommand.SuccessMessage = dcCommand.FailMessage = info.Message;
						}
						
						#region 显示当前值的处理
						// Runs whether or not the save worked, so the editor always gets the
						// line-per-rule text back. For example, "$A$B$" splits on '$', drops the
						// empty ends and becomes "A\r\nB".
						filterParameter = Parameters.FirstOrDefault(r=>r.Path == "HvDsp//FilterRule//Compaty");
						if(filterParameter != null && !string.IsNullOrWhiteSpace(filterParameter.Value))
						{
							string[] values = filterParameter.Value.Trim().Split(new string[]{"$"}, StringSplitOptions.RemoveEmptyEntries);
							filterParameter.Value = string.Join(Environment.NewLine, values);
							filterParameter.SaveParameterKey();
						}
						// Reverse conversion for the second filter-rule key.
						filterParameter = Parameters.FirstOrDefault(r=>r.Path == "HvDsp//FilterRule//Replace");
						if(filterParameter != null && !string.IsNullOrWhiteSpace(filterParameter.Value))
						{
							string[] values = filterParameter.Value.Trim().Split(new string[]{"$"}, StringSplitOptions.RemoveEmptyEntries);
							filterParameter.Value = string.Join(Environment.NewLine, values);
							filterParameter.SaveParameterKey();
						}
						// Reverse conversion for the third filter-rule key.
						filterParameter = Parameters.FirstOrDefault(r=>r.Path == "HvDsp//FilterRule//Leach");
						if(filterParameter != null && !string.IsNullOrWhiteSpace(filterParameter.Value))
						{
							string[] values = filterParameter.Value.Trim().Split(new string[]{"$"}, StringSplitOptions.RemoveEmptyEntries);
							filterParameter.Value = string.Join(Environment.NewLine, values);
							filterParameter.SaveParameterKey();
						}
						#endregion
						
						// After a failed save, the INI download, the IP change and the final
						// commit loop are all skipped.
						if (!isOK)
						{
							break;
						}
						//下载INI配置文件
						try
						{
							// Stores a copy of the device's INI under SavePath\INI, creating the
							// folder if needed. The file name is a 14-digit local timestamp.
							var fileSavePath = Path.Combine(SavePath, "INI");
							if (!Directory.Exists(fileSavePath))
							{
								Directory.CreateDirectory(fileSavePath);
							}
							string strFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".ini";
							strFileName = Path.Combine(fileSavePath, strFileName);
							// Any exception from the folder creation or the download is swallowed
							// by the empty catch, so it never changes isOK.
							DownLoadIniFile(strFileName, 3);
						}
						catch
						{ }
						// First throws if any of the three network keys is missing. The outer
						// catch would then report failure even though the parameters were already
						// written.
						var ip = Parameters.First(r=>r.Path == "System//TcpipCfg//CommIPAddr").Value;
						var mask = Parameters.First(r=>r.Path == "System//TcpipCfg//CommMask").Value;
						var gateway = Parameters.First(r=>r.Path == "System//TcpipCfg//CommGateway").Value;
						// True when any of the address, mask or gateway keys is marked changed.
						// The conditional is equivalent to a plain OR of the three flags.
						var tcpChanged = (Parameters.First(r=>r.Path == "System//TcpipCfg//CommIPAddr").IsChanged || Parameters.First(r=>r.Path == "System//TcpipCfg//CommMask").IsChanged) ? true : Parameters.First(r=>r.Path == "System//TcpipCfg//CommGateway").IsChanged;
						// The payload here must be a boxed int, or the unboxing throws. New IP
						// settings are pushed only when the payload is 1 and a network key
						// changed.
						if((int)dcCommand.Parameters == 1 && tcpChanged)//修改IP地址需要重启				
						{
							isOK = ISDKDevice.SetIPInfo(m_DeviceHandle,ip, mask, gateway, "0.0.0.0");
							if(!isOK)
							{
								// If the camera rejects the network settings, all three keys are
								// rolled back together, so the display keeps the address set that
								// still works.
								Parameters.First(r=>r.Path == "System//TcpipCfg//CommIPAddr").UndoToOld();
								Parameters.First(r=>r.Path == "System//TcpipCfg//CommMask").UndoToOld();
								Parameters.First(r=>r.Path == "System//TcpipCfg//CommGateway").UndoToOld();
							}
							else
							{
								// 相机接受了新地址，之后的命令才发往新地址
								IP = ip;
							}
							// These messages are set whatever the IP call returned. The command
							// key is switched to CMD_RESETDEVICE, so code that reads the command
							// afterwards sees a reset command. No reset is carried out in this
							// method.
							dcCommand.SuccessMessage = "保存参数、修改IP修改完成。";
							dcCommand.FailMessage = "保存参数、修改IP失败。";
							dcCommand.CommandKey = CMD_RESETDEVICE;													
						}
				
						// Runs after every successful save, whether or not an IP change was
						// attempted. It also runs for the network keys just rolled back.
						foreach(ParameterKey paraInfo in Parameters)
						{
							paraInfo.SaveParameterKey();
						}
						break;
					case CMD_REFRESHPARAMETER:
						// A null payload counts as false, which takes the refresh-from-UI path.
						bool isFromDevice = false;
						if(dcCommand.Parameters != null)
						{
							isFromDevice = (bool)dcCommand.Parameters;
						}
						if(!isFromDevice)
						{
							isOK = RefreshDeviceInfo().Success;//无需从设备读取最新的，只是根据界面的参数，再给写一遍
						}
						else
						{
							isOK = InitDeviceInfo(true).Success;//从设备读取最新参数显示到界面上
						}
						break;
					case CMD_RESETDEVICE:
						// resetMode is passed straight to the SDK's reset call.
						int resetMode = (int)dcCommand.Parameters;
						// The payload must be a boxed int.
						isOK = ISDKDevice.ResetDevice(m_DeviceHandle, resetMode);
						if (isOK)
						{
							// Once the camera accepts the reset, this waits out the reboot and
							// stops recordings, live views and result reception. Recordings are
							// stopped before the views here.
							BeginRebootWait("复位设备", 50);
                            StopSaveH264Video();
                            StopSaveMJPEGVideo();
							StopShowH264Video("复位设备");
							StopShowMJPEGVideo("复位设备");
							StopRecvRecordResult("复位设备");
						}
						break;
					case CMD_STARTMJPEG:
						// Both corners are set to (0,0) before streaming starts. The result of
						// SetMJPEGRect is ignored; only StartShowMJPEGVideo decides isOK.
						CHvPoint emptyPoint = new CHvPoint();
						emptyPoint.nX = 0;
						emptyPoint.nY = 0;
						ISDKDevice.SetMJPEGRect(m_DeviceHandle, emptyPoint, emptyPoint);
						info = StartShowMJPEGVideo();
						isOK = info.Success;
						dcCommand.SuccessMessage = dcCommand.FailMessage = info.Message;
						break;
					case CMD_STOPMJPEG:
						// The payload is a reason string and may be null.
						info = StopShowMJPEGVideo((string)dcCommand.Parameters);
						isOK = info.Success;
						dcCommand.SuccessMessage = dcCommand.FailMessage = info.Message;
						break;
					case CMD_STARTRECVDATA:
						// Expects exactly four elements in this order: start time, page size, stop
						// time and the database flag. A null array or any other length leaves all
						// four null. Elements of the wrong type make the casts throw.
						object[] tempobjs = (object[])dcCommand.Parameters;
						DateTime? startTime = null;
						int? pageSize = null;
						DateTime? stopTime = null;
						bool? enableQueryInDb = null; 
                        if (tempobjs != null && tempobjs.Length == 4)
                        {
                            startTime = (DateTime?)tempobjs[0];
                            pageSize = (int?)tempobjs[1];
                            stopTime = (DateTime?)tempobjs[2];
                            enableQueryInDb = (bool?)tempobjs[3];
                        }
						// Its message becomes both the success and the failure text.
						info = StartRecvRecordResult(startTime, pageSize,stopTime, enableQueryInDb);
						isOK = info.Success;
						dcCommand.SuccessMessage = dcCommand.FailMessage = info.Message;
						break;	
					case CMD_STOPRECVDATA:
						// A fixed reason string marks this as a user-initiated stop.
						info = StopRecvRecordResult("用户操作");
						isOK = info.Success;
						dcCommand.SuccessMessage = dcCommand.FailMessage = info.Message;					
						break;
					case CMD_SOFTTRIGGER:
						// IsSuccess is set here and again after the switch, with the same value.
						isOK = ISDKDevice.SoftTriggerCapture(m_DeviceHandle);
                        dcCommand.IsSuccess = isOK;
						break;
                    case CMD_SOFTTRIGGER_PLATE:
                        string strPlate = (string)dcCommand.Parameters;
                        // The payload must be a string and is passed to the SDK as given.
                        isOK = ISDKDevice.SoftTriggerCaptureByPlate(m_DeviceHandle, strPlate);
                        dcCommand.IsSuccess = isOK;
                        break;
                    case CMD_UPLOADINIPARAMETER:
                        object[] paraValues = (object[])dcCommand.Parameters;
                        // Element 0 is converted to text and element 1 to an int with
                        // Convert.ToInt32. This calls UpLoadIniFile through normal dispatch.
                        info = UpLoadIniFile(paraValues[0].ToString(), Convert.ToInt32(paraValues[1]));
                        dcCommand.SuccessMessage = dcCommand.FailMessage = info.Message;
                        isOK = info.Success;
                        break;
                    case CMD_UPDATEPARAMETERFROMINI:
                        object[] uploadInipara = (object[])dcCommand.Parameters;                          
                        // Calls base.UpLoadIniFile explicitly, which bypasses any override of that
                        // method in this class.
                        info = base.UpLoadIniFile(uploadInipara[0].ToString(), Convert.ToInt32(uploadInipara[1]));
                        isOK = info.Success;
                        if(isOK)
                        {
                            dcCommand.SuccessMessage = info.Message;
                        }
                        else
                        {                            
                            // A failed upload rolls back every key in Parameters, not just the
                            // ones the file touched.
                            foreach(ParameterKey paraInfo in Parameters)
                            {
                                paraInfo.UndoToOld();
                            }
                            dcCommand.FailMessage = info.Message;
                        }
                        break;
                    
                    case CMD_DISCONNECT:
                        //需要先停止录像保存，网络连接关系，没有注销修改包传回来的时间参数回调，会导致图片文件找不到
                        StopSaveMJPEGVideo();
                        StopSaveH264Video();
                        StopShowH264Video((string)dcCommand.Parameters);
                        StopShowMJPEGVideo((string)dcCommand.Parameters);
                        StopRecvRecordResult((string)dcCommand.Parameters);                        
                        // Local streams and recordings are stopped before the handle is closed.
                        // Only a successful close clears the handle, marks the device disconnected
                        // and stops the worker flag.
                        isOK = ISDKDevice.CloseEx(m_DeviceHandle);
                        if (isOK)
                        { 
                            m_DeviceHandle = IntPtr.Zero;
                            Status = DeviceStatus.断开;
                            m_isWork = ThreadStatus.Stop;								
                        }
						// The same "disconnected" text is set even when CloseEx fails. It uses the
						// IP of the cast device.
						dcCommand.SuccessMessage = dcCommand.FailMessage = string.Format("【{0}】连接已经断开。", device.IP);
						break;
					case CMD_TRIGERIO:
						ParameterKey[] pkLightI = (ParameterKey[])dcCommand.Parameters;
						// Slots 0 and 1 are parsed and sent as two integers. Both keys are then
						// committed or restored together.
						isOK = ISDKDevice.SetF1IO(m_DeviceHandle, int.Parse(pkLightI[0].Value), int.Parse(pkLightI[1].Value));
						foreach (ParameterKey paraKey in pkLightI)
						{
							if (!isOK)
							{
								paraKey.Value = paraKey.OldValue;
							}
							else
							{
								paraKey.OldValue = paraKey.Value;
							}
						}
						break;
					case CMD_LIGHTIO:
						ParameterKey[] pkLightO = (ParameterKey[])dcCommand.Parameters;
                        // Same two-slot layout as the trigger IO command, using a different SDK
                        // setter.
                        isOK = ISDKDevice.SetEXPIO(m_DeviceHandle, int.Parse(pkLightO[0].Value), int.Parse(pkLightO[1].Value));
						foreach (ParameterKey paraKey in pkLightO)
						{
							if (!isOK)
							{
								paraKey.Value = paraKey.OldValue;
							}
							else
							{
								paraKey.OldValue = paraKey.Value;
							}
						}
						break;
					case CMD_LED_PLUSEWIDTH:
                        pk = (ParameterKey)dcCommand.Parameters;
						// Single integer, with the usual rollback.
						isOK = ISDKDevice.SetExpPluseWidth(m_DeviceHandle, int.Parse(pk.Value));
						if (!isOK)
						{
							pk.Value = pk.OldValue;
						}
						else
						{
							pk.OldValue = pk.Value;
						}
						break;
					case CMD_SET_CAPTURE_AUTO:
						ParameterKey[] pkAutos = (ParameterKey[])dcCommand.Parameters;
                        
                        // Slot 0 is the auto switch. When it is "0" and accepted, slots 1 and 2
                        // are sent as manual shutter and gain, with a leading argument of 1.
                        isOK = ISDKDevice.SetCaptureAutoParamEnable(m_DeviceHandle, int.Parse(pkAutos[0].Value));

						if (isOK && pkAutos[0].Value == "0")
						{
							// The shutter call's result is discarded. The gain call's result alone
							// then decides isOK.
							ISDKDevice.SetManualCaptureShutter(m_DeviceHandle, 1,int.Parse(pkAutos[1].Value));
							isOK = ISDKDevice.SetManualCaptureGain(m_DeviceHandle, 1, int.Parse(pkAutos[2].Value));
						}
						// Only slot 0 is committed or rolled back. Slots 1 and 2 keep their Value
						// and OldValue whatever happens.
						if (!isOK)
						{
							pkAutos[0].Value = pkAutos[0].OldValue;
						}
						else
						{
							pkAutos[0].OldValue = pkAutos[0].Value;
						}
						break;
					case CMD_SET_CAPTURE_SHUTTER:
						ParameterKey[] pkshutters = (ParameterKey[])dcCommand.Parameters;
						// With one slot, the value goes out with a leading 1. With two or more,
						// slots 0 and 1 are both parsed. For example, ["5"] sends (1, 5) and ["2",
						// "5"] sends (2, 5).
						if(pkshutters.Length == 1)
						{
							isOK = ISDKDevice.SetManualCaptureShutter(m_DeviceHandle, 1, int.Parse(pkshutters[0].Value));
						}
						else
						{
							isOK = ISDKDevice.SetManualCaptureShutter(m_DeviceHandle, int.Parse(pkshutters[0].Value), int.Parse(pkshutters[1].Value));
						}
						// Every slot in the array is committed or restored, including any slot
						// beyond the first two that was never sent.
						foreach (ParameterKey paraKey in pkshutters)
						{
							if (!isOK)
							{
								paraKey.Value = paraKey.OldValue;
							}
							else
							{
								paraKey.OldValue = paraKey.Value;
							}
						}
						break;
					case CMD_SET_CAPTURE_GAIN:
						ParameterKey[] pkGains = (ParameterKey[])dcCommand.Parameters;
						// Same one-slot or two-slot rule as the shutter command. For example,
						// ["7"] sends (1, 7).
						if (pkGains.Length == 1)
						{
							isOK = ISDKDevice.SetManualCaptureGain(m_DeviceHandle, 1, int.Parse(pkGains[0].Value));
						}
						else
						{
							isOK = ISDKDevice.SetManualCaptureGain(m_DeviceHandle, int.Parse(pkGains[0].Value), int.Parse(pkGains[1].Value));
						}
						foreach (ParameterKey paraKey in pkGains)
						{
							if (!isOK)
							{
								paraKey.Value = paraKey.OldValue;
							}
							else
							{
								paraKey.OldValue = paraKey.Value;
							}
						}
						break;
					case CMD_SET_CAPTURE_SHARPEN:
						ParameterKey[] pkSharpens = (ParameterKey[])dcCommand.Parameters;
						// Both slots are parsed and sent as two integers.
						isOK = ISDKDevice.SetManualCaptureSharpen(m_DeviceHandle, int.Parse(pkSharpens[0].Value), int.Parse(pkSharpens[1].Value));
						foreach (ParameterKey paraKey in pkSharpens)
						{
							if (!isOK)
							{
								paraKey.Value = paraKey.OldValue;
							}
							else
							{
								paraKey.OldValue = paraKey.Value;
							}
						}
						break;

					case CMD_SET_AWBWORKMODE:
						pk = (ParameterKey)dcCommand.Parameters;
						// Mode number parsed from text.
						isOK = ISDKDevice.SetAWBWorkMode(m_DeviceHandle, int.Parse(pk.Value));
						if (!isOK)
						{
							pk.Value = pk.OldValue;
						}
						else
						{
							pk.OldValue = pk.Value;
						}
						break;
					case CMD_SET_H264RESOLUTION:
						pk = (ParameterKey)dcCommand.Parameters;
						// Resolution code parsed from text.
						isOK = ISDKDevice.SetH264Resolution(m_DeviceHandle, int.Parse(pk.Value));
						if (!isOK)
						{
							pk.Value = pk.OldValue;
						}
						else
						{
							pk.OldValue = pk.Value;
						}
						break;
                    case CMD_SET_AUTOCONTROL_CAMMERAENABLE:
                        pk = (ParameterKey)dcCommand.Parameters;
                        // Parsed as an int and sent unchanged.
                        isOK = ISDKDevice.SetAutoControlCammeraEnable(m_DeviceHandle, int.Parse(pk.Value));
                        if (!isOK)
                        {
                            pk.Value = pk.OldValue;
                        }
                        else
                        {
                            pk.OldValue = pk.Value;
                        }
                        break;
                    #region 支持云语音Led设置命令
                    case CMD_SETOPEN_LIGHT:
                        // Passes 1 here and 0 in the next case to the same helper.
                        info = SetLedTest(1);
                        isOK = info.Success;
                        break;
                    case CMD_SETCLOSE_LIGHT:
                        info = SetLedTest(0);
                        isOK = info.Success;
                        break;
                    case CMD_TRIGGER_OUT1:
                        // The first and second outputs go through separate helpers, and neither
                        // takes a payload.
                        info = TriggerOutIO1();
                        isOK = info.Success;
                        break;
                    case CMD_TRIGGER_OUT2:
                        info = TriggerOutIO2();
                        isOK = info.Success;
                        break;

                    case CMD_LED_SYNCTIME_ONCE:
                        // Takes no payload. The result comes from the helper only.
                        info = SetLedSyncTimeOnce();
                        isOK = info.Success;
                        break;

                    //LED 中含有 文字 语音测试(声音含有 ‘欢迎光临’)
                    case CMD_LED_PLAYTEST_TEXT_AND_SOUND:
                        // Takes no payload. The outcome is whatever the helper reports.
                        info = SetLedTestDisPlayTextAndSound();
                        isOK = info.Success;
                        break;

                    case CMD_LED_AD_CONFIG:
                        {
                            string jsonString = "";
                            // The helper fills the JSON through ref. It is then written back into
                            // dcCommand.Parameters, so the caller reads the result from the same
                            // field it used for input.
                            info = GetLedAdConfig(ref jsonString);
                            isOK = info.Success;
                            dcCommand.Parameters = jsonString;
                        }
                        break;
                    case CMD_SET_LED_AD_CONFIG:
                        {
                            // The JSON payload is passed to the helper as given.
                            string jsonSettingInfo = (string)dcCommand.Parameters;
                            info = SetLedAdConfig(jsonSettingInfo);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_DISPLAY_VOLUME:
                        {
                            // This and the following LED cases each cast the payload to string and
                            // pass it straight to their helper. A non-string payload throws.
                            string soundVolume = (string)dcCommand.Parameters;
                            info = SetDisplayVolume(soundVolume);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_DISPLAY_MODE:
                        {
                            string disPlayMode = (string)dcCommand.Parameters;
                            // Display mode text is passed through unchanged.
                            info = SetDisplayMode(disPlayMode);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_LIGHT:
                        {
                            string ledLightValue = (string)dcCommand.Parameters;
                            // Brightness text is passed through unchanged.
                            info = SetLedLight(ledLightValue);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_COLOR_MODE:
                        {
                            string ledColorValue = (string)dcCommand.Parameters;
                            // Colour mode text is passed through unchanged.
                            info = SetColorMode(ledColorValue);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_ENABLE_TTS:
                        {
                            string ledSoundValue = (string)dcCommand.Parameters;
                            // Text-to-speech switch text is passed through unchanged.
                            info = SetLedEnableTTS(ledSoundValue);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_MODE:
                        {
                            string ledModeValue = (string)dcCommand.Parameters;
                            // LED type text is passed through unchanged.
                            info = SetLedType(ledModeValue);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_485_CHANNEL:
                        {
                            string ledChannelValue = (string)dcCommand.Parameters;
                            // Channel text is passed through unchanged.
                            info = Set485Channel(ledChannelValue);
                            isOK = info.Success;
                        }
                        break;

                    case CMD_GET_DEV_CONN_STATUS:
                        // Takes no payload. Only Success is used here.
                        info = GetDevConnStatus();
                        isOK = info.Success;
                        break;
                    case CMD_GET_CUSTOM_PLATFORM_STATUS:
                        {
                            string jsonInfo = "";
                            // The JSON list returned through ref replaces the payload.
                            info = GetCustomPlatformList(ref jsonInfo);
                            isOK = info.Success;
                            dcCommand.Parameters = jsonInfo;
                        }
                        break;
                    case CMD_GET_CUSTOM_PLATFORM_INFO:
                        {
                            // The payload is an index string on input. It is replaced by the
                            // returned JSON on output.
                            string strIndex = (string)dcCommand.Parameters;
                            string retJsonInfo = "";
                            info = GetCustomPlatformInfo(strIndex, ref retJsonInfo);
                            isOK = info.Success;
                            dcCommand.Parameters = retJsonInfo;
                        }
                        break;
                    case CMD_SET_H264_ENABLE_PLATE_INFO:
                        {
                            string h264OverlayEnable = (string)dcCommand.Parameters;
                            // Overlay switch text is passed through unchanged.
                            info = SetH264OverlayEnablePlateInfo(h264OverlayEnable);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_ADUIOTEST:
                        {
                            // Takes no payload.
                            info = SetAduioTest();
                            isOK = info.Success;
                        }
                        break;
                    case CMD_SET_LED_DISPLAYORIENTATION:
                        {
                            string strSetLedDispAngDir = (string)dcCommand.Parameters;
                            // Orientation text is passed through unchanged.
                            info = SetLedDisplayOrientatio(strSetLedDispAngDir);
                            isOK = info.Success;
                        }
                        break;
                    case CMD_GET_VALID_PERIOD_CFG:
                        {
                            string valPeriodJson = "";
                            // The returned JSON replaces the payload, the same way as the other
                            // read commands.
                            info = GetValidPeriodConfig(ref valPeriodJson);
                            isOK = info.Success;
                            dcCommand.Parameters = valPeriodJson;
                        }
                        break;
                    case CMD_SET_VALID_PERIOD_CFG:
                        {
                            string valPeriodJson = (string)dcCommand.Parameters;
                            // The JSON payload is passed through unchanged.
                            info = SetValidPeriodConfig(valPeriodJson);
                            isOK = info.Success;
                        }
                        break;
                    #endregion
                    // Unknown keys do nothing, so isOK stays false and the command reports
                    // failure.
                    default:
						break;
				}
				
				// Reached by every case that leaves the switch normally. This makes IsSuccess
				// always match the returned value.
				dcCommand.IsSuccess = isOK;

			}
			catch (Exception ex)
			{
				// The inner exception's message, if any, is appended after a space. The message
				// names this instance's IP, not the cast device's.
				string failMsg = ex.Message;
				if (ex.InnerException != null)
				{
					failMsg += " " + ex.InnerException.Message;
				}
				// The full exception goes to LOGFILE before the command is marked failed.
				LogToolsEx.Error2File(LOGFILE, "ProcessCommand Exception={0}", ex);
				isOK = false;
				dcCommand.IsSuccess = false;
				dcCommand.SuccessMessage = dcCommand.FailMessage = string.Format("【{0}】异常:{1}", IP, failMsg);
			}
			// The same value that was written to dcCommand.IsSuccess on every path.
			return isOK;

		}
    }
}
