/*
 * Writes the files of one plate recognition result to disk. These are big, small and binary image
 * bytes, an info file, a plate text file and a running record file, all placed in an hour folder
 * under FilePath. Each save method first resolves the shared cached folder m_currentDir, building
 * base\yyyyMMddHH or base\History\yyyyMMddHH when the cache is unset, missing or of the wrong
 * live/history kind, and adds a channel subfolder when ChannelID is not -1. Names come from
 * BuildFileName, which fills ${Tag} placeholders in the configured templates. Only SavePlateInfo
 * calls EndPlateRecord, which clears the cached folder once Interval hours have passed, so images
 * saved after it follow the new folder.
 */
using Seltedex.DeviceSDK;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PlateResultFile
{
  public class PlateFile : IDisposable
  {
    private const string PlateFileLog = "PlateFileLog";
    private bool disposed = false;
    /// <summary>
    /// Root folder for all output; when it is empty, the image and plate save methods return null
    /// or false without writing anything.
    /// </summary>
    private string m_baseFilePath = string.Empty;
    /// <summary>
    /// Length of a folder period in hours, compared by EndPlateRecord against the rounded-up hours
    /// since m_firststamp.
    /// </summary>
    private int m_interval = 1;
    /// <summary>
    /// Stamp that opened the current folder period; MinValue means none yet, so the next
    /// EndPlateRecord call adopts its stamp.
    /// </summary>
    private DateTime m_firststamp = DateTime.MinValue;
    private DateTime m_laststame = new DateTime();
    /// <summary>
    /// Cached hour folder shared by every save method; null makes the next save rebuild it from
    /// that call's TimeStamp, so one folder stays in use across clock hours until it is cleared.
    /// </summary>
    private string m_currentDir = null;
    /// <summary>
    /// Name templates for each output kind, passed to BuildFileName; a null or empty template gives
    /// the default stamp-and-card name.
    /// </summary>
    private string m_BigImgFile = null;
    private string m_SmallImgFile = null;
    private string m_BinImgFile = null;
    private string m_PlateFile = null;
    private string m_AttachFile = null;
    private string m_RecodeFile = null;
    /// <summary>
    /// Stamp whose day and hour name the SaveDoc folder used by SaveTrafficInfo.
    /// </summary>
    private DateTime m_prestrTime = DateTime.MinValue;
    /// <summary>
    /// -1 writes straight into the hour folder; any other value adds a per-channel subfolder
    /// through GetITTSFilePath.
    /// </summary>
    private int m_ChannelID = -1;

    public string FilePath
    {
      get => this.m_baseFilePath;
      // Creates the folder at once and drops the cached hour folder, so the next save rebuilds
      // under the new root; an invalid path throws here from CreateDirectory.
      set
      {
        if (value == this.m_baseFilePath)
          return;
        if (!Directory.Exists(value))
          Directory.CreateDirectory(value);
        this.m_baseFilePath = value;
        this.m_currentDir = null;
      }
    }

    public int Interval
    {
      get => this.m_interval;
      set
      {
        if (value == this.m_interval)
          return;
        this.m_interval = value;
      }
    }

    public string BigImgFile
    {
      get => this.m_BigImgFile;
      set
      {
        if (value == this.m_BigImgFile)
          return;
        this.m_BigImgFile = value;
      }
    }

    public string SmallImgFile
    {
      get => this.m_SmallImgFile;
      set
      {
        if (value == this.m_SmallImgFile)
          return;
        this.m_SmallImgFile = value;
      }
    }

    public string BinImgFile
    {
      get => this.m_BinImgFile;
      set
      {
        if (value == this.m_BinImgFile)
          return;
        this.m_BinImgFile = value;
      }
    }

    public string PlateFileName
    {
      get => this.m_PlateFile;
      set
      {
        if (value == this.m_PlateFile)
          return;
        this.m_PlateFile = value;
      }
    }

    public string AttachFile
    {
      get => this.m_AttachFile;
      set
      {
        if (value == this.m_AttachFile)
          return;
        this.m_AttachFile = value;
      }
    }

    public string RecodeFile
    {
      get => this.m_RecodeFile;
      set
      {
        if (value == this.m_RecodeFile)
          return;
        this.m_RecodeFile = value;
      }
    }

    public int ChannelID
    {
      get => this.m_ChannelID;
      set
      {
        if (value == this.m_ChannelID)
          return;
        this.m_ChannelID = value;
      }
    }

    /// <summary>
    /// Writes the bytes to &lt;folder&gt;\&lt;name&gt;.jpg and returns the full path, or null when
    /// no root is set, the folder can't be made or the write fails. The ${ImageNo} value is ImgType
    /// minus one; the other save methods pass -1, which renders as nothing.
    /// </summary>
    public string SaveBigImage(
      uint CardID,
      byte[] lpImageData,
      int cbImageDataSize,
      DateTime TimeStamp,
      BIGIMAGEKIND ImgType,
      string PlateColor,
      string PleteName,
      int Speed,
      string ip,
      string device,
      string way,
      string Peccancy,
      bool isHistory = false)
    {
      if (string.IsNullOrEmpty(this.m_baseFilePath))
        return null;
      // Rebuild when the cache is unset, deleted from disk, or a live folder is cached for a
      // history save or the reverse; the kind is a substring test, so a root whose path contains
      // History reads as a history folder.
      if (this.m_currentDir == null || !Directory.Exists(this.m_currentDir) || !isHistory && this.m_currentDir.Contains("History") || isHistory && !this.m_currentDir.Contains("History"))
      {
        // Folder name is the stamp's hour, e.g. a stamp at 14:35 gives a name ending in 14; the
        // stamp of whichever call rebuilds the folder decides it for later saves too.
        string path = Path.Combine(this.m_baseFilePath, TimeStamp.ToString("yyyyMMddHH"));
        if (isHistory)
        {
          path = Path.Combine(this.m_baseFilePath, "History");
          path = Path.Combine(path, TimeStamp.ToString("yyyyMMddHH"));
        }
        if (!Directory.Exists(path))
        {
          try
          {
            Directory.CreateDirectory(path);
          }
          catch (Exception ex)
          {
            DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Create New Dir Fail:New Dir={0} Error={1}", path, ex);
            return null;
          }
        }
        this.m_currentDir = path;
      }
      string fileName = this.BuildFileName(this.m_BigImgFile, CardID, TimeStamp, PlateColor, PleteName, (int) (ImgType - 1), Speed, ip, device, way, Peccancy) + ".jpg";
      string imagePath = this.m_ChannelID != -1 ? Path.Combine(this.GetITTSFilePath(this.m_currentDir, this.m_ChannelID), fileName) : Path.Combine(this.m_currentDir, fileName);
      try
      {
        // FileMode.Create truncates an existing file, so two results with the same generated name
        // keep only the last image.
        FileStream output = new FileStream(imagePath, FileMode.Create, FileAccess.Write, FileShare.None);
        BinaryWriter binaryWriter = new BinaryWriter(output);
        try
        {
          binaryWriter.Write(lpImageData);
        }
        finally
        {
          binaryWriter.Close();
          output.Close();
          output.Dispose();
          binaryWriter.Dispose();
        }
      }
      catch (Exception ex)
      {
        DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Save BigImage To File Fail:FileName={0} ImageTime={1} Error={2}", imagePath, TimeStamp, ex);
        return null;
      }
      return imagePath;
    }

    /// <summary>
    /// Follows the folder and channel rules of SaveBigImage, but writes a .bmp named from the
    /// SmallImgFile template.
    /// </summary>
    public string SaveSmallImage(
      uint CardID,
      byte[] lpImageData,
      int cbImageDataSize,
      DateTime TimeStamp,
      uint Width,
      uint Height,
      string PlateColor,
      string PleteName,
      int Speed,
      string ip,
      string device,
      string way,
      string Peccancy,
      bool isHistory = false)
    {
      if (string.IsNullOrEmpty(this.m_baseFilePath))
        return null;
      if (this.m_currentDir == null || !Directory.Exists(this.m_currentDir) || !isHistory && this.m_currentDir.Contains("History") || isHistory && !this.m_currentDir.Contains("History"))
      {
        string path = Path.Combine(this.m_baseFilePath, TimeStamp.ToString("yyyyMMddHH"));
        if (isHistory)
        {
          path = Path.Combine(this.m_baseFilePath, "History");
          path = Path.Combine(path, TimeStamp.ToString("yyyyMMddHH"));
        }
        if (!Directory.Exists(path))
        {
          try
          {
            Directory.CreateDirectory(path);
          }
          catch (Exception ex)
          {
            DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Create New Dir Fail:New Dir={0} Error={1}", path, ex);
            return null;
          }
        }
        this.m_currentDir = path;
      }
      string fileName = this.BuildFileName(this.m_SmallImgFile, CardID, TimeStamp, PlateColor, PleteName, -1, Speed, ip, device, way, Peccancy) + ".bmp";
      string imagePath = this.m_ChannelID != -1 ? Path.Combine(this.GetITTSFilePath(this.m_currentDir, this.m_ChannelID), fileName) : Path.Combine(this.m_currentDir, fileName);
      try
      {
        FileStream output = new FileStream(imagePath, FileMode.Create, FileAccess.Write, FileShare.None);
        BinaryWriter binaryWriter = new BinaryWriter(output);
        try
        {
          binaryWriter.Write(lpImageData);
        }
        finally
        {
          binaryWriter.Close();
          output.Close();
          binaryWriter.Dispose();
          output.Dispose();
        }
        return imagePath;
      }
      catch (Exception ex)
      {
        DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Save Small Iamge To File Fail:FileName={0} ImageTime={1} Error={2}", imagePath, TimeStamp, ex);
        return null;
      }
    }

    /// <summary>
    /// Same folder and channel rules as the other image saves; writes the bytes as a .bin named
    /// from the BinImgFile template and returns its path or null.
    /// </summary>
    public string SaveBinImage(
      uint CardID,
      byte[] lpImageData,
      int cbImageDataSize,
      DateTime TimeStamp,
      string PlateColor,
      string PleteName,
      int Speed,
      string ip,
      string device,
      string way,
      string Peccancy,
      bool isHistory = false)
    {
      if (string.IsNullOrEmpty(this.m_baseFilePath))
        return null;
      if (this.m_currentDir == null || !Directory.Exists(this.m_currentDir) || !isHistory && this.m_currentDir.Contains("History") || isHistory && !this.m_currentDir.Contains("History"))
      {
        string dir = Path.Combine(this.m_baseFilePath, TimeStamp.ToString("yyyyMMddHH"));
        if (isHistory)
          dir = Path.Combine(Path.Combine(this.m_baseFilePath, "History"), TimeStamp.ToString("yyyyMMddHH"));
        if (!Directory.Exists(dir))
        {
          try
          {
            Directory.CreateDirectory(dir);
          }
          catch (Exception ex)
          {
            DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Create New Dir Fail:New Dir={0} Error={1}", dir, ex);
            return null;
          }
        }
        this.m_currentDir = dir;
      }
      string fileName = this.BuildFileName(this.m_BinImgFile, CardID, TimeStamp, PlateColor, PleteName, -1, Speed, ip, device, way, Peccancy) + ".bin";
      string binPath = this.m_ChannelID == -1 ? Path.Combine(this.m_currentDir, fileName) : Path.Combine(this.GetITTSFilePath(this.m_currentDir, this.m_ChannelID), fileName);
      try
      {
        FileStream stream = new FileStream(binPath, FileMode.Create, FileAccess.Write, FileShare.None);
        BinaryWriter writer = new BinaryWriter(stream);
        try
        {
          writer.Write(lpImageData);
        }
        finally
        {
          writer.Close();
          stream.Close();
          writer.Dispose();
          stream.Dispose();
        }
        return binPath;
      }
      catch (Exception ex)
      {
        DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Save binary image To File Fail:FileName={0} ImageTime={1} Error={2}", binPath, TimeStamp, ex);
        return null;
      }
    }

    /// <summary>
    /// Writes three files for one result and returns true only if all of them succeed: an .inf of
    /// the parsed AppendInfo lines plus a result-type line, a .txt holding the plate number, and a
    /// record .txt with the plate and frame name separated by a tab. Any exception, including
    /// invalid AppendInfo XML or a null PlateNo, is logged with the path being worked on and gives
    /// false; files written before the failure stay on disk.
    /// </summary>
    public bool SavePlateInfo(
      uint CardID,
      string PlateNo,
      string AppendInfo,
      DateTime TimeStamp,
      string PlateColor,
      int Speed,
      string ip,
      string device,
      string way,
      string ResultType,
      string Peccancy,
      bool isHistory = false)
    {
      if (string.IsNullOrEmpty(this.m_baseFilePath))
        return false;
      // Runs before the folder check so that an elapsed interval clears m_currentDir and this
      // result opens a new hour folder; image saves made afterwards follow that folder.
      this.EndPlateRecord(TimeStamp);
      if (this.m_currentDir == null || !Directory.Exists(this.m_currentDir) || !isHistory && this.m_currentDir.Contains("History") || isHistory && !this.m_currentDir.Contains("History"))
      {
        string path = Path.Combine(this.m_baseFilePath, TimeStamp.ToString("yyyyMMddHH"));
        if (isHistory)
        {
          path = Path.Combine(this.m_baseFilePath, "History");
          path = Path.Combine(path, TimeStamp.ToString("yyyyMMddHH"));
        }
        if (!Directory.Exists(path))
        {
          try
          {
            Directory.CreateDirectory(path);
          }
          catch (Exception ex)
          {
            DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Create New Dir Fail:New Dir={0} Error={1}", path, ex);
            return false;
          }
        }
        this.m_currentDir = path;
      }
      string filePath = "";
      try
      {
        filePath = this.BuildFileName(this.m_AttachFile, CardID, TimeStamp, PlateColor, PlateNo, -1, Speed, ip, device, way, Peccancy) + ".inf";
        filePath = this.m_ChannelID != -1 ? Path.Combine(this.GetITTSFilePath(this.m_currentDir, this.m_ChannelID), filePath) : Path.Combine(this.m_currentDir, filePath);
        // Parsed before any file is opened, so malformed XML fails the call with nothing written.
        string[] appendLines = PlateFile.ParseAppendInfo(AppendInfo);
        StreamWriter infoWriter = new StreamWriter(filePath, false, System.Text.Encoding.UTF8);
        try
        {
          foreach (string line in appendLines)
            infoWriter.WriteLine(line.Trim().Trim(new char[1]));
          infoWriter.WriteLine(string.Format("{0}{1}", "结果类型:", ResultType));
        }
        finally
        {
          infoWriter.Close();
          infoWriter.Dispose();
        }
        filePath = this.BuildFileName(this.m_PlateFile, CardID, TimeStamp, PlateColor, PlateNo, -1, Speed, ip, device, way, Peccancy) + ".txt";
        // Checked before the plate file is rewritten; it decides below whether the record file's
        // last line is replaced or a new line is appended.
        bool plateFileExists = false;
        filePath = this.m_ChannelID == -1 ? Path.Combine(this.m_currentDir, filePath) : Path.Combine(this.GetITTSFilePath(this.m_currentDir, this.m_ChannelID), filePath);
        if (System.IO.File.Exists(filePath))
          plateFileExists = true;
        StreamWriter plateWriter = new StreamWriter(filePath, false, System.Text.Encoding.UTF8);
        try
        {
          plateWriter.WriteLine(PlateNo.Trim().Trim(new char[1]));
        }
        finally
        {
          plateWriter.Close();
          plateWriter.Dispose();
        }
        filePath = this.BuildFileName(this.m_RecodeFile, CardID, TimeStamp, PlateColor, PlateNo, -1, Speed, ip, device, way, Peccancy) + ".txt";
        filePath = this.m_ChannelID == -1 ? Path.Combine(this.m_currentDir, filePath) : Path.Combine(this.GetITTSFilePath(this.m_currentDir, this.m_ChannelID), filePath);
        // Take the line carrying this label and keep what follows the full-width colon that
        // ParseAppendInfo places between name and value; with no such colon IndexOf gives -1 and
        // the whole line is kept. A value containing NULL becomes empty.
        string frameName = appendLines.FirstOrDefault<string>(r => r.Contains("视频帧名"));
        if (!string.IsNullOrEmpty(frameName))
        {
          frameName = frameName.Substring(frameName.IndexOf("：") + 1);
          if (frameName.Contains("NULL"))
            frameName = "";
        }
        // E.g. plate "ABC123" padded with NULs and frame "f01" give "ABC123\tf01".
        string recordLine = string.Format("{0}\t{1}", PlateNo.Trim().Trim(new char[1]), frameName);
        // A plate file with this generated name already existed, so the record file is read, its
        // last line replaced by the new line and the file rewritten; if the record file itself is
        // absent the reader throws and the call returns false.
        if (plateFileExists)
        {
          StreamReader streamReader = new StreamReader(filePath, System.Text.Encoding.UTF8);
          StringBuilder stringBuilder = new StringBuilder();
          List<string> recordLines = new List<string>();
          try
          {
            stringBuilder.Append(streamReader.ReadToEnd());
            // RemoveEmptyEntries drops blank lines, so the rewrite also removes any blank lines
            // the file held.
            recordLines = stringBuilder.ToString().Split(new string[1]
            {
              Environment.NewLine
            }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
            recordLines[recordLines.Count - 1] = recordLine;
          }
          finally
          {
            streamReader.Close();
            streamReader.Dispose();
          }
          if (recordLines.Count > 0)
          {
            StreamWriter recordWriter = new StreamWriter(filePath, false, System.Text.Encoding.UTF8);
            try
            {
              recordWriter.WriteLine(string.Join(Environment.NewLine, recordLines.ToArray()));
            }
            finally
            {
              recordWriter.Close();
              recordWriter.Dispose();
            }
          }
        }
        else
        {
          // Append mode creates the file when absent, so the record gains one line per plate name
          // not seen before.
          StreamWriter recordWriter = new StreamWriter(filePath, true, System.Text.Encoding.UTF8);
          try
          {
            recordWriter.WriteLine(recordLine);
          }
          finally
          {
            recordWriter.Close();
            recordWriter.Dispose();
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "Save txt Info Fail:fileName={0} Error={1}", filePath, ex);
        return false;
      }
    }

    /// <summary>
    /// Clears the cached folder when the rounded-up absolute hours between TimeStamp and the
    /// period's first stamp reach Interval. With Interval 2 and a first stamp at 10:00, 10:50 gives
    /// ceil(0.83)=1 and keeps the folder, while 11:10 gives ceil(1.17)=2 and clears it. With
    /// Interval 1 any stamp different from the first clears it. Abs makes earlier stamps count like
    /// later ones. Always returns true.
    /// </summary>
    public bool EndPlateRecord(DateTime TimeStamp)
    {
      if (this.m_firststamp == DateTime.MinValue)
        this.m_firststamp = TimeStamp;
      if ((int) Math.Ceiling(Math.Abs((TimeStamp - this.m_firststamp).TotalHours)) >= this.m_interval)
      {
        this.m_currentDir = null;
        this.m_firststamp = TimeStamp;
      }
      this.m_laststame = TimeStamp;
      return true;
    }

    /// <summary>
    /// Fills a template by splitting on ${ and reading each piece up to its first } as a trimmed,
    /// case-insensitive tag, then appending that tag's value and the text after the brace. Example:
    /// "car_${CardID}_${speed}" with CardID 42 and Speed 60 splits into "car_", "CardID}_",
    /// "speed}" and yields "car_00000042_60". A template without ${ is returned unchanged; an
    /// unknown tag drops both the tag and the text that follows it.
    /// </summary>
    public string BuildFileName(
      string filename,
      uint CardID,
      DateTime TimeStamp,
      string PlateColor,
      string PlateName,
      int ImageNo,
      int Speed,
      string IP,
      string Device,
      string Way,
      string Peccancy)
    {
      // Default name is the stamp to the second, an underscore and the card ID padded to eight
      // digits, e.g. 42 becomes 00000042.
      if (filename == null || string.IsNullOrEmpty(filename))
        return TimeStamp.ToString("yyyyMMddHHmmss_") + CardID.ToString("D8");
      string[] parts = filename.Split(new string[1]
      {
        "${"
      }, StringSplitOptions.None);
      if (parts.Length < 2)
        return parts[0];
      // Text values are made legal for file names first; numbers and stamp parts need no cleaning.
      PlateColor = PlateFile.ToFileNamePart(PlateColor);
      PlateName = PlateFile.ToFileNamePart(PlateName);
      IP = PlateFile.ToFileNamePart(IP);
      Device = PlateFile.ToFileNamePart(Device);
      Way = PlateFile.ToFileNamePart(Way);
      Peccancy = PlateFile.ToFileNamePart(Peccancy);
      string name = parts[0];
      for (int index = 1; index < parts.Length; ++index)
      {
        string part = parts[index];
        int closeIndex = part.IndexOf('}');
        string tag = part.Substring(0, closeIndex).Trim();
        switch (tag.ToUpper())
        {
          case "YEAR":
            // The same pattern repeats for every tag: append the value, then any literal text that
            // followed the closing brace.
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("yyyy") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("yyyy");
            continue;
          case "MONTH":
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("MM") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("MM");
            continue;
          case "DAY":
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("dd") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("dd");
            continue;
          case "HOUR":
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("HH") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("HH");
            continue;
          case "MINUTE":
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("mm") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("mm");
            continue;
          case "SECOND":
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("ss") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("ss");
            continue;
          case "MILLISECOND":
            if (part.Length != closeIndex + 1)
            {
              name = name + TimeStamp.ToString("fff") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += TimeStamp.ToString("fff");
            continue;
          case "CARDID":
            if (part.Length != closeIndex + 1)
            {
              name = name + CardID.ToString("D8") + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += CardID.ToString("D8");
            continue;
          case "PLATECOLOR":
            if (part.Length != closeIndex + 1)
            {
              name = name + PlateColor + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += PlateColor;
            continue;
          case "PLATENAME":
            if (part.Length != closeIndex + 1)
            {
              name = name + PlateName + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += PlateName;
            continue;
          case "PECCANCY":
            if (part.Length != closeIndex + 1)
            {
              name = name + Peccancy + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += Peccancy;
            continue;
          case "IMAGENO":
            if (part.Length != closeIndex + 1)
            {
              // -1 marks no image number and renders as nothing, which is what small, binary and
              // plate-info saves pass.
              name += (ImageNo == -1 ? "" : ImageNo.ToString()) + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += ImageNo == -1 ? "" : ImageNo.ToString();
            continue;
          case "SPEED":
            if (part.Length != closeIndex + 1)
            {
              name = name + Speed.ToString() + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += Speed.ToString();
            continue;
          case "IP":
            if (part.Length != closeIndex + 1)
            {
              name = name + IP + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += IP;
            continue;
          case "DEVICE":
            if (part.Length != closeIndex + 1)
            {
              name = name + Device + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += Device;
            continue;
          case "WAY":
            if (part.Length != closeIndex + 1)
            {
              name = name + Way + part.Substring(closeIndex + 1, part.Length - closeIndex - 1);
              continue;
            }
            name += Way;
            continue;
          default:
            continue;
        }
      }
      return name;
    }

    /// <summary>
    /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore, e.g.
    /// "a/b" becomes "a_b"; null and empty values pass through, so a null value appends nothing in
    /// BuildFileName.
    /// </summary>
    private static string ToFileNamePart(string value)
    {
      if (string.IsNullOrEmpty(value))
        return value;
      char[] invalidChars = Path.GetInvalidFileNameChars();
      StringBuilder stringBuilder = new StringBuilder(value.Length);
      foreach (char ch in value)
        stringBuilder.Append(Array.IndexOf<char>(invalidChars, ch) >= 0 ? '_' : ch);
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Only marks the instance disposed, as no files stay open between calls; it also forces a full
    /// garbage collection on every call.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.Collect();
    }

    protected virtual void Dispose(bool disposing)
    {
      if (this.disposed)
        return;
      if (disposing)
        this.disposed = true;
    }

    /// <summary>
    /// Writes pString to SaveDoc\&lt;yyyyMMddHH&gt;\filename under the root, one WriteLine per
    /// '\n'-separated piece, overwriting an existing file. Any exception is logged and gives false.
    /// It ignores ChannelID and the cached folder, and with an empty root the path is relative to
    /// the working directory. Input with \r\n keeps each \r before the written line break.
    /// </summary>
    public bool SaveTrafficInfo(DateTime dt, string filename, string pString)
    {
      // The SaveDoc hour folder follows the day and the hour of the stamp.
      if (this.m_prestrTime == DateTime.MinValue || this.m_prestrTime.Date != dt.Date || this.m_prestrTime.Hour != dt.Hour)
        this.m_prestrTime = dt;
      try
      {
        // filename may itself hold subfolders; GetDirectoryName covers them, so the whole chain is
        // created below.
        filename = Path.Combine(this.m_baseFilePath, "SaveDoc\\" + this.m_prestrTime.ToString("yyyyMMddHH") + "\\" + filename);
        if (!Directory.Exists(Path.GetDirectoryName(filename)))
          Directory.CreateDirectory(Path.GetDirectoryName(filename));
        using (StreamWriter streamWriter = new StreamWriter(filename))
        {
          foreach (string line in pString.Split('\n'))
            streamWriter.WriteLine(line);
          streamWriter.Close();
        }
      }
      catch (Exception ex)
      {
        DeviceConfigTool.CommonUtilityTool.LogToolsEx.Error2File(PlateFileLog, "SaveTrafficInfo:fileName={0} Error={1}", filename, ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Appends a fixed prefix and the channel number to the given folder. Creation errors are
    /// swallowed, so a folder that can't be made shows up as the caller's write failing and being
    /// logged there.
    /// </summary>
    private string GetITTSFilePath(string strCurrFilePath, int iChannelID)
    {
      string channelDir = strCurrFilePath + "\\通道" + iChannelID.ToString();
      if (!Directory.Exists(channelDir))
      {
        try
        {
          Directory.CreateDirectory(channelDir);
        }
        catch
        {
        }
      }
      return channelDir;
    }

    /// <summary>
    /// Turns the first Result element found at any depth into name：value lines, one for each child
    /// that has a chnname attribute, using its value attribute or else its trimmed text. Example:
    /// &lt;Result&gt;&lt;a chnname="S" value="60"/&gt;&lt;b&gt;x&lt;/b&gt;&lt;/Result&gt; gives the
    /// single line "S：60", and b is skipped. No Result element gives an empty array; invalid or
    /// null input throws from XDocument.Parse.
    /// </summary>
    public static string[] ParseAppendInfo(string xml)
    {
      List<string> lines = new List<string>();
      XElement element = XDocument.Parse(xml).Descendants("Result").FirstOrDefault<XElement>();
      if (element == null)
        return Array.Empty<string>();
      foreach (XElement child in element.Elements())
      {
        XAttribute nameAttribute = child.Attribute("chnname");
        if (nameAttribute != null)
        {
          string name = nameAttribute.Value;
          string value = child.Attribute("value")?.Value;
          if (value == null)
            value = child.Value?.Trim();
          lines.Add(name + "：" + value);
        }
      }
      return lines.ToArray();
    }
  }
}
