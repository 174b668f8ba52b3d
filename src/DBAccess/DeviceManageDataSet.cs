/*
 * Defines the in-memory schema for five SQLite tables. Each table class adds its columns in a
 * fixed order, and each row class maps properties to those columns by name. TableAdapterBase
 * builds INSERT, UPDATE and DELETE from these column lists and treats column 0 as the key, so
 * reordering or renaming columns changes the generated SQL. The NewRowFromBuilder overrides make
 * NewRow and Fill produce the typed row classes that the indexers and NewXxxRow methods cast to.
 */
using System;
using System.Data;

namespace DBAccess
{
    /// <summary>
    /// 设备管理与识别结果的类型化数据集，表名、列名与 DeviceManage.db 一致
    /// </summary>
    public class DeviceManageDataSet : DataSet
    {
        /// <summary>
        /// Registers one instance of each table under its own TableName, so callers can reach it as
        /// Tables["Device"], Tables["Option"] and so on. Adding a second table with a name already
        /// present would throw.
        /// </summary>
        public DeviceManageDataSet()
        {
            DataSetName = "DeviceManageDataSet";
            Tables.Add(new DeviceDataTable());
            Tables.Add(new OptionDataTable());
            Tables.Add(new PlateResultDataTable());
            Tables.Add(new VideoResultDataTable());
            Tables.Add(new ComposeFileDataTable());
        }

        /// <summary>
        /// 设备表，第 0 列 DeviceID 为主键
        /// </summary>
        public class DeviceDataTable : TypedTableBase<DeviceRow>
        {
            /// <summary>
            /// DeviceID is added first, so TableAdapterBase uses it as the key for UPDATE and
            /// DELETE. The names must match the database columns because Fill and the generated SQL
            /// both go by name.
            /// </summary>
            public DeviceDataTable()
            {
                // TableAdapterBase maps the adapter's "Table" result to this name, so
                // QueryDataMaxRowID finds its result under Tables["Device"].
                TableName = "Device";
                Columns.Add("DeviceID", typeof(Int64));
                Columns.Add("DeviceName", typeof(String));
                Columns.Add("IPAddress", typeof(String));
                Columns.Add("MACAddress", typeof(String));
                Columns.Add("AutoConnect", typeof(Boolean));
                Columns.Add("SavePath", typeof(String));
                Columns.Add("H264VideoLength", typeof(Int32));
                Columns.Add("MJPEGVideoLength", typeof(Int32));
                Columns.Add("ResultLength", typeof(Int32));
                Columns.Add("ComposeImage", typeof(Boolean));
                Columns.Add("BigImgFile", typeof(String));
                Columns.Add("BinImgFile", typeof(String));
                Columns.Add("SmallImgFile", typeof(String));
                Columns.Add("AttachFile", typeof(String));
                Columns.Add("PlateFile", typeof(String));
                Columns.Add("RecodeFile", typeof(String));
            }

            public int Count { get { return Rows.Count; } }
            /// <summary>
            /// The indexer reads Rows directly and throws IndexOutOfRangeException for an index
            /// outside 0..Count-1.
            /// </summary>
            public DeviceRow this[int index] { get { return (DeviceRow)Rows[index]; } }
            /// <summary>
            /// The returned row is detached: it has the schema but is not in Rows until
            /// AddDeviceRow, and adding the same row twice throws.
            /// </summary>
            public DeviceRow NewDeviceRow() { return (DeviceRow)NewRow(); }
            public void AddDeviceRow(DeviceRow row) { Rows.Add(row); }
            /// <summary>
            /// Rows.Remove detaches the row instead of marking it Deleted, so a later Update sends
            /// no DELETE for it.
            /// </summary>
            public void RemoveDeviceRow(DeviceRow row) { Rows.Remove(row); }
            /// <summary>
            /// Without this override, NewRow and Fill would build plain DataRow objects, and every
            /// cast to DeviceRow above would throw InvalidCastException.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DeviceRow(builder); }
        }

        public class DeviceRow : DataRow
        {
            /// <summary>
            /// The constructor is internal, so rows come only from the table's NewRowFromBuilder.
            /// </summary>
            internal DeviceRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// Value-type properties cast the stored object directly, so reading one while the
            /// column holds DBNull throws InvalidCastException. The String properties use "as" and
            /// return null instead.
            /// </summary>
            public Int64 DeviceID { get { return (Int64)this["DeviceID"]; } set { this["DeviceID"] = value; } }
            public String DeviceName { get { return this["DeviceName"] as String; } set { this["DeviceName"] = value; } }
            public String IPAddress { get { return this["IPAddress"] as String; } set { this["IPAddress"] = value; } }
            public String MACAddress { get { return this["MACAddress"] as String; } set { this["MACAddress"] = value; } }
            /// <summary>
            /// AutoConnect and ComposeImage are Boolean columns, which the adapter sends as
            /// DbType.Boolean.
            /// </summary>
            public Boolean AutoConnect { get { return (Boolean)this["AutoConnect"]; } set { this["AutoConnect"] = value; } }
            public String SavePath { get { return this["SavePath"] as String; } set { this["SavePath"] = value; } }
            public Int32 H264VideoLength { get { return (Int32)this["H264VideoLength"]; } set { this["H264VideoLength"] = value; } }
            public Int32 MJPEGVideoLength { get { return (Int32)this["MJPEGVideoLength"]; } set { this["MJPEGVideoLength"] = value; } }
            public Int32 ResultLength { get { return (Int32)this["ResultLength"]; } set { this["ResultLength"] = value; } }
            public Boolean ComposeImage { get { return (Boolean)this["ComposeImage"]; } set { this["ComposeImage"] = value; } }
            public String BigImgFile { get { return this["BigImgFile"] as String; } set { this["BigImgFile"] = value; } }
            public String BinImgFile { get { return this["BinImgFile"] as String; } set { this["BinImgFile"] = value; } }
            public String SmallImgFile { get { return this["SmallImgFile"] as String; } set { this["SmallImgFile"] = value; } }
            public String AttachFile { get { return this["AttachFile"] as String; } set { this["AttachFile"] = value; } }
            public String PlateFile { get { return this["PlateFile"] as String; } set { this["PlateFile"] = value; } }
            public String RecodeFile { get { return this["RecodeFile"] as String; } set { this["RecodeFile"] = value; } }
        }

        /// <summary>
        /// 选项表
        /// </summary>
        public class OptionDataTable : TypedTableBase<OptionRow>
        {
            /// <summary>
            /// OptionID is column 0 and becomes the adapter key. Nothing in this file sets
            /// ModifyTime; the caller fills it.
            /// </summary>
            public OptionDataTable()
            {
                TableName = "Option";
                Columns.Add("OptionID", typeof(Int64));
                Columns.Add("OptionName", typeof(String));
                Columns.Add("OptionValue", typeof(String));
                Columns.Add("ModifyTime", typeof(DateTime));
            }

            public int Count { get { return Rows.Count; } }
            public OptionRow this[int index] { get { return (OptionRow)Rows[index]; } }
            public OptionRow NewOptionRow() { return (OptionRow)NewRow(); }
            public void AddOptionRow(OptionRow row) { Rows.Add(row); }
            public void RemoveOptionRow(OptionRow row) { Rows.Remove(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new OptionRow(builder); }
        }

        public class OptionRow : DataRow
        {
            internal OptionRow(DataRowBuilder rb) : base(rb) { }

            public Int64 OptionID { get { return (Int64)this["OptionID"]; } set { this["OptionID"] = value; } }
            public String OptionName { get { return this["OptionName"] as String; } set { this["OptionName"] = value; } }
            public String OptionValue { get { return this["OptionValue"] as String; } set { this["OptionValue"] = value; } }
            public DateTime ModifyTime { get { return (DateTime)this["ModifyTime"]; } set { this["ModifyTime"] = value; } }
            /// <summary>
            /// The OptionValue getter already returns null for DBNull; this method separates DBNull
            /// from a stored value. It is the only null test that Option rows offer.
            /// </summary>
            public bool IsOptionValueNull() { return IsNull("OptionValue"); }
        }

        /// <summary>
        /// 车牌识别结果表；DeviceResultID 在表内自增（-1, -2...），提交时才换成库里的编号
        /// </summary>
        public class PlateResultDataTable : TypedTableBase<PlateResultRow>
        {
            /// <summary>
            /// DeviceResultID is added first, so it is both the auto-numbered column and the key
            /// that TableAdapterBase uses in UPDATE and DELETE.
            /// </summary>
            public PlateResultDataTable()
            {
                TableName = "PlateResult";
                DataColumn key = Columns.Add("DeviceResultID", typeof(Int64));
                key.AutoIncrement = true;
                // A negative seed and step keep keys made here below zero, so they cannot equal
                // any zero or positive key loaded by Fill.
                key.AutoIncrementSeed = -1;
                key.AutoIncrementStep = -1;
                Columns.Add("DeviceID", typeof(Int64));
                // Column order here is the order of the generated INSERT and UPDATE column lists.
                // RoadNumber and Peccancy have no typed property and are reachable only through
                // the string indexer.
                Columns.Add("CardID", typeof(Int32));
                Columns.Add("AddDate", typeof(DateTime));
                Columns.Add("Attach", typeof(String));
                Columns.Add("ResultType", typeof(String));
                Columns.Add("PlateName", typeof(String));
                Columns.Add("CarArriveTime", typeof(DateTime));
                Columns.Add("Color", typeof(Int32));
                Columns.Add("ReverseRun", typeof(String));
                Columns.Add("Confidence", typeof(Double));
                Columns.Add("FirstCharConf", typeof(Double));
                Columns.Add("PlateLight", typeof(Int32));
                Columns.Add("PlateVariance", typeof(Int32));
                Columns.Add("CarType", typeof(String));
                Columns.Add("StreetName", typeof(String));
                Columns.Add("FrameName", typeof(String));
                Columns.Add("PlateLightType", typeof(String));
                Columns.Add("VideoScaleSpeed", typeof(Int32));
                Columns.Add("PeccancyReason", typeof(String));
                Columns.Add("RoadNumber", typeof(String));
                Columns.Add("Peccancy", typeof(String));
                Columns.Add("SmallBitmap", typeof(String));
                Columns.Add("SmallBitmapTime", typeof(DateTime));
                Columns.Add("BinImage", typeof(String));
                Columns.Add("BinImageTime", typeof(DateTime));
                Columns.Add("BestSnapshot", typeof(String));
                Columns.Add("BestSnapshotTime", typeof(DateTime));
                Columns.Add("LastSnapshot", typeof(String));
                Columns.Add("LastSnapshotTime", typeof(DateTime));
                Columns.Add("BeginCapture", typeof(String));
                Columns.Add("BeginCaptureTime", typeof(DateTime));
                Columns.Add("BestCapture", typeof(String));
                Columns.Add("BestCaptureTime", typeof(DateTime));
                Columns.Add("LastCapture", typeof(String));
                Columns.Add("LastCaptureTime", typeof(DateTime));
                Columns.Add("ResultStatus", typeof(String));
                Columns.Add("ResultMark", typeof(String));
            }

            public int Count { get { return Rows.Count; } }
            public PlateResultRow this[int index] { get { return (PlateResultRow)Rows[index]; } }
            public PlateResultRow NewPlateResultRow() { return (PlateResultRow)NewRow(); }
            public void AddPlateResultRow(PlateResultRow row) { Rows.Add(row); }
            public void RemovePlateResultRow(PlateResultRow row) { Rows.Remove(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new PlateResultRow(builder); }
        }

        public class PlateResultRow : DataRow
        {
            internal PlateResultRow(DataRowBuilder rb) : base(rb) { }

            public Int64 DeviceResultID { get { return (Int64)this["DeviceResultID"]; } set { this["DeviceResultID"] = value; } }
            public Int64 DeviceID { get { return (Int64)this["DeviceID"]; } set { this["DeviceID"] = value; } }
            public Int32 CardID { get { return (Int32)this["CardID"]; } set { this["CardID"] = value; } }
            public DateTime AddDate { get { return (DateTime)this["AddDate"]; } set { this["AddDate"] = value; } }
            public String Attach { get { return this["Attach"] as String; } set { this["Attach"] = value; } }
            public String ResultType { get { return this["ResultType"] as String; } set { this["ResultType"] = value; } }
            public String PlateName { get { return this["PlateName"] as String; } set { this["PlateName"] = value; } }
            public DateTime CarArriveTime { get { return (DateTime)this["CarArriveTime"]; } set { this["CarArriveTime"] = value; } }
            /// <summary>
            /// Color and the other Int32, Double and DateTime columns throw on DBNull. Only Color
            /// and VideoScaleSpeed among them have Is...Null checks to call first.
            /// </summary>
            public Int32 Color { get { return (Int32)this["Color"]; } set { this["Color"] = value; } }
            public String ReverseRun { get { return this["ReverseRun"] as String; } set { this["ReverseRun"] = value; } }
            public Double Confidence { get { return (Double)this["Confidence"]; } set { this["Confidence"] = value; } }
            public Double FirstCharConf { get { return (Double)this["FirstCharConf"]; } set { this["FirstCharConf"] = value; } }
            public Int32 PlateLight { get { return (Int32)this["PlateLight"]; } set { this["PlateLight"] = value; } }
            public Int32 PlateVariance { get { return (Int32)this["PlateVariance"]; } set { this["PlateVariance"] = value; } }
            public String CarType { get { return this["CarType"] as String; } set { this["CarType"] = value; } }
            public String StreetName { get { return this["StreetName"] as String; } set { this["StreetName"] = value; } }
            public String FrameName { get { return this["FrameName"] as String; } set { this["FrameName"] = value; } }
            public String PlateLightType { get { return this["PlateLightType"] as String; } set { this["PlateLightType"] = value; } }
            public Int32 VideoScaleSpeed { get { return (Int32)this["VideoScaleSpeed"]; } set { this["VideoScaleSpeed"] = value; } }
            public String PeccancyReason { get { return this["PeccancyReason"] as String; } set { this["PeccancyReason"] = value; } }
            public String SmallBitmap { get { return this["SmallBitmap"] as String; } set { this["SmallBitmap"] = value; } }
            /// <summary>
            /// Several String columns here are paired with a DateTime column carrying a Time
            /// suffix. The Time getters cast directly and fail when the column is DBNull.
            /// </summary>
            public DateTime SmallBitmapTime { get { return (DateTime)this["SmallBitmapTime"]; } set { this["SmallBitmapTime"] = value; } }
            public String BinImage { get { return this["BinImage"] as String; } set { this["BinImage"] = value; } }
            public DateTime BinImageTime { get { return (DateTime)this["BinImageTime"]; } set { this["BinImageTime"] = value; } }
            public String BestSnapshot { get { return this["BestSnapshot"] as String; } set { this["BestSnapshot"] = value; } }
            public DateTime BestSnapshotTime { get { return (DateTime)this["BestSnapshotTime"]; } set { this["BestSnapshotTime"] = value; } }
            public String LastSnapshot { get { return this["LastSnapshot"] as String; } set { this["LastSnapshot"] = value; } }
            public DateTime LastSnapshotTime { get { return (DateTime)this["LastSnapshotTime"]; } set { this["LastSnapshotTime"] = value; } }
            public String BeginCapture { get { return this["BeginCapture"] as String; } set { this["BeginCapture"] = value; } }
            public DateTime BeginCaptureTime { get { return (DateTime)this["BeginCaptureTime"]; } set { this["BeginCaptureTime"] = value; } }
            public String BestCapture { get { return this["BestCapture"] as String; } set { this["BestCapture"] = value; } }
            public DateTime BestCaptureTime { get { return (DateTime)this["BestCaptureTime"]; } set { this["BestCaptureTime"] = value; } }
            public String LastCapture { get { return this["LastCapture"] as String; } set { this["LastCapture"] = value; } }
            public DateTime LastCaptureTime { get { return (DateTime)this["LastCaptureTime"]; } set { this["LastCaptureTime"] = value; } }
            public String ResultStatus { get { return this["ResultStatus"] as String; } set { this["ResultStatus"] = value; } }
            public String ResultMark { get { return this["ResultMark"] as String; } set { this["ResultMark"] = value; } }
            public bool IsColorNull() { return IsNull("Color"); }
            public bool IsVideoScaleSpeedNull() { return IsNull("VideoScaleSpeed"); }
            /// <summary>
            /// PeccancyReason's getter yields null on DBNull either way; this check tells the two
            /// cases apart.
            /// </summary>
            public bool IsPeccancyReasonNull() { return IsNull("PeccancyReason"); }
        }

        /// <summary>
        /// 录像记录表
        /// </summary>
        public class VideoResultDataTable : TypedTableBase<VideoResultRow>
        {
            /// <summary>
            /// HistoryVideoID is column 0 and serves as the adapter key. Unlike the PlateResult key
            /// it is not auto-numbered, so callers must supply it on new rows.
            /// </summary>
            public VideoResultDataTable()
            {
                TableName = "VideoResult";
                Columns.Add("HistoryVideoID", typeof(Int64));
                Columns.Add("DeviceID", typeof(Int64));
                Columns.Add("VideoFile", typeof(String));
            }

            public int Count { get { return Rows.Count; } }
            public VideoResultRow this[int index] { get { return (VideoResultRow)Rows[index]; } }
            public VideoResultRow NewVideoResultRow() { return (VideoResultRow)NewRow(); }
            public void AddVideoResultRow(VideoResultRow row) { Rows.Add(row); }
            public void RemoveVideoResultRow(VideoResultRow row) { Rows.Remove(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new VideoResultRow(builder); }
        }

        public class VideoResultRow : DataRow
        {
            internal VideoResultRow(DataRowBuilder rb) : base(rb) { }

            public Int64 HistoryVideoID { get { return (Int64)this["HistoryVideoID"]; } set { this["HistoryVideoID"] = value; } }
            public Int64 DeviceID { get { return (Int64)this["DeviceID"]; } set { this["DeviceID"] = value; } }
            public String VideoFile { get { return this["VideoFile"] as String; } set { this["VideoFile"] = value; } }
        }

        /// <summary>
        /// 合成图片记录表
        /// </summary>
        public class ComposeFileDataTable : TypedTableBase<ComposeFileRow>
        {
            /// <summary>
            /// ComposeID is column 0, so it keys the adapter's UPDATE and DELETE and is the column
            /// whose maximum ComposeFileAdapter.QueryDataMaxRowID reads. It is not auto-numbered,
            /// so new rows need an explicit value.
            /// </summary>
            public ComposeFileDataTable()
            {
                TableName = "ComposeFile";
                Columns.Add("ComposeID", typeof(Int64));
                Columns.Add("DeviceResultID", typeof(Int64));
            }

            public int Count { get { return Rows.Count; } }
            public ComposeFileRow this[int index] { get { return (ComposeFileRow)Rows[index]; } }
            public ComposeFileRow NewComposeFileRow() { return (ComposeFileRow)NewRow(); }
            public void AddComposeFileRow(ComposeFileRow row) { Rows.Add(row); }
            public void RemoveComposeFileRow(ComposeFileRow row) { Rows.Remove(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ComposeFileRow(builder); }
        }

        public class ComposeFileRow : DataRow
        {
            internal ComposeFileRow(DataRowBuilder rb) : base(rb) { }

            public Int64 ComposeID { get { return (Int64)this["ComposeID"]; } set { this["ComposeID"] = value; } }
            /// <summary>
            /// This column has the same name and Int64 type as the PlateResult key column.
            /// </summary>
            public Int64 DeviceResultID { get { return (Int64)this["DeviceResultID"]; } set { this["DeviceResultID"] = value; } }
        }
    }
}
