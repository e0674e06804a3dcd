using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LogReader;
using ManageOntap;

using static ManageOntap.NaSecurity;
namespace LogReader
{
    #region Dispose
    public partial class CLogReader : IDisposable
    {
        /// <summary>
        /// This Method can used by DDC dll for resource releasing only
        /// </summary>
        public void Dispose()
        {
            // Any exception from the disposal steps below is swallowed, so callers get no signal
            // that releasing the component or forcing collection failed.
            try
            {
                // Runs the shared disposal path with disposing set to true, which releases the
                // owned Component only when no earlier call has set the disposed flag.
                Dispose(true);
                // Take yourself off the Finalization queue 
                // to prevent finalization code for this object
                // from executing a second time.
                GC.SuppressFinalize(this);
                // Forces a full collection and then blocks until pending finalizers have run, so
                // Dispose does not return until that work is finished.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {
            }
        }

        /// <summary>
        /// This Method can used by DDC dll for resource releasing only
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    component.Dispose();
                }
            }
            // The flag is set whether or not disposing was true, so any later call skips the
            // component release.
            disposed = true;
        }

        DateTime datetime = DateTime.Now;
        DateTime ReadDateTime = DateTime.Now;
        /// <summary>
        /// Left at DateTime's default of year 1, so the first CheckTimeIntervalInMin call sees a
        /// huge elapsed time and returns true for any ordinary interval.
        /// </summary>
        DateTime dLastWriteTime = new DateTime();
        /// <summary>
        /// Also starts at year 1, so the first CheckTimeIntervalInSec call returns true for any int
        /// interval, since far more seconds than int.MaxValue have passed.
        /// </summary>
        DateTime dLastRuleReadTime = new DateTime();

        CReadRules m_ObjCCReadRules = new CReadRules();
        CRulesData m_ObjCRulesData = new CRulesData();
        CEventDetail ObjOldCreateEvent = new CEventDetail();
        CEventDetail ObjOldEvent = new CEventDetail();
        CEventDetail ObjAttributeExtentedEvent = new CEventDetail();
        DateTime dLastLogSendTime = DateTime.Now;
        List<CEventDetail> IExtAttributeList = new List<CEventDetail>();
        List<CEventDetail> IREExtAttributeList = new List<CEventDetail>();
        CommonTasks m_ObjCommonTasks = new CommonTasks();
        ErrorDetail m_ObjErrorDetail = new ErrorDetail();
        CSqlDataBase ObjSqlDataBase = new CSqlDataBase();
        CFilterEvents m_ObjCFilterEvents = new CFilterEvents();
        string str_OwnerChange = "";
        string[] pOldXMLValue = new string[14];
        public List<NetAppShare> m_pNetAppShare = new List<NetAppShare>();
        public List<DDCInfo> m_DDCInfoList = new List<DDCInfo>();
        string m_str_SecurityDetailFilePath = "";
        public int m_WriterThreadCount = 5;
        private Component component = new Component();
        /// <summary>
        /// Filled by WriteStatus on its first call and reused for every later status line, so a
        /// later change to the server info does not move the status folder.
        /// </summary>
        string m_NetAppFilerFolderPath = "";
        /// <summary>
        /// These lock objects are public, so code holding a reference to this reader can
        /// synchronize on the same instances; the methods here take none of them.
        /// </summary>
        public Object thisLockForEventInfo = new Object();
        public Object thisLockForExtraEventInfo = new Object();
        public Object SQLLock = new Object();
        public Object DDCLock = new Object();

        #region Get List of All Permission from Temp And Deltmp file

        /// <summary>
        /// Get List of All Permission from Temp And Deltmp file
        /// </summary>
        /// <param name="pEventDetail">Event detail list</param>
        /// <returns>List</returns>
        public List<List<string>> GetPermissionDiff(List<string> pEventDetail)
        {
            // Returned to the caller: index 0 holds the old pieces and index 1 the new ones. It
            // stays empty if an exception is thrown before those lists are added.
            List<List<string>> pPermisionDetail = new List<List<string>>();
            // Everything runs inside one catch-all, so an out-of-range index ends the method
            // silently with pEventDetail partly rewritten. For example, an old or new side with
            // fewer than two '#' pieces triggers this.
            try
            {
                // Slot 11 carries the new security text and slot 10 the old text. In each, piece 0
                // is the owner and piece 1 is a property line that is tested for 'Directory'.
                // Access-entry lines start at piece 2.
                string str_NewValue = pEventDetail[11];
                string str_PermissionDetail = pEventDetail[10];

                List<string> iPermissionDetail = new List<string>();
                //Individual User and Permission detail saved in iPermissionDetail list
                string str_permissionDetail = str_PermissionDetail;
                // Empty pieces from doubled or trailing '#' are dropped, so indexes count only
                // non-empty pieces. For example, 'A##B#' yields [A, B]. Prefixing each piece with
                // the cleared string leaves it unchanged.
                string[] arrIPermissionDetial = str_permissionDetail.Split('#');
                str_permissionDetail = "";
                List<CUserPermission> UserPermissionIOld = new List<CUserPermission>();
                List<CUserPermission> UserPermissionINew = new List<CUserPermission>();
                // One record is filled across several consecutive lines and is stored only when
                // its User Permission line arrives. It is then replaced by a fresh instance, so
                // stored records are never shared between list slots.
                CUserPermission ObjUserPermission = new CUserPermission();
                List<CUserPermission> UserPermissionList = new List<CUserPermission>();

                // These lists hold the distinct raw Object Name lines seen on each side. They are
                // later compared with User_Name to tell a user who vanished from a user whose
                // rights only changed.
                List<string> iTempUserNameOld = new List<string>();
                List<string> iTempUserNameNew = new List<string>();



                for (int iCount = 0; iCount < arrIPermissionDetial.Count(); iCount++)
                {
                    if (arrIPermissionDetial[iCount] != "")
                        iPermissionDetail.Add(str_permissionDetail + arrIPermissionDetial[iCount]);
                }


                //Individual User and Permission detail saved in iNewPermissionDetail list
                List<string> iNewPermissionDetail = new List<string>();
                string str_permission = str_NewValue;
                string[] arrINewPermissionDetial = str_permission.Split('#');
                str_permission = "";
                for (int iCount = 0; iCount < arrINewPermissionDetial.Count(); iCount++)
                {
                    if (arrINewPermissionDetial[iCount] != "")
                        iNewPermissionDetail.Add(str_permission + arrINewPermissionDetial[iCount]);
                }

                //Set Old and New Security Detail in a List
                pPermisionDetail.Add(iPermissionDetail);
                pPermisionDetail.Add(iNewPermissionDetail);

                //Get Permission change event type
                pEventDetail[5] = GetPermissionEventName(pPermisionDetail);

                // An owner change keeps only the owner pieces. GetPermissionEventName has already
                // stripped the ' Owner : ' prefix from the old piece in this same list object, so
                // slot 10 receives the bare owner.
                if (pEventDetail[5].Contains("Security Change (Owner)"))
                {
                    pEventDetail[10] = iPermissionDetail[0];
                    pEventDetail[11] = iNewPermissionDetail[0];
                }
                else if (pEventDetail[5].Contains("Property Modified"))
                {
                    // A property change keeps only piece 1 of each side, which is the property
                    // line.
                    pEventDetail[10] = iPermissionDetail[1];
                    pEventDetail[11] = iNewPermissionDetail[1];
                }
                else
                {
                    // Parses the old access entries. A repeated pair of permission type and user
                    // name replaces the earlier record, so the last entry for that pair wins; for
                    // example, two Allow entries for the same user keep only the second.
                    for (int iCount = 2; iCount < iPermissionDetail.Count(); iCount++)
                    {
                        if (iPermissionDetail[iCount].Trim().StartsWith("File Attributes"))
                        {
                            ObjUserPermission.File_Attributes = iPermissionDetail[iCount];
                        }
                        else if (iPermissionDetail[iCount].Trim().StartsWith("Permission Type"))
                        {
                            ObjUserPermission.Permission_Type = iPermissionDetail[iCount];
                        }
                        else if (iPermissionDetail[iCount].Trim().StartsWith("Object Name"))
                        {
                            // The raw line, with its label and padding, goes into both the name
                            // list and User_Name. Later name comparisons therefore need identical
                            // text on both sides.
                            if (!iTempUserNameOld.Contains(iPermissionDetail[iCount]))
                                iTempUserNameOld.Add(iPermissionDetail[iCount]);
                            ObjUserPermission.User_Name = iPermissionDetail[iCount];
                        }
                        else if (iPermissionDetail[iCount].Trim().StartsWith("User Permission"))
                        {
                            ObjUserPermission.User_Permission = iPermissionDetail[iCount];
                            IEnumerable<CUserPermission> CommonItemList = from item in UserPermissionIOld where item.Permission_Type == ObjUserPermission.Permission_Type && item.User_Name == ObjUserPermission.User_Name select item;
                            if (CommonItemList != null && CommonItemList.Count() > 0)
                            {
                                CUserPermission ObjTempUserPermission = CommonItemList.First();
                                UserPermissionIOld.Remove(ObjTempUserPermission);
                            }
                            UserPermissionIOld.Add(ObjUserPermission);
                            ObjUserPermission = new CUserPermission();
                        }

                    }
                    // Applies the same parsing to the new side. If the old side ends with fields
                    // but no User Permission line, those partial fields carry over into the first
                    // new record.
                    for (int iCount = 2; iCount < iNewPermissionDetail.Count(); iCount++)
                    {
                        if (iNewPermissionDetail[iCount].Trim().StartsWith("File Attributes"))
                        {
                            ObjUserPermission.File_Attributes = iNewPermissionDetail[iCount];
                        }
                        else if (iNewPermissionDetail[iCount].Trim().StartsWith("Permission Type"))
                        {
                            ObjUserPermission.Permission_Type = iNewPermissionDetail[iCount];

                        }
                        else if (iNewPermissionDetail[iCount].Trim().StartsWith("Object Name"))
                        {
                            if (!iTempUserNameNew.Contains(iNewPermissionDetail[iCount]))
                                iTempUserNameNew.Add(iNewPermissionDetail[iCount]);

                            ObjUserPermission.User_Name = iNewPermissionDetail[iCount];
                        }
                        else if (iNewPermissionDetail[iCount].Trim().StartsWith("User Permission"))
                        {
                            ObjUserPermission.User_Permission = iNewPermissionDetail[iCount];
                            IEnumerable<CUserPermission> CommonItemList = from item in UserPermissionINew where item.Permission_Type == ObjUserPermission.Permission_Type && item.User_Name == ObjUserPermission.User_Name select item;
                            if (CommonItemList != null && CommonItemList.Count() > 0)
                            {
                                CUserPermission ObjTempUserPermission = CommonItemList.First();
                                UserPermissionINew.Remove(ObjTempUserPermission);
                            }
                            UserPermissionINew.Add(ObjUserPermission);
                            ObjUserPermission = new CUserPermission();
                        }

                    }

                    // The three branches pair records differently depending on which side has more
                    // records. CompareTo decides whether an old and a new record match, and
                    // unmatched records get a PermissionType tag that drives the message step
                    // below.
                    if (UserPermissionIOld.Count > UserPermissionINew.Count)
                    {
                        // Becomes true as soon as any old record matches a new one. When none
                        // match, every new record is listed as added.
                        bool bNewUserAdded = false;
                        

                        foreach (CUserPermission objUserPermData in UserPermissionIOld)
                        {
                            bool deletedIntoNewFile = false;
                            foreach(CUserPermission objNewUserPermission in UserPermissionINew)
                            {
                                if (objUserPermData.CompareTo(objNewUserPermission))
                                {
                                    deletedIntoNewFile = true;
                                    bNewUserAdded = true;
                                    break;
                                }
                            }

                            

                            if (deletedIntoNewFile == false)
                            {
                              // An unmatched old record whose user no longer appears on the new
                              // side becomes a removal. If the user is still present and the
                              // record was already tagged Removed_Permissions, it becomes
                              // NewUser_NewPermission_Changed; otherwise its tag is left as it
                              // was.
                              if (!iTempUserNameNew.Contains(objUserPermData.User_Name))
                                {
                                    objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Removed_Permissions;
                                }
                                else if (objUserPermData.iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Removed_Permissions)
                                {
                                    objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.NewUser_NewPermission_Changed;
                                }
                              UserPermissionList.Add(objUserPermData);
                            }
                        }
                        if (bNewUserAdded == false)
                        {
                            foreach (CUserPermission objNewUserPermission in UserPermissionINew)
                            {
                                objNewUserPermission.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Added_Permissions;
                                UserPermissionList.Add(objNewUserPermission);
                            }
                        }

                        //After Merging of two user list in one its Deny type Permission was added in wrong location required to correct it.
                        for (int iCount = 0; iCount < UserPermissionList.Count(); iCount++)
                        {
                            // The test is an exact match that includes the two-space padding on
                            // each side, so a Deny line with other spacing keeps its permission
                            // text in the removed field.
                            if (UserPermissionList[iCount].Permission_Type == "  Permission Type :- Deny  ")
                            {
                                UserPermissionList[iCount].Added_User_Permission = UserPermissionList[iCount].Removed_User_Permission;
                                UserPermissionList[iCount].Removed_User_Permission = "";
                            }
                        }
                    }
                    else if (UserPermissionIOld.Count == UserPermissionINew.Count)
                    {

                        // This first pass tags every new record Added_Permissions and every old
                        // record Removed_Permissions. The rebuild below relies on these tags.
                        foreach (CUserPermission ObjUserPermissionI in UserPermissionINew)
                        {
                            ObjUserPermissionI.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Added_Permissions;
                            UserPermissionList.Add(ObjUserPermissionI);
                        }

                        foreach (CUserPermission ObjUserPermissionI in UserPermissionIOld)
                        {
                            ObjUserPermissionI.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Removed_Permissions;
                            UserPermissionList.Add(ObjUserPermissionI);
                        }
                        // The combined list holds twice the old count, so this test is true
                        // whenever there is at least one record. For example, 2 records per side
                        // give 4, not 2, and the list is rebuilt. With no records, the list stays
                        // empty.
                        if (UserPermissionList.Count != UserPermissionIOld.Count)
                        {
                            UserPermissionList = new List<CUserPermission>();

                            foreach (CUserPermission objUserPermData in UserPermissionINew)
                            {
                                bool deletedIntoNewFile = false;
                                foreach (CUserPermission objNewUserPermission in UserPermissionIOld)
                                {
                                    if (objUserPermData.CompareTo(objNewUserPermission))
                                    {
                                        deletedIntoNewFile = true;
                                        break;
                                    }
                                }
                                if (deletedIntoNewFile == false)
                                {
                                    // A new record with no old match becomes Added_Permissions if
                                    // its user is absent from the old names. Because the first
                                    // pass tagged it Added_Permissions, a user present on both
                                    // sides ends up as NewUserWithNewPermission_Changed.
                                    if (!iTempUserNameOld.Contains(objUserPermData.User_Name))
                                    {
                                        objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Added_Permissions;
                                    }
                                    else if (objUserPermData.iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Removed_Permissions
                                        || objUserPermData.iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Added_Permissions)
                                    {
                                        objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.NewUserWithNewPermission_Changed;
                                    }
                                    UserPermissionList.Add(objUserPermData);
                                }
                            }


                        }

                        // Counts every pair of new record and listed record that share a
                        // User_Name, so a name listed twice counts twice. For example, new side
                        // {A, B} and list {A} give 1, not 2, so unmatched old records are merged
                        // in.
                        int iMatchCount = 0;
                        foreach(CUserPermission objNewUserPermission in UserPermissionINew)
                        {
                            for(int iUserIndex=0;iUserIndex < UserPermissionList.Count();iUserIndex++)
                            {
                                if (objNewUserPermission.User_Name == UserPermissionList[iUserIndex].User_Name)
                                {
                                    iMatchCount++;
                                }
                            }
                        }

                        if (iMatchCount != UserPermissionINew.Count())
                        {
                            foreach (CUserPermission objUserPermData in UserPermissionIOld)
                            {

                                bool deletedIntoNewFile = false;
                                foreach (CUserPermission objNewUserPermission in UserPermissionINew)
                                {
                                    if (objUserPermData.CompareTo(objNewUserPermission))
                                    {
                                        deletedIntoNewFile = true;
                                        break;
                                    }
                                }
                                if (deletedIntoNewFile == false)
                                {
                                    // Old records were tagged Removed_Permissions in the first
                                    // pass. An unmatched record whose user still appears on the
                                    // new side therefore becomes NewUser_NewPermission_Changed,
                                    // and one whose user is gone stays a removal.
                                    if (!iTempUserNameNew.Contains(objUserPermData.User_Name))
                                    {
                                        objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Removed_Permissions;
                                    }
                                    else if (objUserPermData.iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Removed_Permissions)
                                    {
                                        objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.NewUser_NewPermission_Changed;
                                    }
                                    // Merged through AddPermissionDetailInList, so a record whose
                                    // type and user are already listed is not added a second time.
                                    UserPermissionList = AddPermissionDetailInList(UserPermissionList, objUserPermData);
                                }
                            }
                        }
                    }
                    else
                    {

                       
                        // Set when any new record matches an old one. If none match, old users not
                        // already in the list are appended as removals.
                        bool bUserPermFound = false;
                        foreach (CUserPermission objNewUserPermission in UserPermissionINew)
                        {
                            bool deletedIntoNewFile = false;
                            foreach (CUserPermission objUserPermData in UserPermissionIOld)
                            {
                                if (objNewUserPermission.CompareTo(objUserPermData))
                                {
                                    bUserPermFound = true;
                                    deletedIntoNewFile = true;
                                    break;
                                }
                            }
                            if (deletedIntoNewFile == false)
                            {
                                // An unmatched new record counts as an addition when its user is
                                // absent on the old side. A user present on both sides changes tag
                                // only if the record already carried Removed_Permissions.
                                if (!iTempUserNameOld.Contains(objNewUserPermission.User_Name))
                                {
                                    objNewUserPermission.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Added_Permissions;
                                }
                                else if (objNewUserPermission.iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Removed_Permissions)
                                {
                                    objNewUserPermission.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.NewUserWithNewPermission_Changed;
                                }
                                UserPermissionList.Add(objNewUserPermission);
                             }
                        }
                        if (bUserPermFound == false)
                        {
                            foreach (CUserPermission objUserPermData in UserPermissionIOld)
                            {
                                bool bNewUserFound = false;
                                for (int iCount = 0; iCount < UserPermissionList.Count(); iCount++)
                                {
                                    // Only the user name is compared here, so an old record is
                                    // skipped whenever any listed record, added or changed, has
                                    // the same name.
                                    if (objUserPermData.User_Name == UserPermissionList[iCount].User_Name)
                                    {
                                        bNewUserFound = true;
                                        break;
                                    }
                                }
                                if (bNewUserFound == false)
                                {
                                    objUserPermData.iNewUserAdded = ManageOntap.NaSecurity.PermissionType.Removed_Permissions;
                                    UserPermissionList.Add(objUserPermData);
                                }
                            }
                        }
                    }
                    // Builds the message from segments that each begin with ' # # ', followed by a
                    // header, the trimmed user name, the access type and permission text. The tag
                    // and which permission field is empty decide whether a segment reads as added
                    // or removed, and which text it prints.
                    string str_NewData = "";
                    for (int iCount = 0; iCount < UserPermissionList.Count(); iCount++)
                    {

                        // Records with neither added nor removed text, and every
                        // Removed_Permissions record, print their full User_Permission. A value of
                        // just '|' prints nothing, and tags other than Removed_Permissions or
                        // Added_Permissions print nothing in this branch.
                        if ((UserPermissionList[iCount].Added_User_Permission == "" && UserPermissionList[iCount].Removed_User_Permission == "") || UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Removed_Permissions)
                        {
                            if (UserPermissionList[iCount].User_Permission.Trim() != "|")
                            {
                                if (UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Removed_Permissions)
                                {
                                    if (UserPermissionList[iCount].Permission_Type == "  Permission Type :- Allow  ")
                                    {
                                        str_NewData = str_NewData + " # # Access permission(s) user removed with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Allowed\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].User_Permission;
                                    }
                                    else
                                        str_NewData = str_NewData + " # # Access permission(s) user removed with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Denied\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].User_Permission;
                                }
                                else if (UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Added_Permissions)
                                {
                                    str_NewData = str_NewData + " # # Access permission(s) added user with following details: :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- " + (UserPermissionList[iCount].Permission_Type == "  Permission Type :- Allow  " ? "Access Allowed" : "Access Denied") + "\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].User_Permission;
                                }
                            }
                        }
                        else
                        {
                            // Only removed text is present here. For Allow entries, only
                            // NewUserWithNewPermission_Changed reads as added. For Deny entries,
                            // Added_Permissions also reads as added, and the printed text is
                            // always Removed_User_Permission.
                            if (UserPermissionList[iCount].Added_User_Permission == "")
                            {
                                if (UserPermissionList[iCount].Removed_User_Permission.Trim() != "|")
                                {
                                    if (UserPermissionList[iCount].Permission_Type == "  Permission Type :- Allow  ")
                                    {
                                        if (UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.NewUserWithNewPermission_Changed)
                                        {
                                            str_NewData = str_NewData + " # # Access permission(s) added with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Allowed\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Removed_User_Permission;
                                        }
                                        else
                                            str_NewData = str_NewData + " # # Access permission(s) removed with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Allowed\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Removed_User_Permission;
                                    }
                                    else if (UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.NewUserWithNewPermission_Changed ||
                                        UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.Added_Permissions)
                                    {
                                        str_NewData = str_NewData + " # # Access permission(s) added with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Denied\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Removed_User_Permission;
                                    }
                                    else
                                    {
                                        str_NewData = str_NewData + " # # Access permission(s) removed with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Denied\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Removed_User_Permission;
                                    }
                                }
                            }
                            else
                            {
                                // Only added text is present here.
                                // NewUserWithNewPermission_Changed reads as added, and any other
                                // tag reads as removed; records with both fields filled print
                                // nothing at all.
                                if (UserPermissionList[iCount].Removed_User_Permission == "")
                                {
                                    if (UserPermissionList[iCount].Added_User_Permission.Trim() != "|")
                                    {
                                        if (UserPermissionList[iCount].iNewUserAdded == ManageOntap.NaSecurity.PermissionType.NewUserWithNewPermission_Changed)
                                        {
                                            if (UserPermissionList[iCount].Permission_Type == "  Permission Type :- Allow  ")
                                            {
                                                str_NewData = str_NewData + " # # Access permission(s) added with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Allowed\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Added_User_Permission;
                                            }
                                            else
                                            {
                                                str_NewData = str_NewData + " # # Access permission(s) added with following details  :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Denied\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Added_User_Permission;
                                            }
                                        }
                                        else
                                        {
                                            if (UserPermissionList[iCount].Permission_Type == "  Permission Type :- Allow  ")
                                            {
                                                str_NewData = str_NewData + " # # Access permission(s) removed with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Allowed\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Added_User_Permission;
                                            }
                                            else
                                            {
                                                str_NewData = str_NewData + " # # Access permission(s) removed with following details :- \r\n\t\t\t\t" + UserPermissionList[iCount].User_Name.Trim() + " # Access Type :- Access Denied\r\n\t\t\t\tPermission(s):- " + UserPermissionList[iCount].Added_User_Permission;
                                            }
                                        }

                                    }
                                }

                            }
                        }
                    }

                    // Strips the field label carried inside the printed permission text, so each
                    // segment shows only the rights.
                    str_NewData = str_NewData.Replace("User Permission :-", "");

                    // The pattern is '#' followed by piece 1, so the property line is removed from
                    // the old text in slot 10. It is read as a regular expression, so characters
                    // such as '(' or '.' in that piece act as pattern syntax. A one-piece old side
                    // throws here into the catch.
                    if (iPermissionDetail.Count() > 0)
                        pEventDetail[10] = Regex.Replace(pEventDetail[10].Trim(), "#" + iPermissionDetail[1], string.Empty);
                    pEventDetail[11] = str_NewData;
                }

                // Runs for every event type: slot 9 becomes the event name, then ':- ', then slot
                // 4. For example, 'File Security Change (Permissions):- ' is followed by slot 4's
                // text.
                pEventDetail[9] = pEventDetail[5] + ":- " + pEventDetail[4];

            }
            catch (Exception ex)
            { }
            return pPermisionDetail;
        }


        /// <summary>
        /// Set owner or property change event name and values
        /// </summary>
        /// <param name="pEventDetail">Event detail list</param>
        public void CheckPropertyModifyEvent(List<string> pEventDetail)
        {
            // Uses the same split and naming as GetPermissionDiff, but only owner and property
            // changes rewrite slots 10 and 11. A permissions change sets slot 5 alone and leaves
            // slots 9, 10 and 11 as they were.
            List<List<string>> pPermisionDetail = new List<List<string>>();
            try
            {
                string str_NewValue = pEventDetail[11];
                string str_PermissionDetail = pEventDetail[10];

                List<string> iPermissionDetail = new List<string>();
                //Individual User and Permission detail saved in iPermissionDetail list
                string str_permissionDetail = str_PermissionDetail;
                string[] arrIPermissionDetial = str_permissionDetail.Split('#');
                str_permissionDetail = "";

                List<CUserPermission> UserPermissionIOld = new List<CUserPermission>();
                List<CUserPermission> UserPermissionINew = new List<CUserPermission>();
                CUserPermission ObjUserPermission = new CUserPermission();
                List<CUserPermission> UserPermissionList = new List<CUserPermission>();

                List<string> iTempUserNameOld = new List<string>();
                List<string> iTempUserNameNew = new List<string>();



                for (int iCount = 0; iCount < arrIPermissionDetial.Count(); iCount++)
                {
                    if (arrIPermissionDetial[iCount] != "")
                        iPermissionDetail.Add(str_permissionDetail + arrIPermissionDetial[iCount]);
                }


                //Individual User and Permission detail saved in iNewPermissionDetail list
                List<string> iNewPermissionDetail = new List<string>();
                string str_permission = str_NewValue;
                string[] arrINewPermissionDetial = str_permission.Split('#');
                str_permission = "";
                for (int iCount = 0; iCount < arrINewPermissionDetial.Count(); iCount++)
                {
                    if (arrINewPermissionDetial[iCount] != "")
                        iNewPermissionDetail.Add(str_permission + arrINewPermissionDetial[iCount]);
                }

                //Set Old and New Security Detail in a List
                pPermisionDetail.Add(iPermissionDetail);
                pPermisionDetail.Add(iNewPermissionDetail);

                //Get Permission change event type
                pEventDetail[5] = GetPermissionEventName(pPermisionDetail);

                // As in GetPermissionDiff, slot 10 receives the old owner without its ' Owner : '
                // prefix, because the naming step trimmed it in the shared list.
                if (pEventDetail[5].Contains("Security Change (Owner)"))
                {
                    pEventDetail[10] = iPermissionDetail[0];
                    pEventDetail[11] = iNewPermissionDetail[0];
                }
                else if (pEventDetail[5].Contains("Property Modified"))
                {
                    pEventDetail[10] = iPermissionDetail[1];
                    pEventDetail[11] = iNewPermissionDetail[1];
                }
            }
            catch
            { }
        }

        #endregion

        #region To Identify Permission Changed 

        /// <summary>
        /// Get Permission Event Name
        /// </summary>
        /// <param name="pPermisionDetail"></param>
        /// <returns></returns>
        public string GetPermissionEventName(List<List<string>> pPermisionDetail)
        {
            // Stays empty when the new owner piece is empty or an index is out of range.
            // GetPermissionDiff then takes its permissions path, and CheckPropertyModifyEvent
            // rewrites nothing but slot 5.
            string sEventName = "";
            try
            {
                List<string> pOwnerDetail = new List<string>();
                List<string> pNewOwnerDetail = new List<string>();
                // The lists are taken by reference, so the prefix trim below also changes the
                // caller's old list.
                pOwnerDetail = pPermisionDetail[0];
                pNewOwnerDetail = pPermisionDetail[1];

                if (pOwnerDetail != null && pNewOwnerDetail != null && (pNewOwnerDetail[0] != ""))
                {
                    // ' Owner : ' is 9 characters, so Substring(9) leaves the bare owner; for
                    // example, ' Owner : X' gives 'X'. The new owner piece is compared as it
                    // stands, without any trimming.
                    if (pOwnerDetail[0].StartsWith(" Owner : "))
                        pOwnerDetail[0] = pOwnerDetail[0].Substring(9);
                    // The owner is checked first, then piece 1, then the fallback to permissions.
                    // Folder versus File is always decided by whether the old piece 1 contains
                    // 'Directory'.
                    if (pOwnerDetail[0] != pNewOwnerDetail[0])
                    {
                        if (pOwnerDetail[1].Contains("Directory"))
                            sEventName = "Folder Security Change (Owner)";
                        else
                            sEventName = "File Security Change (Owner)";
                    }
                    else if (pOwnerDetail[1] != pNewOwnerDetail[1])
                    {
                        if (pOwnerDetail[1].Contains("Directory"))
                            sEventName = "Folder Property Modified";
                        else
                            sEventName = "File Property Modified";
                    }
                    else if (pOwnerDetail[1].Contains("Directory"))
                    {
                        sEventName = "Folder Security Change (Permissions)";
                    }
                    else
                    {
                        sEventName = "File Security Change (Permissions)";
                    }
                }
            }
            catch (Exception ex)
            { }
            return sEventName;
        }

       

        /// <summary>
        /// method to Add permission detail in list
        /// </summary>
        /// <param name="pUserPermissionNotFound"></param>
        /// <param name="ObjUserPermission"></param>
        /// <returns></returns>
        private List<CUserPermission> AddPermissionDetailInList(List<CUserPermission> pUserPermissionNotFound, CUserPermission ObjUserPermission)
        {
            try
            {
                // Matches on trimmed permission type and user name, ignoring case. On a match, the
                // new record is dropped and the list comes back unchanged; otherwise it is
                // appended in place, so the return value is always the argument list itself.
                for (int iUserIndex = 0; iUserIndex < pUserPermissionNotFound.Count(); iUserIndex++)
                {
                    if (pUserPermissionNotFound[iUserIndex].Permission_Type.Trim().Equals(ObjUserPermission.Permission_Type.Trim(), StringComparison.OrdinalIgnoreCase) &&
                        pUserPermissionNotFound[iUserIndex].User_Name.Trim().Equals(ObjUserPermission.User_Name.Trim(), StringComparison.OrdinalIgnoreCase))
                        return pUserPermissionNotFound;
                }
                pUserPermissionNotFound.Add(ObjUserPermission);
            }
            catch
            { }
            return pUserPermissionNotFound;
        }

        #endregion

        #region Consolidated Log method

        /// <summary>
        /// This method is used to check current time and last log send time less then time interval or not
        /// </summary>
        /// <param name="iTimeIntervalInMin">Interval in min</param>
        /// <returns></returns>
        private bool CheckTimeIntervalInMin(int iTimeIntervalInMin)
        {
            bool bFlag = false;
            try
            {
                // The test is strictly greater. With interval 10 and a last write at 09:00, a call
                // at exactly 09:10 returns false, while one at 09:10:01 returns true and moves the
                // stamp to now. No lock guards the read and update of the stamp.
                if ((DateTime.Now - dLastWriteTime).TotalMinutes > iTimeIntervalInMin)
                {
                    bFlag = true;
                    dLastWriteTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckRuleFileUpdate Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return bFlag;
        }

        /// <summary>
        /// This method is used to check whether the time interval in seconds has passed since the last rule read
        /// </summary>
        /// <param name="iTimeIntervalInSec">Interval in sec</param>
        /// <returns></returns>
        public bool CheckTimeIntervalInSec(int iTimeIntervalInSec)
        {
            bool bFlag = false;
            try
            {

                // Works like the minute check but against the rule-read stamp. With interval 5, a
                // call 4 seconds after the last true result returns false, and one 6 seconds after
                // returns true and resets the stamp.
                if ((DateTime.Now - dLastRuleReadTime).TotalSeconds > iTimeIntervalInSec)
                {
                    bFlag = true;
                    dLastRuleReadTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("Catch CheckRuleFileUpdate Error -> " + ex.Message, "", OperatingSystem.NetApp, "");
            }
            return bFlag;
        }

        #endregion

        private string GetWin32LongPath(string path)
        {
            try
            {
                // Adds the extended-length UNC prefix that Windows path APIs accept for long
                // paths; for example, \\srv\share\a.txt becomes \\?\UNC\srv\share\a.txt. Every
                // double backslash in the path is replaced, and a drive-letter path is returned
                // unchanged.
                if (!path.StartsWith(@"\\?\UNC\"))
                {
                    path = path.Replace(@"\\", @"\\?\UNC\");
                }
            }
            catch (Exception)
            {
            }

            return path;
        }
        #region ReadLPDDC

        /// <summary>
        /// This Method call Dll (MetaInfoDDC) and read value and return DDC Classification value 
        /// using Recordkey of LP_DDC column name
        /// </summary>
        public void ReadLPDDC(string str_FilePath, ref string stringContentTypeStream, ref string stringRiskLevelStream, ref string strMonetaryVal, ref string strCompliance)
        {
            try
            {
                // FileInfo is built before the existence check, so a malformed path throws into
                // the outer catch and leaves all four outputs as the caller passed them.
                FileInfo objFileInfo = new FileInfo(str_FilePath);
                
                if (File.Exists(str_FilePath))
                {
                    // An empty file skips the native call and gets the no-content defaults. Its
                    // risk of '0' is turned into 'N/A' at the end.
                    if (objFileInfo.Length <= 0)
                    {
                        stringContentTypeStream = "No Sensitive Content";
                        stringRiskLevelStream = "0";
                        strMonetaryVal = "0";
                        strCompliance = "N/A";
                    }
                    else
                    {
                        string strOutPut = "";
                        int out_nRiskLevel = 0;
                        int out_nMonVal = 0;
                        // Only paths longer than 200 characters get the long-path prefix before
                        // the call.
                        if (str_FilePath.Length > 200)
                        {
                            str_FilePath = GetWin32LongPath(str_FilePath);
                        }
                        try
                        {
                            string KeyName = "lp_ddc";
                            // The argument is the path, then ':', then the stream name, which is
                            // the Windows form for naming an alternate data stream of the file.
                            // The string is copied into unmanaged UTF-16 memory and freed after
                            // the call.
                            System.IntPtr pFilePath = Marshal.StringToHGlobalUni(str_FilePath + ":" + KeyName);
                            strOutPut = GetSensitiveInfo(pFilePath, 1, out out_nRiskLevel, out out_nMonVal);
                            Marshal.FreeHGlobal(pFilePath);
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged, and strOutPut stays empty. Splitting an
                            // empty string yields one piece, so the no-content case below applies.
                            m_ObjCommonTasks.WriteNetAppLog("Catch ReadLPDDC Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
                        }

                        // Output is split on line feeds. Two pieces mean content type followed by
                        // compliance text, and one piece means nothing was found. Three or more
                        // pieces match no case and leave the outputs as passed in.
                        string[] arrOfKey = strOutPut.Split('\n');
                        switch (arrOfKey.Count())
                        {
                            case 2:
                                {
                                    stringContentTypeStream = arrOfKey[0];
                                    if (stringContentTypeStream.Length == 0)
                                    {
                                        stringContentTypeStream = "No Sensitive Content";
                                        stringRiskLevelStream = "0";
                                        strMonetaryVal = "0";
                                        strCompliance = "N/A";
                                    }
                                    else
                                    {
                                        // Risk and monetary values come from the out parameters of
                                        // the native call, not from the returned text.
                                        stringRiskLevelStream = out_nRiskLevel.ToString();
                                        strMonetaryVal = out_nMonVal.ToString();
                                        strCompliance = arrOfKey[1];
                                        strCompliance = strCompliance.Replace("<LEP_CPS>", "<LEP_SEP>");
                                        // Every '<LEP_CPS>' becomes '<LEP_SEP>', and the text is
                                        // cut at the last '<LEP_SEP>'; for example,
                                        // 'A<LEP_CPS>B<LEP_SEP>' becomes 'A<LEP_SEP>B'. Text with
                                        // no separator makes Remove throw, and the outer catch
                                        // then keeps the replaced text and skips the final risk
                                        // mapping.
                                        strCompliance = strCompliance.Remove(strCompliance.LastIndexOf("<LEP_SEP>"));
                                    }
                                }
                                break;

                            case 1:
                                {
                                    stringContentTypeStream = "No Sensitive Content";
                                    stringRiskLevelStream = "0";
                                    strMonetaryVal = "0";
                                    strCompliance = "N/A";
                                }
                                break;
                            case 0:
                                {
                                    stringContentTypeStream = "N/A";
                                    stringRiskLevelStream = "0";
                                    strMonetaryVal = "0";
                                    strCompliance = "N/A";
                                    break;
                                }
                        }
                    }
                    
                    
                }
                else
                {
                    // A missing file reports a risk of 'N/A' directly, rather than '0'.
                    stringContentTypeStream = "No Sensitive Content";
                    stringRiskLevelStream = "N/A";
                    strMonetaryVal = "0";
                    strCompliance = "N/A";
                }

                // Any risk of '0', whether from the defaults or from the native call, is reported
                // as 'N/A'.
                if (stringRiskLevelStream == "0")
                {
                    stringRiskLevelStream = "N/A";
                }

            }
            catch
            {
            }
        }
        #endregion

        #region Write log Debug
        /// <summary>
        /// This Method write individual FRM Extractor DDC status messages
        /// </summary>
        /// <param name="Data">Status Information that need to write in logs</param>
        private void WriteStatus(string Data)
        {
            try
            {
                //if NetApp Filer folder path is null or empty then build it from the file server info
                if (string.IsNullOrEmpty(m_NetAppFilerFolderPath))
                {
                    // The folder is DllCurrentPath plus the server name, with a backslash added
                    // only when missing and nothing appended when the path already ends with the
                    // name. For example, C:\App and fs01 give C:\App\fs01.
                    if (m_FileServerInfo.DllCurrentPath.EndsWith(@"\"))
                    {
                        if (m_FileServerInfo.DllCurrentPath.EndsWith(m_FileServerInfo.FileServerIPOrName))
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath;
                        else
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath + m_FileServerInfo.FileServerIPOrName;
                    }
                    else
                    {
                        if (m_FileServerInfo.DllCurrentPath.EndsWith(m_FileServerInfo.FileServerIPOrName))
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath;
                        else
                            m_NetAppFilerFolderPath = m_FileServerInfo.DllCurrentPath + @"\" + m_FileServerInfo.FileServerIPOrName;
                    }
                }

                // Appends a timestamped line. The folder must already exist, since AppendAllText
                // creates the file but not its directory, and any failure is swallowed.
                File.AppendAllText(m_NetAppFilerFolderPath + @"\StatusLogs.txt", DateTime.Now.ToString() + "   " + Data + Environment.NewLine);

                //delete log files greater then 1 MB
                IEnumerable<string> files = Directory.EnumerateFiles(m_NetAppFilerFolderPath, "*.txt");
                foreach (string file in files)
                {
                    if (File.Exists(file) && (GetFileSizeInMB(file) > Convert.ToDouble("1")))
                    {
                        File.Delete(file);
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// This Method read log file Size in MB
        /// </summary>
        /// <returns>Log file size in MB</returns>
        private double GetFileSizeInMB(string str_FilePath)
        {
            double fileMB = 0.0;
            try
            {
                FileInfo fileArchive = new FileInfo(str_FilePath);
                long FileSizeArchive = fileArchive.Length;
                // Divides bytes by 1024 twice in float arithmetic before widening to double; for
                // example, 1,572,864 bytes gives 1.5. A file that cannot be read yields 0, so the
                // size check in WriteStatus never deletes it.
                fileMB = FileSizeArchive / 1024.0f / 1024.0f;
            }
            catch (Exception)
            {
            }
            return fileMB;
        }
       
        #endregion
    }
    #endregion
}
