/*
 * Manages a SQLite result database named DeviceResult.db inside a caller-chosen folder, holding
 * plate, video and composed-image records plus a Device table. Opening it, in the constructor or
 * through the MDBFilePath setter, first moves an oversized file aside under a numbered name, then
 * copies a template database from the application folder when no file is there, then opens one
 * connection that every method shares under sql_lock. Insert methods assign the table's maximum ID
 * plus one unless export is set, in which case the row keeps its own ID. Query methods build SQL
 * strings with quoted text escaped and return typed tables or single rows.
 */
using System;
using System.Data.SQLite;
using System.IO;
using DeviceConfigTool.CommonUtilityTool;
using System.Data.Common;

namespace DBAccess
{
    /// <summary>
    /// Call Dispose when finished; it closes the connection and the shared plate adapter.
    /// </summary>
    public class DeviceResultDB : IDisposable
    {
        private SQLiteConnectionStringBuilder connectStr = new SQLiteConnectionStringBuilder();

        private const String DBAccessLog = "DBAccessLog";
        /// <summary>
        /// Every open uses this fixed name; files moved aside get other names and are no longer
        /// opened by this class.
        /// </summary>
        private static String dbFileName = "DeviceResult.db";
        /// <summary>
        /// Full path of the open database, empty when none; the setter compares against it to skip
        /// reopening the same file.
        /// </summary>
        private String m_dbFile = String.Empty;
        
        private bool disposed = false;
        private SQLiteConnection m_DBConnect = new SQLiteConnection();
        /// <summary>
        /// Long-lived adapter used by CommitNewPlate for its write; its Connection is re-pointed
        /// whenever m_DBConnect is replaced.
        /// </summary>
        private DeviceManageDataSetTableAdapters.PlateResultTableAdapter PlateAdapter 
            = new DeviceManageDataSetTableAdapters.PlateResultTableAdapter();
        private Object sql_lock = new Object();

        /// <summary>
        /// isCopyNew moves an existing file aside whatever its size, so a fresh file is started
        /// from the template.
        /// </summary>
        public DeviceResultDB(String dbPath, String ip = "", Boolean isRepire = false,Boolean isCopyNew = false)
        {
            lock (sql_lock)
            {
                if (m_DBConnect.State == System.Data.ConnectionState.Closed)
                {
                    String fileName = Path.Combine(dbPath, dbFileName);
                    connectStr.DataSource = fileName;
                    // The size limit is 500 × 1024 × 1024 = 524,288,000 bytes.
                    if (File.Exists(fileName) && (new FileInfo(fileName).Length >= 500*1024*1024 || isCopyNew))
                    {
                        String NewName = "";
                        // Takes the first free index from 0, so if numbers 0000 and 0001 already
                        // exist for today the file gets 0002; the name also carries the two-digit
                        // year, month and day.
                        for (int i = 0; i < 10000; i++)
                        {
                            NewName = Path.Combine(dbPath, string.Format("DeviceResult_{0:D4}_{1:D2}{2:D2}{3:D2}.db", i, DateTime.Now.Year % 100, DateTime.Now.Month, DateTime.Now.Day))
                                      ;
                            if (!File.Exists(NewName))
                            {
                                break;
                            }
                        }
                        // Moving the file frees the name so the next step can create a fresh copy.
                        File.Move(fileName, NewName);
                    }

                    // Templates are tried in order DeviceManage.db, DeviceManage.db_bak.deploy,
                    // DeviceManage.db_bak; the first one found is copied, bringing its schema and
                    // whatever rows it holds.
                    if (!File.Exists(fileName))
                    {
                        String sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db");
                        if (File.Exists(sourceFileName))
                        {
                            File.Copy(sourceFileName, fileName);
                        }
                        else
                        {
                            sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db_bak.deploy");
                            if (File.Exists(sourceFileName))
                            {
                                File.Copy(sourceFileName, fileName);
                            }
                            else
                            {

                                sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db_bak");
                                if (File.Exists(sourceFileName))
                                {
                                    File.Copy(sourceFileName, fileName);
                                }
                            }
                        }
                    }
                    
                    // Here the path is recorded before Open; if Open throws, the exception leaves
                    // the constructor.
                    m_dbFile = fileName;
                    m_DBConnect.ConnectionString = connectStr.ToString();
                    m_DBConnect.Open();
                }
                // Runs even when the Closed branch was skipped, so the plate adapter is always
                // bound to the current connection.
                PlateAdapter.Connection = m_DBConnect;
            }
        }

        /// <summary>
        /// Doubles each single quote for use inside a '...' SQL literal; null passes through and
        /// String.Format renders it as empty.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Setting this to a folder switches the connection to that folder's DeviceResult.db. The
        /// same size rotation and template copy apply as in the constructor. The same path, once
        /// opened, is a no-op.
        /// </summary>
        public String MDBFilePath
        {
            get { return m_dbFile; }
            set
            {
                // Plain string comparison, so the same folder written with different letter case
                // or in relative instead of absolute form counts as new and reopens.
                String newFile = Path.Combine(value, dbFileName);
                if (newFile == m_dbFile)
                {
                    return;
                }
                lock (sql_lock)
                {
                    // The old connection is closed and replaced before the new file is prepared;
                    // if a later step throws, the instance is left with an unopened connection and
                    // an empty m_dbFile.
                    m_DBConnect.Close();
                    m_DBConnect.Dispose();
                    m_dbFile = String.Empty;
                    m_DBConnect = new SQLiteConnection();

                    if (m_DBConnect.State == System.Data.ConnectionState.Closed)
                    {

                        connectStr.DataSource = newFile;
                        // This path moves a file aside only by size; there is no forced-new option
                        // here.
                        if (File.Exists(newFile) && (new FileInfo(newFile).Length >= 500 * 1024 * 1024))
                        {
                            String NewName = "";
                            for (int i = 0; i < 10000; i++)
                            {
                                // Names here are DeviceResult_0.db, DeviceResult_1.db and so on,
                                // without the date used by the constructor, so the two sequences
                                // never share a name.
                                NewName = Path.Combine(value, string.Format("DeviceResult_{0}.db", i));
                                if (!File.Exists(NewName))
                                {
                                    break;
                                }
                            }
                            File.Move(newFile, NewName);
                        }

                        // Same template order as the constructor.
                        if (!File.Exists(newFile))
                        {
                            String sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db");
                            if (File.Exists(sourceFileName))
                            {
                                File.Copy(sourceFileName, newFile);
                            }
                            else
                            {
                                sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db_bak.deploy");
                                if (File.Exists(sourceFileName))
                                {
                                    File.Copy(sourceFileName, newFile);
                                }
                                else
                                {

                                    sourceFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceManage.db_bak");
                                    if (File.Exists(sourceFileName))
                                    {
                                        File.Copy(sourceFileName, newFile);
                                    }
                                }
                            }
                        }

                        m_DBConnect.ConnectionString = connectStr.ToString();
                        m_DBConnect.Open();
                        // 打开成功后才记下新路径：失败时再设同一目录会重试
                        m_dbFile = newFile;
                    }
                    // Re-binds the shared plate adapter so CommitNewPlate writes into the newly
                    // opened file.
                    PlateAdapter.Connection = m_DBConnect;
                }

            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
        }

        /// <summary>
        /// Besides the connection, the shared plate adapter is disposed; a call with false does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    this.disposed = true;
                    lock (sql_lock)
                    {
                        if (m_DBConnect.State == System.Data.ConnectionState.Open)
                        {
                            m_DBConnect.Close();
                        }
                        m_DBConnect.Dispose();
                        m_DBConnect = null;
                    }


                    PlateAdapter.Dispose();
                    PlateAdapter = null;
                }
            }
        }

        /// <summary>
        /// 保存录像数据
        /// </summary>
        public Boolean CommitNewVideo(DeviceManageDataSet.VideoResultRow row,Boolean export = false)
        {
            // Without export, HistoryVideoID becomes the maximum plus one, e.g. 1 on an empty
            // table; with export the row's own ID is written as given.
            lock (sql_lock)
            {
                VideoResultAdapter adpater = new VideoResultAdapter();
                adpater.Connection = m_DBConnect;
                try
                {
                    if (!export)
                    {
                        row.HistoryVideoID = adpater.QueryDataMaxRowID() + 1;
                    }
                    // Update acts on the row's RowState, so a newly added row becomes an INSERT.
                    adpater.Update(row);
                    return true;
                }
                catch (Exception e)
                {
                    LogToolsEx.Error2File(DBAccessLog, "SaveNewVideo:Exception={0}", e);
                    return false;
                }
                finally
                {
                    adpater.Dispose();
                    adpater = null;
                }
            }
            
        }

        /// <summary>
        /// Returns false when no video has this ID. Exceptions from the query or the update are not
        /// caught and reach the caller; the loaded table is still disposed.
        /// </summary>
        public Boolean CommitUpdateVideoFile(int ID,String FileName)
        {
            lock (sql_lock)
            {
                DeviceManageDataSet.VideoResultDataTable reader = null;
                try
                {
                    using (VideoResultAdapter adpater = new VideoResultAdapter())
                    {
                        adpater.Connection = m_DBConnect;
                        String SelectSQL = String.Format("SELECT * FROM VideoResult WHERE HistoryVideoID={0}",
                            ID);
                        reader = adpater.QueryData(SelectSQL);
                        if (reader.Count > 0)
                        {
                            DeviceManageDataSet.VideoResultRow row = reader[0];
                            row.VideoFile = FileName;
                            adpater.Update(row);
                            return true;
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
               
            }

            return false;
        }

        /// <summary>
        /// Returns the first video row for the device, or null when there is none; with several
        /// matches the query sets no order, so which one comes first is not fixed here.
        /// </summary>
        public DeviceManageDataSet.VideoResultRow QueryVideoResult(Int64 DeviceID)
        {
            DeviceManageDataSet.VideoResultDataTable  reader = null;
            using (VideoResultAdapter adpater = new VideoResultAdapter())
            {
                lock (sql_lock)
                {
                    adpater.Connection = m_DBConnect;
                    String SelectSQL = String.Format("SELECT * FROM VideoResult WHERE DeviceID={0}",
                        DeviceID);
                    reader = adpater.QueryData(SelectSQL);
                    
                }
            }
            

            if (reader.Count > 0)
            {
                return reader[0];
            }
            return null;
        }

        /// <summary>
        /// 保存车牌数据
        /// </summary>
        public Boolean CommitNewPlate(ref DeviceManageDataSet.PlateResultRow result, Boolean export = false)
        {
            // Any failure, including reopening the connection, is logged and reported as false.
            try
            {
                lock (sql_lock)
                {
                    // Reopens the shared connection if something closed it, and re-binds the plate
                    // adapter to it.
                    if (m_DBConnect.State == System.Data.ConnectionState.Closed)
                    {
                        m_DBConnect.Open();
                        PlateAdapter.Connection = m_DBConnect;
                    }
                    if (!export)
                    {
                        // New records start with a fixed initial status and an empty mark;
                        // exported records keep the values they carry.
                        result.ResultStatus = "原始";
                        result.ResultMark = "";
                    }
                        
                    // A separate adapter only reads the maximum ID; the write itself goes through
                    // the shared PlateAdapter. Because result is passed by ref, the caller's row
                    // receives the new ID.
                    using (PlateResultAdapter adpater = new PlateResultAdapter())
                    {
                        adpater.Connection = m_DBConnect;
                        if (!export)
                        {
                            // With a current maximum of 41 the record gets 42; on an empty table
                            // the helper returns 0, giving 1.
                            result.DeviceResultID = adpater.QueryDataMaxRowID() + 1;
                        }
                    }

                    PlateAdapter.Update(result);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogToolsEx.Error2File(DBAccessLog, "CommitNewPlate:Exception={0}", e);
                return false;
            }
            
        }

        /// <summary>
        /// Runs two separate UPDATE statements, status first, then mark, and succeeds only when
        /// each changes exactly one row.
        /// </summary>
        public Boolean CommitPlateStatistics(int DeviceResultID,String ResultStatus,String ResultMark)
        {
            lock (sql_lock)
            {
                using (SQLiteCommand cmd = m_DBConnect.CreateCommand())
                {
                    try
                    {
                        Boolean IsSuccess = false;
                        // A null or empty status returns false without touching the mark.
                        if (!String.IsNullOrEmpty(ResultStatus))
                        {
                            cmd.CommandText = String.Format("UPDATE PlateResult SET ResultStatus='{0}' WHERE DeviceResultID = {1}",EscapeSql(ResultStatus),
                                DeviceResultID );
                            // A count of 1 means the ID matched one row; an unknown ID gives 0 and
                            // stops here.
                            IsSuccess = cmd.ExecuteNonQuery() == 1;
                        }
                        if(!IsSuccess)
                        {
                            return false;
                        }
                        // A null mark is written as an empty string. The two updates are not in
                        // one transaction, so a false here can follow a status that was already
                        // changed.
                        cmd.CommandText = String.Format("UPDATE PlateResult SET ResultMark='{0}' WHERE DeviceResultID = {1}", EscapeSql(ResultMark),
                                DeviceResultID);
                        IsSuccess = cmd.ExecuteNonQuery() == 1;

                        return IsSuccess;
                    }
                    catch (Exception e)
                    {
                        LogToolsEx.Error2File(DBAccessLog, "CommitPlateStatistics:Exception={0}", e);
                        return false;
                    }
                }
            }
            
            
        }

        /// <summary>
        /// 查找记录
        /// </summary>
        public DeviceManageDataSet.PlateResultDataTable QueryPlateResult(String plateNo,String recorderType,String roadNo,String peccancy,
            String cardType,String mark,DateTime? fromT,DateTime? endT)
        {
            // Every filter that is null or empty is skipped; with none given, all plate records
            // come back.
            DeviceManageDataSet.PlateResultDataTable result = null;
            lock (sql_lock)
            {
                using (PlateResultAdapter adpater = new PlateResultAdapter())
                {
                    adpater.Connection = m_DBConnect;
                    // The always-true base condition lets every filter below be appended with AND.
                    String SelectSQL = "SELECT * FROM PlateResult WHERE DeviceResultID > 0 ";
                    if (!String.IsNullOrEmpty(plateNo))
                    {
                        // Substring match: A12 finds every plate containing A12.
                        SelectSQL += String.Format(" AND PlateName LIKE '%{0}%'",EscapeSql(plateNo));
                    }
                    if (!String.IsNullOrEmpty(recorderType))
                    {
                        // recorderType filters ResultStatus and cardType filters CarType.
                        SelectSQL += String.Format(" AND ResultStatus = '{0}'", EscapeSql(recorderType));
                    }
                    if (!String.IsNullOrEmpty(roadNo))
                    {
                        SelectSQL += String.Format(" AND RoadNumber = '{0}'", EscapeSql(roadNo));
                    }
                    if (!String.IsNullOrEmpty(peccancy))
                    {
                        SelectSQL += String.Format(" AND Peccancy = '{0}'", EscapeSql(peccancy));
                    }
                    if (!String.IsNullOrEmpty(cardType))
                    {
                        SelectSQL += String.Format(" AND CarType = '{0}'", EscapeSql(cardType));
                    }
                    if (!String.IsNullOrEmpty(mark))
                    {
                        SelectSQL += String.Format(" AND ResultMark = '{0}'", EscapeSql(mark));
                    }
                    if (fromT != null)
                    {
                        // Compared as text; this fixed-width format sorts in time order, so the
                        // inclusive bounds hold for AddDate values stored in the same form.
                        SelectSQL += String.Format(" AND AddDate >= '{0}'", fromT.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    if (endT != null)
                    {
                        SelectSQL += String.Format(" AND AddDate <= '{0}'", endT.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    // Results come back oldest first.
                    SelectSQL += " ORDER By AddDate";
                    result = adpater.QueryData(SelectSQL);
                    
                }
            }
            return result;
        }
        
        /// <summary>
        /// 按IP查找设备
        /// </summary>
        public DeviceManageDataSet.DeviceRow QueryDevice(String IP)
        {
            // Returns the first device with this IP, or null. A result file created from the
            // DeviceManage.db template carries its Device table.
            lock (sql_lock)
            {
                using (DeviceAdapter adpater = new DeviceAdapter())
                {
                    adpater.Connection = m_DBConnect;
                    String SelectSQL = "SELECT * FROM Device";
                    SelectSQL = String.Format("{0} WHERE IPAddress = '{1}'", SelectSQL, EscapeSql(IP));
                    DeviceManageDataSet.DeviceDataTable reader = adpater.QueryData(SelectSQL);

                    if (reader.Count > 0)
                    {
                        return reader[0];
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// 提交合成图片记录
        /// </summary>
        public Boolean CommitNewComposeFile(DeviceManageDataSet.ComposeFileDataTable table, Boolean export = false)
        {
            // All rows go to the database in one Update call; without export they are numbered
            // consecutively from the current maximum.
            lock (sql_lock)
            {
                using (ComposeFileAdapter adpater = new ComposeFileAdapter())
                {
                    adpater.Connection = m_DBConnect;
                    try
                    {
                        if (!export)
                        {
                            int mID = adpater.QueryDataMaxRowID();
                            foreach (DeviceManageDataSet.ComposeFileRow row in table)
                            {
                                // Pre-increment gives the first row the maximum plus one: with a
                                // maximum of 10, three rows get 11, 12 and 13.
                                row.ComposeID = ++mID;
                            }
                        }
                        adpater.Update(table);
                        return true;
                    }
                    catch (Exception e)
                    {
                        LogToolsEx.Error2File(DBAccessLog, "CommitNewComposeFile:Exception={0}", e);
                        return false;
                    }
                }
            }
            
        }

        /// <summary>
        /// Returns every composed-image row linked to one plate result; the numeric ID is appended
        /// directly, with no quoting.
        /// </summary>
        public DeviceManageDataSet.ComposeFileDataTable QueryComposeFile(Int64 DeviceResultID)
        {
            DeviceManageDataSet.ComposeFileDataTable result = null;
            lock (sql_lock)
            {
                using (ComposeFileAdapter adpater = new ComposeFileAdapter())
                {
                    adpater.Connection = m_DBConnect;
                    String SelectSQL = "SELECT * FROM ComposeFile WHERE DeviceResultID=" + DeviceResultID;
                    result = adpater.QueryData(SelectSQL);
                    
                }
            }
            
            return result;

        }
    }
}
