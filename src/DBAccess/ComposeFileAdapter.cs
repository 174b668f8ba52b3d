/*
 * Runs caller-supplied SELECTs against the ComposeFile table and finds its largest ComposeID. Both
 * methods swap a fresh command into the inherited adapter's SelectCommand. Each command copies
 * Connection when it is built, so Connection must be set before either method is called.
 */
namespace DBAccess {
    using System;
    using System.Data;
    using System.Data.SQLite;

    /// <summary>
    /// ComposeFile 表的原始 SQL 查询，同 OptionAdapter；表为空时最大 ID 为 0
    /// </summary>
    public class ComposeFileAdapter : DBAccess.DeviceManageDataSetTableAdapters.ComposeFileTableAdapter
    {
        public virtual DeviceManageDataSet.ComposeFileDataTable QueryData(String SQL)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            // The base Connection setter re-points SelectCommand only when one already exists, so
            // each new command takes the connection here.
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = SQL;
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;
            DeviceManageDataSet.ComposeFileDataTable dataTable = new DeviceManageDataSet.ComposeFileDataTable();
            this.Adapter.Fill(dataTable);
            return dataTable;
        }

        public virtual int QueryDataMaxRowID()
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "select max(ComposeID) as MaxRowID from ComposeFile;";
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;

            DataSet dt = new DataSet();
            Adapter.Fill(dt);
            int ret = 0;
            // The adapter's "Table" mapping renames the result to ComposeFile. On an empty table
            // max() yields NULL, whose ToString() is "", so TryParse fails and the method returns
            // 0.
            if (!int.TryParse(dt.Tables["ComposeFile"].Rows[0]["MaxRowID"].ToString(), out ret))
            {
                ret = 0;
            }
            return ret;
        }
    }
}
