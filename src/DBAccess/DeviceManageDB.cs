/*
 * Keeps one SQLite connection to DeviceManage.db in the application folder, opened in the
 * constructor and closed by Dispose, and uses it to read and write device records and named
 * options. Each public method creates a typed table adapter, points it at the shared connection
 * inside sql_lock, loads matching rows with a SQL string, edits them in memory and writes them
 * back with Update. New rows get the table's current maximum ID plus one, read under the same lock
 * as the insert. Exceptions from Update are caught, logged to the DBAccessLog file and returned as
 * false plus a message in the ref error argument; exceptions from the lookups reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DeviceConfigTool.CommonUtilityTool;

namespace DBAccess
{
    /// <summary>
    /// Call Dispose when finished; after it the connection field is null.
    /// </summary>
    public class DeviceManageDB : IDisposable
    {
        /// <summary>
        /// Set on the first Dispose so a second call does nothing.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Log file name handed to LogToolsEx for every caught exception in this class.
        /// </summary>
        private const String DBAccessLog = "DBAccessLog";
        private SQLiteConnectionStringBuilder connectStr = new SQLiteConnectionStringBuilder();
        private SQLiteConnection m_DBConnect = new SQLiteConnection();
        /// <summary>
        /// Serializes all use of m_DBConnect across threads, so reading the maximum ID and
        /// inserting the next row cannot interleave with another caller getting the same maximum
        /// plus one.
        /// </summary>
        private Object sql_lock = new Object();

        public DeviceManageDB()
        {
            // The database path is tied to the executable's folder rather than the current
            // directory.
            String fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db");
            connectStr.DataSource = fileName;
            lock (sql_lock)
            {
                if (m_DBConnect.State == System.Data.ConnectionState.Closed)
                {
                    m_DBConnect.ConnectionString = connectStr.ToString();
                    // If the file cannot be opened, the exception leaves the constructor and no
                    // instance is returned.
                    m_DBConnect.Open();
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the text fits inside a '...' SQL literal, e.g. a'b becomes
        /// 'a''b'. Null passes through, and String.Format renders it as nothing, giving ''.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs the managed cleanup, then forces a garbage collection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
        }

        /// <summary>
        /// Only the disposing path does work; a call with false leaves everything as is.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    this.disposed = true;
                    // Taking the lock keeps the close from cutting off a query running on another
                    // thread.
                    lock (sql_lock)
                    {
                        if (m_DBConnect.State == System.Data.ConnectionState.Open)
                        {
                            m_DBConnect.Close();
                        }
                        m_DBConnect.Dispose();
                        m_DBConnect = null;
                    }
                }
            }
        }

        /// <summary>
        /// Upsert keyed on the IP and MAC pair: an existing match is overwritten, otherwise a row
        /// is inserted. On success the new or existing DeviceID is written back into the caller's
        /// row.
        /// </summary>
        public bool AddNewDevice(DeviceManageDataSet.DeviceRow row,ref String error)
        {
            error = "";
            DeviceAdapter adpater = new DeviceAdapter();
            lock (sql_lock)
            {
                adpater.Connection = m_DBConnect;
                try
                {
                    // Both values must match, so the same IP with a different MAC creates a second
                    // row.
                    String SelectSQL = String.Format("SELECT * FROM Device WHERE IPAddress = '{0}' AND MACAddress='{1}'", EscapeSql(row.IPAddress), EscapeSql(row.MACAddress));
                    DeviceManageDataSet.DeviceDataTable reader = adpater.QueryData(SelectSQL);
                    DeviceManageDataSet.DeviceRow myrow = null;
                    if (reader.Rows.Count == 0)
                    {
                        myrow = reader.NewDeviceRow();
                        // Column 0 is the ID; with a current maximum of 7 the new row gets 8.
                        myrow[0] = adpater.QueryDataMaxRowID() + 1;
                        reader.AddDeviceRow(myrow);
                    }
                    else
                    {
                        myrow = reader[0];
                    }
                    // Starts at column 1 so the stored ID is kept, and copies by position, so the
                    // input row must have the same column layout as the Device table.
                    for (int i = 1; i < reader.Columns.Count; i++)
                    {
                        myrow[i] = row[i];
                    }
                    try
                    {
                        // Update sends an INSERT for the added row or an UPDATE for the reused
                        // one, based on each row's RowState.
                        adpater.Update(reader);

                        // The same IP/MAC filter is read again to get the stored DeviceID for the
                        // caller.
                        reader = adpater.QueryData(SelectSQL);
                        row.DeviceID = reader[0].DeviceID;

                        reader.Dispose();
                        reader = null;

                        return true;
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        LogToolsEx.Error2File(DBAccessLog, "AddNewDevice:Exception={0}", e);
                        return false;
                    }
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }


            }
        }

        /// <summary>
        /// Overwrites every listed field of the row found by DeviceID; the ID itself is never
        /// changed. A missing ID returns false with a message naming that ID.
        /// </summary>
        public bool UpdateDevice(DeviceManageDataSet.DeviceRow upadateRow, ref String error)
        {
            error = "";
            DeviceAdapter adpater = new DeviceAdapter();
            lock (sql_lock)
            {
                adpater.Connection = m_DBConnect;
                try
                {
                    String SelectSQL = String.Format("SELECT * FROM Device WHERE DeviceID = {0}", upadateRow.DeviceID);
                    DeviceManageDataSet.DeviceDataTable reader = adpater.QueryData(SelectSQL);

                    if (reader.Rows.Count == 0)
                    {
                        error = String.Format("ID:{0}的设备在数据库未能找到..", upadateRow.DeviceID);
                        return false;
                    }
                    DeviceManageDataSet.DeviceRow myrow = reader[0];
                    myrow.DeviceName = upadateRow.DeviceName;
                    myrow.IPAddress = upadateRow.IPAddress;
                    myrow.MACAddress = upadateRow.MACAddress;
                    myrow.AutoConnect = upadateRow.AutoConnect;
                    myrow.SavePath = upadateRow.SavePath;
                    myrow.H264VideoLength = upadateRow.H264VideoLength;
                    myrow.MJPEGVideoLength = upadateRow.MJPEGVideoLength;
                    myrow.ResultLength = upadateRow.ResultLength;
                    myrow.ComposeImage = upadateRow.ComposeImage;
                    myrow.BigImgFile = upadateRow.BigImgFile;
                    myrow.BinImgFile = upadateRow.BinImgFile;
                    myrow.SmallImgFile = upadateRow.SmallImgFile;
                    myrow.AttachFile = upadateRow.AttachFile;
                    myrow.PlateFile = upadateRow.PlateFile;
                    myrow.RecodeFile = upadateRow.RecodeFile;
                    try
                    {
                        // Only this one row is written back.
                        adpater.Update(myrow);
                        reader.Dispose();
                        reader = null;

                        return true;
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        LogToolsEx.Error2File(DBAccessLog, "UpdateDevice:Exception={0}", e);
                        return false;
                    }
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }


            }
            
        }

        /// <summary>
        /// Deletes by ID. A missing ID still returns true, but error then holds the not-found
        /// message, so callers can tell the two cases apart only by checking error.
        /// </summary>
        public bool RemoveDevice(Int64 DeviceID, ref String error)
        {
            DeviceAdapter adpater = new DeviceAdapter();
            lock (sql_lock)
            {
                adpater.Connection = m_DBConnect;
                try
                {
                    String SelectSQL = String.Format("SELECT * FROM Device WHERE DeviceID = {0}", DeviceID);
                    DeviceManageDataSet.DeviceDataTable reader = adpater.QueryData(SelectSQL);

                    if (reader.Rows.Count == 0)
                    {
                        error = String.Format("ID:{0}的设备在数据库未能找到..", DeviceID);
                        return true;
                    }
                    DeviceManageDataSet.DeviceRow myrow = reader[0];
                    // Delete only marks the row; the DELETE statement runs in the following
                    // Update.
                    myrow.Delete();

                    try
                    {
                        adpater.Update(myrow);

                        return true;
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        LogToolsEx.Error2File(DBAccessLog, "RemoveDevice:Exception={0}", e);
                        return false;
                    }
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }
            }
            
        }

        /// <summary>
        /// Returns every device when DeviceID is null, otherwise the list has zero or one entry.
        /// </summary>
        public List<DeviceManageDataSet.DeviceRow> GetDBDevice(int? DeviceID)
        {
            DeviceManageDataSet.DeviceDataTable reader = null;
            DeviceAdapter adpater = new DeviceAdapter();
            lock (sql_lock)
            {
                adpater.Connection = m_DBConnect;
                try
                {
                    String SelectSQL = "SELECT * FROM Device";
                    if (DeviceID != null)
                    {
                        SelectSQL = String.Format("{0} WHERE DeviceID = {1}", SelectSQL, DeviceID.Value);
                    }

                    reader = adpater.QueryData(SelectSQL);
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }



            }
            
            // The list is built after the lock is released; the rows live in an in-memory table
            // and need no connection to read.
            return reader.ToList();
        }

        /// <summary>
        /// Returns null both when no option has this name and when its value is NULL; a stored
        /// empty string comes back as empty.
        /// </summary>
        public String GetOption(String OptionName)
        {
            String result = null;
            OptionAdapter adpater = new OptionAdapter();
            lock (sql_lock)
            {
                adpater.Connection = m_DBConnect;
                try
                {
                    String SelectSQL = String.Format("SELECT * FROM [Option] WHERE OptionName = '{0}'", EscapeSql(OptionName));
                    DeviceManageDataSet.OptionDataTable reader = adpater.QueryData(SelectSQL);

                    DeviceManageDataSet.OptionRow row = null;
                    if (reader.Count > 0)
                    {
                        row = reader[0];
                        if (!row.IsOptionValueNull())
                        {
                            result = row.OptionValue;
                        }
                        // Removes the row from the in-memory table only; without an Update the
                        // database row stays.
                        reader.RemoveOptionRow(row);

                        row = null;
                    }
                    reader.Dispose();
                    reader = null;
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Upsert by option name: inserts a new option or overwrites the value of the existing one
        /// and stamps ModifyTime.
        /// </summary>
        public bool UpdateOption(String OptionName, String OptionValue, ref String error)
        {
            error = "";
            OptionAdapter adpater = new OptionAdapter();
            lock (sql_lock)
            {
                adpater.Connection = m_DBConnect;
                try
                {
                    String SelectSQL = String.Format("SELECT * FROM [Option] WHERE OptionName = '{0}'", EscapeSql(OptionName));
                    DeviceManageDataSet.OptionDataTable reader = adpater.QueryData(SelectSQL);

                    DeviceManageDataSet.OptionRow row = null;
                    if (reader.Rows.Count == 0)
                    {
                        row = reader.NewOptionRow();
                        // On an empty table the helper falls back to 1, so the first option gets
                        // ID 2.
                        row.OptionID = adpater.QueryDataMaxRowID() + 1;
                        reader.AddOptionRow(row);
                    }
                    else
                    {
                        row = reader[0];
                    }
                    row.OptionName = OptionName;
                    row.OptionValue = OptionValue;
                    // Stored in local time.
                    row.ModifyTime = DateTime.Now;
                    try
                    {
                        adpater.Update(reader);
                        // Clean-up of the in-memory table only, after the write has already gone
                        // through.
                        reader.RemoveOptionRow(row);
                        row = null;

                        reader.Dispose();
                        reader = null;

                        return true;
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        LogToolsEx.Error2File(DBAccessLog, "UpdateOption:Exception={0}", e);
                        return false;
                    }
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }
            }
            
        }

    }
}
