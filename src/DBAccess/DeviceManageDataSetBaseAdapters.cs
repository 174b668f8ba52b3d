/*
 * Builds one SQLiteDataAdapter per table and writes changed rows back through it. The INSERT,
 * UPDATE and DELETE text and parameters come from that table's column list. A subclass passes a
 * fresh typed table only to supply the schema. The commands have no connection until Connection is
 * set, which must happen before Update. The SELECT is added later by installing a SelectCommand,
 * as the Device and ComposeFile adapters do.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace DBAccess.DeviceManageDataSetTableAdapters
{
    /// <summary>
    /// 各表 TableAdapter 的共同部分：查询结果 "Table" 映射为表名；INSERT/UPDATE/DELETE 在构造时按表的列
    /// 一次写定，值全部走参数，第 0 列为主键（UPDATE/DELETE 按其原值定位）
    /// </summary>
    public abstract class TableAdapterBase : IDisposable
    {
        private SQLiteDataAdapter _adapter = new SQLiteDataAdapter();
        private SQLiteConnection _connection;

        protected TableAdapterBase(DataTable table)
        {
            String name = table.TableName;
            DataColumn[] cols = table.Columns.Cast<DataColumn>().ToArray();
            DataColumn key = cols[0];
            String where = String.Format(" WHERE [{0}] = @Original_{0}", key.ColumnName);

            // Fill names its first result "Table"; this mapping renames it to the typed table's
            // name.
            _adapter.TableMappings.Add("Table", name);

            _adapter.InsertCommand = new SQLiteCommand(String.Format("INSERT INTO [{0}] ([{1}]) VALUES (@{2})", name,
                String.Join("], [", cols.Select(c => c.ColumnName)), String.Join(", @", cols.Select(c => c.ColumnName))));
            _adapter.UpdateCommand = new SQLiteCommand(String.Format("UPDATE [{0}] SET {1}{2}", name,
                String.Join(", ", cols.Select(c => String.Format("[{0}] = @{0}", c.ColumnName))), where));
            _adapter.DeleteCommand = new SQLiteCommand(String.Format("DELETE FROM [{0}]{1}", name, where));

            foreach (DataColumn c in cols)
            {
                // Each parameter reads the current version of the column with the same name, so
                // column names double as parameter names.
                _adapter.InsertCommand.Parameters.Add(new SQLiteParameter("@" + c.ColumnName, ToDbType(c.DataType), c.ColumnName));
                _adapter.UpdateCommand.Parameters.Add(new SQLiteParameter("@" + c.ColumnName, ToDbType(c.DataType), c.ColumnName));
            }
            // The key parameter reads the Original version, so a row whose key was edited is still
            // found by its old key while SET writes the new one.
            _adapter.UpdateCommand.Parameters.Add(new SQLiteParameter("@Original_" + key.ColumnName, ToDbType(key.DataType), key.ColumnName, DataRowVersion.Original));
            _adapter.DeleteCommand.Parameters.Add(new SQLiteParameter("@Original_" + key.ColumnName, ToDbType(key.DataType), key.ColumnName, DataRowVersion.Original));
        }

        /// <summary>
        /// Covers the CLR types used by the typed tables; any other type, String included, falls
        /// back to DbType.String.
        /// </summary>
        private static DbType ToDbType(Type type)
        {
            if (type == typeof(Int64)) return DbType.Int64;
            if (type == typeof(Int32)) return DbType.Int32;
            if (type == typeof(Double)) return DbType.Double;
            if (type == typeof(Boolean)) return DbType.Boolean;
            if (type == typeof(DateTime)) return DbType.DateTime;
            return DbType.String;
        }

        protected SQLiteDataAdapter Adapter
        {
            get { return _adapter; }
        }

        public SQLiteConnection Connection
        {
            get { return _connection; }
            // The three write commands are re-pointed together. SelectCommand stays null until a
            // subclass installs one, hence the check.
            set
            {
                _connection = value;
                _adapter.InsertCommand.Connection = value;
                _adapter.UpdateCommand.Connection = value;
                _adapter.DeleteCommand.Connection = value;
                if (_adapter.SelectCommand != null)
                {
                    _adapter.SelectCommand.Connection = value;
                }
            }
        }

        /// <summary>
        /// Sends the table's Added, Modified and Deleted rows through the commands above and
        /// returns the number of rows affected. Unchanged and detached rows produce no SQL.
        /// </summary>
        public int Update(DataTable dataTable)
        {
            return Adapter.Update(dataTable);
        }

        public int Update(DataRow dataRow)
        {
            return Adapter.Update(new DataRow[] { dataRow });
        }

        /// <summary>
        /// Only the adapter is disposed; the connection given through Connection is neither closed
        /// nor disposed here.
        /// </summary>
        public void Dispose()
        {
            _adapter.Dispose();
        }
    }

    public class DeviceTableAdapter : TableAdapterBase
    {
        public DeviceTableAdapter() : base(new DeviceManageDataSet.DeviceDataTable()) { }
    }

    public class OptionTableAdapter : TableAdapterBase
    {
        public OptionTableAdapter() : base(new DeviceManageDataSet.OptionDataTable()) { }
    }

    public class PlateResultTableAdapter : TableAdapterBase
    {
        public PlateResultTableAdapter() : base(new DeviceManageDataSet.PlateResultDataTable()) { }
    }

    public class VideoResultTableAdapter : TableAdapterBase
    {
        public VideoResultTableAdapter() : base(new DeviceManageDataSet.VideoResultDataTable()) { }
    }

    public class ComposeFileTableAdapter : TableAdapterBase
    {
        public ComposeFileTableAdapter() : base(new DeviceManageDataSet.ComposeFileDataTable()) { }
    }
}
