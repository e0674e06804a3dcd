/*
 * Keeps a per-item record of file and folder security in a SQL Server LocalDB database attached
 * from a file path, keyed by item path plus creation time. A caller opens a connection with
 * CreateSQLConnection, makes sure the table exists with CreateSecurityDetailTable, then inserts,
 * reads, updates or renames rows and finally closes the connection or drops the table. Permission
 * text is built by GetPermissionDetailString from a CPermissionDetail, and GetCurrentPermission
 * reads a live ACL when a renamed item has no row yet. Every method catches its own exceptions and
 * reports failure through a return value, an empty string or the shared log instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Security.Principal;
using System.Security.AccessControl;

namespace LogReader
{
    public class CSqlDataBase
    {
        /// <summary>
        /// Shared helper used only to write the log lines in each catch block below.
        /// </summary>
        CommonTasks m_ObjCommonTasks = new CommonTasks();

        /// <summary>
        /// Returns the SqlConnection even when Open fails, so the result can be null (if
        /// construction threw) or a connection that is still closed; the data methods below reopen
        /// a closed connection, but DeleteTable does not.
        /// </summary>
        public SqlConnection CreateSQLConnection(string strLocalDataBasePath)
        {
            SqlConnection Objsqlcon = null;
            try
            {
                //Creating connection string,with local database location and open security
                string connectionString = @"Data Source=(LocalDB)\v11.0;AttachDbFilename=" + strLocalDataBasePath + ";Integrated Security=True";
                // The database file path is concatenated into the connection string as given, so
                // it must be a full path that LocalDB can attach.
                Objsqlcon = new SqlConnection(connectionString);

                //Now open the local database , with default setting
                Objsqlcon.Open();
            }
            catch (Exception Ex)
            {
                // Failures are only logged; the caller sees them as a null or unopened connection.
                m_ObjCommonTasks.WriteNetAppLog("Catch CreateSQLConnection Error ->" + Ex.Message, "", OperatingSystem.NetApp, "");
            }
            return Objsqlcon;
        }

        /// <summary>
        /// Creates the table only if no table of that name exists, so calling it on every run is
        /// harmless; errors are returned through Obj_ErrorDetail rather than written to the log.
        /// </summary>
        public bool CreateSecurityDetailTable(SqlConnection sqlConnection, string str_TableName, ErrorDetail Obj_ErrorDetail)
        {
            bool bIsSuccess = false;
            try
            {
                // The existence check takes the name as a parameter, but the CREATE TABLE part
                // needs it spliced in as text because SQL identifiers cannot be parameters. Id is
                // an auto-incrementing column, so inserts below never supply it.
                string strCreateTableQuery = "IF NOT EXISTS( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName ) CREATE TABLE " + str_TableName + "(Id int NOT NULL IDENTITY(1,1),object_path nvarchar (2048),object_creation_date datetime,object_access_date datetime,object_old_security nvarchar (max),object_node nvarchar (1024),object_type nvarchar (128),detail nvarchar (max))";

                SqlCommand cmd = new SqlCommand(strCreateTableQuery, sqlConnection);
                // A null name becomes an empty string, which matches no table, so CREATE TABLE is
                // then attempted with an empty name and fails into the catch.
                cmd.Parameters.AddWithValue("@tableName", str_TableName ?? "");

                cmd.ExecuteNonQuery();

                bIsSuccess = true;

            }
            catch (Exception Ex)
            {
                // Obj_ErrorDetail is only written on failure; on success its fields keep whatever
                // the caller put there.
                Obj_ErrorDetail.bIsSuccess = false;
                Obj_ErrorDetail.strErrorMessage = Ex.Message;
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Adds one row for an item unless a row with the same path and creation date already
        /// exists, so repeated calls for the same item are no-ops rather than duplicates.
        /// </summary>
        public bool InsertSecurityDetailInTable(SqlConnection sqlConnection, string str_TableName, CPermissionDetail ObjCPermissionDetail)
        {
            bool bIsSuccess = false;
            string strPermissionDetail = "";
            try
            {
                // Reopens a connection that was closed, for example one that CreateSQLConnection
                // could not open or one closed after an earlier call.
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    strPermissionDetail = GetPermissionDetailString(ObjCPermissionDetail);
                    // The trailing ")" closes the NOT EXISTS bracket opened at the end of the
                    // insert text below, so the two strings only make valid SQL together.
                    string checkIfPresent = "SELECT object_old_security FROM " + str_TableName + " WHERE object_path = @path AND object_creation_date = @creationDate)";

                    // INSERT ... SELECT ... WHERE NOT EXISTS does the duplicate check and the
                    // insert in one statement. The same permission text goes into
                    // object_old_security and detail, so the first snapshot is kept even after
                    // later updates change detail; object_node is left empty.
                    string InsertQuery = "INSERT INTO " + str_TableName + "(object_path, object_creation_date, object_access_date, object_old_security,object_node,object_type,detail) " +
                        "SELECT @path, @creationDate, @accessDate, " +
                        "@permissionDetail, N'', @objectType, @permissionDetail " +
                        "WHERE NOT EXISTS (" + checkIfPresent;

                    command.CommandText = InsertQuery;
                    command.Parameters.AddWithValue("@path", ObjCPermissionDetail.FileOrFolderPath ?? "");
                    command.Parameters.AddWithValue("@creationDate", ObjCPermissionDetail.ObjSecurityDetail.CreationDateTime);
                    command.Parameters.AddWithValue("@accessDate", ObjCPermissionDetail.ObjSecurityDetail.LastAccessDateTime);
                    command.Parameters.AddWithValue("@permissionDetail", strPermissionDetail ?? "");
                    // bool.ToString gives "True" for a folder and "False" for a file, which is
                    // what the object_type column stores.
                    command.Parameters.AddWithValue("@objectType", ObjCPermissionDetail.ObjSecurityDetail.bIsFolder.ToString());
                    command.ExecuteNonQuery();

                    bIsSuccess = true;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch InsertSecurityDetailInTable Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Returns the stored detail text for the row matching path and creation date, or an empty
        /// string when there is no such row or the query fails.
        /// </summary>
        public string GetSecurityDetail(SqlConnection sqlConnection, string str_TableName, string str_FilePath, string str_Item_CreationDate)
        {
            string strDetail = "";

            try
            {
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    string Query = "SELECT detail FROM " + str_TableName + " WHERE object_path = @path AND object_creation_date = @creationDate;";
                    command.CommandText = Query;
                    command.Parameters.AddWithValue("@path", str_FilePath ?? "");
                    // The creation date is passed as a string, so SQL Server must convert it to
                    // datetime; a format it cannot parse ends in the catch.
                    command.Parameters.AddWithValue("@creationDate", str_Item_CreationDate ?? "");

                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // matches.
                    object oGetDetail = command.ExecuteScalar();
                    if (oGetDetail == null)
                    {
                        strDetail = "";
                    }
                    else
                    {
                        strDetail = oGetDetail.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch GetSecurityDetail Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                // Only a transport-level receive error triggers a retry: the thread waits 60000 ms
                // (one minute), then calls this method again with the same arguments, and each
                // further error of that kind repeats the wait and the call.
                if (ex.Message.StartsWith("A transport-level error has occurred when receiving results from the server"))
                {
                    Thread.Sleep(60000);
                    strDetail = GetSecurityDetail(sqlConnection, str_TableName, str_FilePath, str_Item_CreationDate);
                    if (strDetail != "")
                    {
                        return strDetail;
                    }
                }
            }

            return strDetail;
        }

        /// <summary>
        /// Looks up whether a row exists for the path and creation date and returns its stored
        /// path, or an empty string if none matches or the query fails.
        /// </summary>
        public string GetFileOrFolderPath(SqlConnection sqlConnection, string str_TableName, string str_FilePath, string str_Item_CreationDate)
        {
            string strObjectPath = "";
            // Turns a date written with slashes and a space into ISO form, e.g. year/month/day
            // hour:minute:second becomes year-month-dayThour:minute:second, which SQL Server reads
            // the same way whatever the language setting.
            str_Item_CreationDate = str_Item_CreationDate.Replace(" ", "T").Replace("/", "-");
            try
            {
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    string Query = "SELECT object_path FROM " + str_TableName + " WHERE object_path = @path AND object_creation_date = @creationDate;";
                    command.CommandText = Query;
                    command.Parameters.AddWithValue("@path", str_FilePath ?? "");
                    command.Parameters.AddWithValue("@creationDate", str_Item_CreationDate);

                    object object_Path = command.ExecuteScalar();
                    if (object_Path == null)
                    {
                        strObjectPath = "";
                    }
                    else
                    {
                        strObjectPath = object_Path.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch GetFileOrFolderPath Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }

            return strObjectPath;
        }

        /// <summary>
        /// Replaces only the detail column of the row matching path and creation date;
        /// object_old_security and the access date are left unchanged, and no matching row still
        /// counts as success.
        /// </summary>
        public bool UpdateSecurityDetailInTable(SqlConnection sqlConnection, string str_TableName, string str_PermissionDetail, string str_FileOrFolderPath, string str_CreationDateTime, string str_LastAccessDateTime)
        {
            bool bIsSuccess = false;
            try
            {
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    string strUpdateQuery = "UPDATE " + str_TableName + " SET detail= @detail WHERE object_path= @path AND object_creation_date= @creationDate;";
                    command.CommandText = strUpdateQuery;
                    command.Parameters.AddWithValue("@detail", str_PermissionDetail ?? "");
                    command.Parameters.AddWithValue("@path", str_FileOrFolderPath ?? "");
                    command.Parameters.AddWithValue("@creationDate", str_CreationDateTime ?? "");
                    command.ExecuteNonQuery();

                    bIsSuccess = true;

                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch UpdateSecurityDetailInTable Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Rebuilds the permission text from the object and writes it together with the last access
        /// time; the row is found by path and creation date taken from the same object, so a
        /// changed creation time misses the row.
        /// </summary>
        public bool UpdateSecurityDetailInTable(SqlConnection sqlConnection, string str_TableName, CPermissionDetail ObjCPermissionDetail)
        {
            bool bIsSuccess = false;
            try
            {
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    string strPermissionDetail = "";

                    strPermissionDetail = GetPermissionDetailString(ObjCPermissionDetail);

                    string strUpdateQuery = "UPDATE " + str_TableName + " SET object_access_date = @accessDate, detail= @detail WHERE object_path= @path AND object_creation_date= @creationDate;";
                    command.CommandText = strUpdateQuery;
                    command.Parameters.AddWithValue("@accessDate", ObjCPermissionDetail.ObjSecurityDetail.LastAccessDateTime);
                    command.Parameters.AddWithValue("@detail", strPermissionDetail ?? "");
                    command.Parameters.AddWithValue("@path", ObjCPermissionDetail.FileOrFolderPath ?? "");
                    command.Parameters.AddWithValue("@creationDate", ObjCPermissionDetail.ObjSecurityDetail.CreationDateTime);
                    command.ExecuteNonQuery();

                    bIsSuccess = true;

                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch UpdateSecurityDetailInTable Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Moves a row from the old path to the new one, keyed by old path and creation date. When
        /// no such row exists, it reads the current permissions at the new path and inserts a fresh
        /// row instead, so a renamed item is tracked either way.
        /// </summary>
        public bool UpdateItemPathInTable(SqlConnection sqlConnection, string str_TableName, string str_CreationDateTime, string str_OldPath, string str_NewPath, bool bIsFolder)
        {
            bool bIsSuccess = false;
            try
            {
                if (sqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    string str_Query = "SELECT @oldPath FROM " + str_TableName + " WHERE object_path= @oldPath AND object_creation_date= @creationDate;";
                    command.CommandText = str_Query;
                    command.Parameters.AddWithValue("@oldPath", str_OldPath ?? "");
                    command.Parameters.AddWithValue("@creationDate", str_CreationDateTime ?? "");
                    command.ExecuteNonQuery();
                }

                using (SqlCommand command = sqlConnection.CreateCommand())
                {
                    string strQuery1 = "SELECT @oldPath FROM " + str_TableName + " WHERE object_path= @oldPath AND object_creation_date= @creationDate;";
                    command.CommandText = strQuery1;
                    command.Parameters.AddWithValue("@oldPath", str_OldPath ?? "");
                    command.Parameters.AddWithValue("@creationDate", str_CreationDateTime ?? "");
                    // Selecting the @oldPath parameter returns that parameter value when a row
                    // matches and null when none does, so check only tells whether the row exists.
                    object check = command.ExecuteScalar();

                    if (check != null)
                    {
                        using (SqlCommand command1 = sqlConnection.CreateCommand())
                        {
                            // Only rows with both the old path and the creation date are renamed,
                            // so another item that once had the same path is left untouched.
                            string strUpdateQuery = "UPDATE " + str_TableName + " SET object_path = @newPath WHERE object_path= @oldPath AND object_creation_date= @creationDate;";

                            command1.CommandText = strUpdateQuery;
                            command1.Parameters.AddWithValue("@newPath", str_NewPath ?? "");
                            command1.Parameters.AddWithValue("@oldPath", str_OldPath ?? "");
                            command1.Parameters.AddWithValue("@creationDate", str_CreationDateTime ?? "");
                            command1.ExecuteNonQuery();

                            bIsSuccess = true;
                        }
                    }
                    else
                    {
                        // The new path is checked as a folder or a file according to bIsFolder; if
                        // nothing of that kind exists there, ObjSecurityDetail is not set from the
                        // disk.
                        CPermissionDetail objCPermissionDetail = new CPermissionDetail();

                        if (bIsFolder)
                        {
                            if (Directory.Exists(str_NewPath))
                            {
                                //if it's folder
                                objCPermissionDetail.ObjSecurityDetail = GetCurrentPermission(str_NewPath, bIsFolder);
                            }
                        }
                        else
                        {
                            if (File.Exists(str_NewPath))
                            {
                                //if it's file
                                objCPermissionDetail.ObjSecurityDetail = GetCurrentPermission(str_NewPath, bIsFolder);
                            }
                        }

                        objCPermissionDetail.bIsFolder = bIsFolder;
                        objCPermissionDetail.FileOrFolderPath = str_NewPath;

                        // The insert's own result is ignored, and its duplicate check keeps an
                        // existing row for the new path unchanged.
                        if (objCPermissionDetail.ObjSecurityDetail != null)
                            InsertSecurityDetailInTable(sqlConnection, str_TableName, objCPermissionDetail);

                    }


                    // Success is reported for the insert branch even when the item was missing or
                    // the insert failed.
                    bIsSuccess = true;
                }
            }
            catch (Exception ex)
            {

                m_ObjCommonTasks.WriteNetAppLog("Catch UpdateItemPathInTable Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Closing an already closed connection does nothing, so this returns true then; false
        /// means Close threw and the error was logged.
        /// </summary>
        public bool CloseSqlConnection(SqlConnection sqlConnection)
        {
            bool bIsSuccess = false;
            try
            {
                sqlConnection.Close();
                bIsSuccess = true;
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CloseSqlConnection Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
                bIsSuccess = false;
            }
            return bIsSuccess;
        }

        /// <summary>
        /// Drops the table only while the connection is not closed; unlike the other methods it
        /// never reopens a closed connection, so the call then does nothing and logs nothing.
        /// </summary>
        public void DeleteTable(SqlConnection sqlConnection, string str_TableName)
        {
            try
            {
                // Compares the state's enum name as text, so any state other than Closed, such as
                // Open, lets the drop run.
                if (!sqlConnection.State.ToString().Equals("Closed", StringComparison.OrdinalIgnoreCase))
                {
                    string strDeleteQuery = "DROP TABLE " + str_TableName + ";";
                    SqlCommand cmd = new SqlCommand(strDeleteQuery, sqlConnection);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch DeleteTable Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
        }

        /// <summary>
        /// Reads the owner, access rules, attributes and timestamps of a file or folder from disk
        /// into a new CSecurityDetail. If the item is missing or reading fails, the returned object
        /// keeps only what was set before the failure.
        /// </summary>
        private CSecurityDetail GetCurrentPermission(string str_FilePath, bool bIsFolder)
        {
            m_ObjCommonTasks.WriteNetAppLog("Enter  GetCurrentPermission", "", OperatingSystem.NetApp, "");
            CSecurityDetail objCSecurityDetail = new CSecurityDetail();
            try
            {
                List<CUserPermDetail> pUserPermDetail = new List<CUserPermDetail>();
                try
                {
                    bool bIsFileFound = false;

                    if (bIsFolder)
                    {
                        if (Directory.Exists(str_FilePath))
                        {
                            bIsFileFound = true;
                        }
                    }
                    else
                    {
                        if (File.Exists(str_FilePath))
                        {
                            bIsFileFound = true;
                        }
                    }

                    // Both FileInfo and DirectoryInfo are built for the same path; the ACL is read
                    // through DirectoryInfo for files too, and FileInfo supplies the attributes
                    // and timestamps.
                    if (bIsFileFound)
                    {

                        FileInfo fileOrFolderInfo = new FileInfo(str_FilePath);
                        DirectoryInfo dInfo = new DirectoryInfo(str_FilePath);
                        DirectorySecurity dSecurity = dInfo.GetAccessControl();
                        // Requests both explicit and inherited rules with identities as account
                        // names; an identity that cannot be translated makes this call throw,
                        // which ends in the middle catch.
                        AuthorizationRuleCollection acl = dSecurity.GetAccessRules(true, true, typeof(NTAccount));
                        try
                        {
                            objCSecurityDetail.Owner = dSecurity.GetOwner(typeof(NTAccount)).ToString();
                        }
                        catch (Exception ex)
                        {
                            // If the owner cannot be shown as an account name, it is read again
                            // through File.GetAccessControl and stored as a SID string.
                            m_ObjCommonTasks.WriteNetAppLog("Catch 1  GetCurrentPermission" + ex.Message, "", OperatingSystem.NetApp, "");
                            FileSecurity fs = File.GetAccessControl(str_FilePath);
                            IdentityReference identityReference = fs.GetOwner(typeof(SecurityIdentifier));
                            objCSecurityDetail.Owner = identityReference.ToString();
                        }
                        // An empty ACL gets one placeholder entry with no user and an empty
                        // AccessControlType; GetPermissionDetailString uses that empty type to
                        // print it without an identity.
                        if (acl.Count == 0)
                        {
                            //At least one identity must have permissions to access the object, otherwise nobody can access it.
                            CUserPermDetail tempSecDetail1 = new CUserPermDetail();
                            tempSecDetail1.UserDetail = null;
                            tempSecDetail1.PermissionDetail = "No groups or users have permission to access this object. However, the owner of this object can assign permissions.";
                            tempSecDetail1.AccessControlType = "";
                            tempSecDetail1.FileAttributes = fileOrFolderInfo.Attributes.ToString();
                            pUserPermDetail.Add(tempSecDetail1);
                            objCSecurityDetail.pUserPermDetail = pUserPermDetail;
                        }
                        foreach (AuthorizationRule item in acl)
                        {
                            FileSystemAccessRule fileRule = item as FileSystemAccessRule;
                            List<string> Listfilesystemrights = new List<string>();
                            // Each FileSystemRights value whose bits are all present in the rule
                            // is listed once by name, so a composite right also brings in the
                            // names of the single rights it covers; FullControl, for example,
                            // lists itself along with Read, Write and the rest.
                            foreach (FileSystemRights fsRights in Enum.GetValues(typeof(FileSystemRights)))
                            {
                                if (fileRule.FileSystemRights.HasFlag(fsRights) && !Listfilesystemrights.Contains(fsRights.ToString()))
                                {
                                    Listfilesystemrights.Add(fsRights.ToString());
                                }
                            }
                            // Rules that match no named right are skipped entirely and add no
                            // entry.
                            if (Listfilesystemrights.Count() != 0)
                            {
                                CUserPermDetail tempSecDetail = new CUserPermDetail();
                                CUserdetail userDetail = new CUserdetail();

                                userDetail.IdentityReference = item.IdentityReference.ToString();
                                userDetail.InheritanceFlags = item.InheritanceFlags.ToString();
                                userDetail.IsInherited = item.IsInherited.ToString();
                                userDetail.PropagationFlags = item.PropagationFlags.ToString();
                                tempSecDetail.UserDetail = userDetail;

                                tempSecDetail.UserDetail = userDetail;
                                foreach (string str in Listfilesystemrights)
                                {
                                    // Names are joined with a trailing separator, e.g. Read and
                                    // Write give "Read | Write | ".
                                    tempSecDetail.PermissionDetail = tempSecDetail.PermissionDetail + str + " | ";
                                }
                                tempSecDetail.AccessControlType = fileRule.AccessControlType.ToString();
                                tempSecDetail.FileAttributes = fileOrFolderInfo.Attributes.ToString();

                                // The timestamps and folder flag are set only when at least one
                                // rule is kept, so with an empty ACL they stay at the new object's
                                // values.
                                objCSecurityDetail.LastAccessDateTime = fileOrFolderInfo.LastAccessTime;
                                objCSecurityDetail.LastModifiedDateTime = fileOrFolderInfo.LastWriteTime;
                                objCSecurityDetail.CreationDateTime = fileOrFolderInfo.CreationTime;
                                objCSecurityDetail.bIsFolder = bIsFolder;

                                pUserPermDetail.Add(tempSecDetail);
                                objCSecurityDetail.pUserPermDetail = pUserPermDetail;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_ObjCommonTasks.WriteNetAppLog("Catch 2  GetCurrentPermission" + ex.Message, "", OperatingSystem.NetApp, "");
                }

            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch 3  GetCurrentPermission" + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return objCSecurityDetail;
        }

        /// <summary>
        /// Flattens the owner and each permission entry into one string: the owner first, then for
        /// every entry its attributes, access type, identity and rights, each prefixed with " # ".
        /// Returns an empty string when the security detail or its list is null, or when building
        /// fails.
        /// </summary>
        public string GetPermissionDetailString(CPermissionDetail ObjCPermissionDetail)
        {
            string strPermissionDetail = "";
            try
            {
                if (ObjCPermissionDetail.ObjSecurityDetail != null && ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail != null)
                {
                    int count = ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail.Count();
                    for (int i = 0; i < count; i++)
                    {
                        // A non-empty AccessControlType marks a real rule whose UserDetail is set;
                        // the placeholder entry for an empty ACL has no UserDetail, so it goes to
                        // the other branch.
                        if (ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].AccessControlType != "")
                        {
                            strPermissionDetail = strPermissionDetail + "  #  File Attributes :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].FileAttributes +
                                "  #  Permission Type :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].AccessControlType +
                                "  # Object Name :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].UserDetail.IdentityReference +
                                "  # User Permission :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].PermissionDetail;
                        }
                        else
                        {
                            // Prints the Object Name label with nothing after it, so no UserDetail
                            // is read for this entry.
                            strPermissionDetail = strPermissionDetail + "  #  File Attributes :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].FileAttributes +
                               "  #  Permission Type :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].AccessControlType + "  # Object Name :- " +
                               "  #  User Permission :- " + ObjCPermissionDetail.ObjSecurityDetail.pUserPermDetail[i].PermissionDetail;
                        }
                    }
                    // The owner is prepended with no separator, so the text starts with the owner
                    // name directly followed by the first " # " entry.
                    strPermissionDetail = ObjCPermissionDetail.ObjSecurityDetail.Owner + strPermissionDetail;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch  GetPermissionDetailString Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            // An error part way through is logged and an empty string is returned, because the
            // partly built text is only assigned back after the loop.
            return strPermissionDetail;
        }
    }
}
