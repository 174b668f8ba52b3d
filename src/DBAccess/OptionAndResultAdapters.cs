/*
 * Extends the generated adapters for the Option, PlateResult and VideoResult tables with two
 * helpers each: QueryData runs a caller-supplied SELECT and fills a fresh typed table, and
 * QueryDataMaxRowID reads the largest ID so callers can assign the maximum plus one. Both replace
 * the adapter's SelectCommand, disposing the previous one, so whichever call ran last decides what
 * that command holds. Callers must set Connection first; each command takes it from
 * base.Connection at call time.
 */
namespace DBAccess {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SQLite;
    using System.Diagnostics;
    
    public class OptionAdapter : DBAccess.DeviceManageDataSetTableAdapters.OptionTableAdapter
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, true)]
        public virtual DeviceManageDataSet.OptionDataTable QueryData(String SQL)
        {
            // The SQL text is executed as given, so callers must quote and escape any values in
            // it.
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = SQL;
            // 换下的查询命令先释放，不留语句与文件锁到回收时
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;
            DeviceManageDataSet.OptionDataTable dataTable = new DeviceManageDataSet.OptionDataTable();
            // A new table per call means rows from earlier queries never carry over.
            this.Adapter.Fill(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Returns the largest OptionID, or 1 when it cannot be read.
        /// </summary>
        public virtual int QueryDataMaxRowID()
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "select max(OptionID) as MaxRowID from Option;";
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;

            // An untyped DataSet is used because the result has a single MaxRowID column rather
            // than the table's schema.
            DataSet dt = new DataSet();
            Adapter.Fill(dt);
            int ret = 1;
            // On an empty table max() yields NULL, which turns into an empty string and fails the
            // parse, so 1 is returned; the first new option therefore gets ID 2.
            if (!int.TryParse(dt.Tables["Option"].Rows[0]["MaxRowID"].ToString(), out ret))
            {
                ret = 1;
            }
            return ret;
        }
    }

    public class PlateResultAdapter : DBAccess.DeviceManageDataSetTableAdapters.PlateResultTableAdapter
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, true)]
        public virtual DeviceManageDataSet.PlateResultDataTable QueryData(String SQL)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = SQL;
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;
            DeviceManageDataSet.PlateResultDataTable dataTable = new DeviceManageDataSet.PlateResultDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Returns the largest DeviceResultID, or 0 when it cannot be read.
        /// </summary>
        public virtual int QueryDataMaxRowID()
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "select max(DeviceResultID) as MaxRowID from PlateResult;";
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;

            DataSet dt = new DataSet();
            Adapter.Fill(dt);
            int ret = 0;
            // An empty table gives NULL, the parse fails and 0 is returned, so the first plate
            // record gets ID 1.
            if (!int.TryParse(dt.Tables["PlateResult"].Rows[0]["MaxRowID"].ToString(), out ret))
            {
                ret = 0;
            }
            return ret;
        }
    }

    public class VideoResultAdapter : DBAccess.DeviceManageDataSetTableAdapters.VideoResultTableAdapter
    {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
        [global::System.ComponentModel.DataObjectMethodAttribute(global::System.ComponentModel.DataObjectMethodType.Select, true)]
        public virtual DeviceManageDataSet.VideoResultDataTable QueryData(String SQL)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = SQL;
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;
            DeviceManageDataSet.VideoResultDataTable dataTable = new DeviceManageDataSet.VideoResultDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }

        /// <summary>
        /// Returns the largest HistoryVideoID, or 0 when it cannot be read.
        /// </summary>
        public virtual int QueryDataMaxRowID()
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "select max(HistoryVideoID) as MaxRowID from VideoResult;";
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;

            DataSet dt = new DataSet();
            Adapter.Fill(dt);
            int ret = 0;
            // Same NULL-to-0 fallback as the plate helper, so the first video record gets ID 1.
            if (!int.TryParse(dt.Tables["VideoResult"].Rows[0]["MaxRowID"].ToString(), out ret))
            {
                ret = 0;
            }
            return ret;
        }
    }
}
