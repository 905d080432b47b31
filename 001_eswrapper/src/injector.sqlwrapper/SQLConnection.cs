/*
 * Wraps one SQL Server connection built from a server name and either Windows or SQL credentials.
 * The constructor opens it, and the three Execute methods reopen it when they find it closed or
 * hit a severe error. Every open goes through Reconnect, which holds a lock and two flags shared
 * with StopReconnection. Reconnect raises the two events to report progress and outcome, and turns
 * SqlException numbers into the program's own exception types. Bulk writes use a separate
 * connection from the same connection string and fall back to inserting rows one at a time,
 * collecting per-row errors.
 */
namespace injector.sqlwrapper {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Threading;
    using System.Data;

    internal class SQLConnection {
        #region Variables and Properties

        /// <summary>
        /// Serializes Reconnect runs; it is only created when the constructor receives a non-empty
        /// server name.
        /// </summary>
        private object reConnectionLockObject;

        private SqlConnection ActiveConnection { get; set; }

        private string connectionString { get; set; }

        public SQLVersions SQLVer { get; private set; }

        public string DataSource { get; set; }

        /// <summary>
        /// Reads straight from the underlying connection, so it fails if the constructor was given
        /// an empty server name and no connection was ever created.
        /// </summary>
        public ConnectionState State {
            get => this.ActiveConnection.State;
        }

        #endregion

        #region Events & Delegates

        /// <summary>
        /// currentNumber is the 1-based attempt just finished, and totalNumber is the retry budget
        /// reported by Reconnect (10 for a normal reconnect).
        /// </summary>
        public delegate void ReconnectionDeleg(int currentNumber, int totalNumber, bool connectionLost);

        public event ReconnectionDeleg ReconnectionAttempt;

        /// <summary>
        /// Raised with true when a connection opens and with false when Reconnect gives up and
        /// throws.
        /// </summary>
        public event EndReconnectingDeleg OnEndReconnecting;

        #endregion

        #region Constructor

        /// <summary>
        /// An empty server name leaves the object unconnected, because all setup sits inside the
        /// check below. Credentials are only applied when bDefaultCredential is true, or when both
        /// a username and a non-null password are given.
        /// </summary>
        public SQLConnection(string domain, string username, string password, bool bDefaultCredential, string dbName = "") {
            try {
                if (!string.IsNullOrEmpty(domain)) {
                    SqlConnectionStringBuilder sqlStr = new SqlConnectionStringBuilder();
                    sqlStr["Data Source"] = domain;

                    //windows authentication
                    if (bDefaultCredential) {
                        sqlStr["integrated Security"] = true;
                    }
                    else if (!string.IsNullOrEmpty(username) && password != null) {
                        sqlStr["integrated Security"] = false; //sql authentication
                        sqlStr["User"] = username;
                        sqlStr["Password"] = password;
                    }

                    sqlStr["Initial Catalog"] = string.IsNullOrEmpty(dbName) ? "" : dbName;
                    sqlStr["MultipleActiveResultSets"] = true;
                    // Each open attempt gives up after 10 seconds, so the first connect fails fast
                    // before the port fallback.
                    sqlStr["Connection Timeout"] = 10;

                    connectionString = sqlStr.ConnectionString;
                    reConnectionLockObject = new object();
                    try {
                        Logger.WriteLine("Trying to connect with the 'Auto' mode.");
                        Reconnect(true);
                    }
                    catch (Exception ex) {
                        Logger.WriteError(ex);

                        //---try to connect to port tcp: 1433
                        if (ex is SQLWException && ex is SQLAuthException == false) {
                            string[] infoServerArr = domain.Split(',');
                            // A comma means the caller already gave an explicit port, so forcing
                            // another one would be pointless.
                            if (infoServerArr.Length > 1) {
                                throw;
                            }

                            // For example, "srv\inst" becomes "srv\inst,1433".
                            string strPort = infoServerArr[0] + ",1433";
                            sqlStr["Data Source"] = strPort;
                            connectionString = sqlStr.ConnectionString;
                            Logger.WriteLine("Trying to connect with the force specified port 1433.");
                            try {
                                Reconnect(true);
                            }
                            catch {
                                // If the fixed-port try also fails, the caller sees the exception
                                // from the first attempt, not from the port retry.
                                throw ex; //generate with an autoseleted port
                            }
                        }
                        else {
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.WriteError(ex);
                throw;
            }
        }

        #endregion

        #region Connect functions

        /// <summary>
        /// Аборт попыток переподключить.
        /// </summary>
        public void StopReconnection() {
            // The flag is only read after a failed attempt inside Reconnect, so a stop takes
            // effect after the current attempt (and its 5-second pause) ends.
            if (this._isReconnectRunning) {
                this._isReconnectNeedStop = true;
            }
        }

        private bool _isReconnectNeedStop;

        private bool _isReconnectRunning;

        /// <summary>
        /// Returns false at once, without waiting for the lock, when another run is in progress. A
        /// first connect makes one attempt, and a later reconnect makes up to 11. Exceptions other
        /// than SqlException propagate out directly.
        /// </summary>
        private bool Reconnect(bool firstConnect = false) {
            if (_isReconnectRunning) {
                return false;
            }
            lock (reConnectionLockObject) {
                this._isReconnectRunning = true;
                try {
                // Eleven attempts means one try plus 10 retries, which matches the totalNumber - 1
                // reported to ReconnectionAttempt.
                int totalNumber = 11;
                if (firstConnect) {
                    totalNumber = 1;
                }

                for (int currentNumber = 0; currentNumber < totalNumber; currentNumber++) {
                    try {
                        this.ActiveConnection = new SqlConnection(connectionString);
                        this.ActiveConnection.Open();
                        if (this.ActiveConnection.State == ConnectionState.Open) {
                            this.OnEndReconnecting?.Invoke(true);
                            this.SetCurrVersion();
                            Logger.WriteLine(firstConnect ? "Connected!" : "Reconnected!");
                            this._isReconnectRunning = false;
                            return true;
                        }
                    }
                    catch (SqlException sqlEx) {
                        this.ActiveConnection.Close();
                        Logger.WriteError(sqlEx);
                        // Gives up on the first connect, on the last of the 11 attempts, or when a
                        // stop was requested. The flags are cleared before throwing so that later
                        // calls can reconnect again.
                        if (firstConnect || currentNumber == totalNumber - 1 || this._isReconnectNeedStop) {
                            this.OnEndReconnecting?.Invoke(false);
                            this._isReconnectRunning = false;
                            this._isReconnectNeedStop = false;
                            // Each mapped error number selects a specific exception type carrying
                            // a message key. Any other number becomes a general SQLWException,
                            // which is what triggers the constructor's port-1433 fallback.
                            switch (sqlEx.Number) {
                                case -1: //no server
                                case 2: //no server
                                case 53: //no server
                                    throw new SQLServerNotFoundException("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@");

                                case 18456:
                                    throw new SQLAuthException("@@ConnectForms/SqlServer/Messages/LoginFailed@@");
                                case 18452:
                                    throw new SQLAuthException("@@ConnectForms/SqlServer/Messages/CantUseWindowsAuthentication@@");
                                case 4060:
                                    throw new SQLDBNotFoundException("@@ConnectForms/SqlServer/Messages/SpecifiedDatabaseNotFound@@");
                                case 4064:
                                    throw new SQLDBNotFoundException("@@ConnectForms/SqlServer/Messages/CannotOpenUserDefaultDatabase@@");
                                default:
                                    throw new SQLWException("@@ConnectForms/SqlServer/Messages/CantConnectToServer@@");
                            }
                        }
                        else {
                            // Waits 5 seconds between attempts, so a full reconnect can block the
                            // calling thread for roughly 50 seconds plus the connect timeouts.
                            Thread.Sleep(5000);
                            this.ReconnectionAttempt?.Invoke(currentNumber + 1, totalNumber - 1, currentNumber == totalNumber - 1);
                        }
                    }
                }
                }
                finally {
                    // Clears the running flag on every exit from the lock, including exceptions
                    // thrown from the switch above.
                    this._isReconnectRunning = false;
                }
            }
            this._isReconnectRunning = false;
            return false;
        }

        private void SetCurrVersion() {
            // Keeps the major version plus the first digit after the dot and drops the dot. For
            // example, "15.00.2000" becomes "15.0" and then "150", which is cast to SQLVersions.
            string version = this.ActiveConnection.ServerVersion.Substring(0, this.ActiveConnection.ServerVersion.IndexOf('.') + 2).Replace(".", "");
            this.SQLVer = (SQLVersions)Convert.ToInt32(version);
            this.DataSource = this.ActiveConnection.DataSource;
        }

        #endregion

        #region Read/Execute Sql Functions

        public SqlDataReader ExecuteReader(string cmdText, CommandBehavior commandBehavior = CommandBehavior.Default) {
            try {
                // A closed connection is reopened before the command is built. A SqlException of
                // severity 17 or higher triggers a reconnect and exactly one retry, and lower
                // severities are rethrown.
                if (ActiveConnection.State != ConnectionState.Open) {
                    Reconnect();
                }
                var command = new SqlCommand(cmdText, this.ActiveConnection);
                return command.ExecuteReader(commandBehavior);
            }
            catch (SqlException ex) {
                if (ex.Class >= 17) {
                    Reconnect();
                    var command = new SqlCommand(cmdText, this.ActiveConnection);
                    return command.ExecuteReader(commandBehavior);
                }
                throw;
            }
        }


        public object ExecuteScalar(string cmdText) {
            try {
                if (ActiveConnection.State != ConnectionState.Open) {
                    Reconnect();
                }
                var command = new SqlCommand(cmdText, this.ActiveConnection);
                var result = command.ExecuteScalar();
                return result;
            }
            catch (SqlException ex) {
                if (ex.Class >= 17) {
                    Reconnect();
                    var command = new SqlCommand(cmdText, this.ActiveConnection);
                    return command.ExecuteScalar();
                }

                throw;
            }
            catch(Exception ex)
            {
                // A null reference, such as a missing connection, is also treated as a reason to
                // reconnect and retry once.
                if (ex is NullReferenceException) {
                    Reconnect();
                    var command = new SqlCommand(cmdText, this.ActiveConnection);
                    return command.ExecuteScalar();
                }
                throw;
            }
        }

        public int ExecuteNonQuery(string cmdText) {
            try {
                if (this.ActiveConnection.State != ConnectionState.Open) {
                    this.Reconnect();
                }
                var command = new SqlCommand(cmdText, this.ActiveConnection);
                return command.ExecuteNonQuery();
            }
            catch (SqlException ex) {
                if (ex.Class >= 17) {
                    this.Reconnect();
                    var command = new SqlCommand(cmdText, this.ActiveConnection);
                    return command.ExecuteNonQuery();
                }

                throw;
            }
        }

        /// <summary>
        /// Добавляем данные при помощи bulkinsert. При ошибке попытаемся добавить каждую строку DataTable построчно, собрав 
        /// ошибки для каждой строки и возвратив их в out параметре.
        /// </summary>
        public void WriteBulcDataToServer(DataTable dataTable, string dbName, ref List<SQLServerInjectionException> errors) {
            // Uses its own connection rather than ActiveConnection, so a bulk load does not
            // disturb the shared connection. The errors list must be non-null, since failures are
            // added to it.
            try {
                var connection = new SqlConnection(connectionString);
                connection.Open();
                connection.ChangeDatabase(dbName); //чтоб не переподключаться
                var transaction = connection.BeginTransaction();
                // KeepIdentity writes the table's identity values as given. Columns are mapped by
                // identical name, so the DataTable's column names must match the destination
                // table's.
                var bulk = new SqlBulkCopy(connection, SqlBulkCopyOptions.KeepIdentity, transaction) { DestinationTableName = dataTable.TableName };
                foreach (DataColumn cl in dataTable.Columns) {
                    bulk.ColumnMappings.Add(cl.ColumnName, cl.ColumnName);
                }
                try {
                    bulk.WriteToServer(dataTable);
                    transaction.Commit();
                }
                catch (Exception) {
                    transaction.Rollback();
                    // After the whole batch is rolled back, rows are retried one per transaction
                    // in a single-row copy of the schema. For example, with 100 rows and 3 bad
                    // ones, 97 are committed and 3 errors are recorded.
                    var newDataTable = new DataTable(dataTable.TableName);
                    foreach (DataColumn cl in dataTable.Columns) {
                        newDataTable.Columns.Add(new DataColumn(cl.ColumnName, cl.DataType));
                    }
                    foreach (DataRow row in dataTable.Rows) {
                        transaction = connection.BeginTransaction();
                        // Clears the previous row so each bulk copy sends exactly the current row.
                        newDataTable.Rows.Clear();
                        newDataTable.Rows.Add(row.ItemArray);
                        bulk = new SqlBulkCopy(connection, SqlBulkCopyOptions.KeepIdentity, transaction) { DestinationTableName = dataTable.TableName };
                        foreach (DataColumn cl in dataTable.Columns) {
                            bulk.ColumnMappings.Add(cl.ColumnName, cl.ColumnName);
                        }
                        try {
                            bulk.WriteToServer(newDataTable);
                            transaction.Commit();
                        }
                        catch (SqlException ex) {
                            // Keeps the SQL error number; non-SQL failures are recorded with
                            // number 0.
                            errors.Add(new SQLServerInjectionException(ex.Message, ex.Number));
                            transaction.Rollback();
                            bulk.Close();
                        }
                        catch (Exception ex) {
                            errors.Add(new SQLServerInjectionException(ex.Message, 0));
                            transaction.Rollback();
                            bulk.Close();
                        }
                    }
                }
                connection.Close();
                bulk.Close();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Returns the data source of the active connection, which is null before a successful
        /// connect.
        /// </summary>
        public override string ToString() {
            return string.Format("{0}", this.ActiveConnection.DataSource);
        }
    }
}
