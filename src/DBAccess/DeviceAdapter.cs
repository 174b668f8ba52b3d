/*
 * Reads Device rows with caller-supplied SQL and finds the highest DeviceID. Each call installs a
 * new select command on the inherited adapter, and that command copies Connection when built, so
 * Connection must be set first.
 */
namespace DBAccess {
    using System;
    using System.Data;
    using System.Data.SQLite;

    /// <summary>
    /// Device 表的原始 SQL 查询，同 OptionAdapter；表为空时最大 ID 为 0
    /// </summary>
    public class DeviceAdapter : DBAccess.DeviceManageDataSetTableAdapters.DeviceTableAdapter
    {
        public virtual DeviceManageDataSet.DeviceDataTable QueryData(String SQL)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = SQL;
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;
            DeviceManageDataSet.DeviceDataTable dataTable = new DeviceManageDataSet.DeviceDataTable();
            // Fill builds rows through the table's NewRowFromBuilder override, so the returned
            // rows are DeviceRow objects with typed properties.
            this.Adapter.Fill(dataTable);
            return dataTable;
        }

        public virtual int QueryDataMaxRowID()
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.Connection = base.Connection;
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "select max(DeviceID) as MaxRowID from Device;";
            this.Adapter.SelectCommand?.Dispose();
            this.Adapter.SelectCommand = cmd;

            DataSet dt = new DataSet();
            Adapter.Fill(dt);
            int ret = 0;
            // Example: rows with DeviceID 3 and 7 give "7", so the method returns 7. No rows give
            // DBNull, which becomes "" and therefore 0.
            if (!int.TryParse(dt.Tables["Device"].Rows[0]["MaxRowID"].ToString(), out ret))
            {
                ret = 0;
            }
            return ret;
        }
    }
}
