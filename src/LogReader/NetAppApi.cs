/*
 * Wraps ONTAPI calls to a NetApp filer in NaServer connections built from a host, user and
 * password. Every request goes through InvokeApi, which records success or the failure reason in
 * the caller's ErrorDetail and returns null on failure. Version text is mapped to NetAppVserion
 * numbers, and volumes and CIFS shares are read from the attributes-list of the iter calls. The
 * audit methods read the fileservice audit configuration and then either report its destination,
 * check it against a given volume, or create the volume and point auditing at it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NetApp.Manage;

namespace LogReader
{
    /// <summary>
    /// ONTAPI calls on the NetApp filer: version, volumes, CIFS shares and the audit configuration
    /// </summary>
    public class NetAppApi
    {
        /// <summary>
        /// Used here only to log exceptions that are not NaException.
        /// </summary>
        private CommonTasks m_ObjCommonTasks = new CommonTasks();

        #region Connection

        private NaServer GetNaServer(string strHost, string strUser, string strPassword)
        {
            // Each call builds a new NaServer, and the class keeps no connection between calls, so
            // every public method authenticates with the credentials it is given.
            NaServer objNaServer = new NaServer(strHost, 1, 20);
            objNaServer.SetAdminUser(strUser, strPassword);
            return objNaServer;
        }

        /// <summary>
        /// Invokes one API; on failure fills the ErrorDetail: "Failed invoking API" when the filer can't be reached, else the reason ONTAPI gave
        /// </summary>
        private NaElement InvokeApi(NaServer objNaServer, NaElement objRequest, ErrorDetail ObjErrorDetail)
        {
            try
            {
                // On success the flag and message are reset, so an ErrorDetail reused across
                // several calls, as in AutomaticSett, reflects only the latest request.
                NaElement objResult = objNaServer.InvokeElem(objRequest);
                ObjErrorDetail.bIsSuccess = true;
                ObjErrorDetail.strErrorMessage = "";
                return objResult;
            }
            catch (NaException ex)
            {
                // NaException carries the reason ONTAPI returned, and it is passed to the caller
                // unchanged.
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = ex.Message;
            }
            catch (Exception ex)
            {
                ObjErrorDetail.bIsSuccess = false;
                // Any other failure, such as an unreachable host, gets a generic message; the
                // exception text goes only to the NetApp log.
                ObjErrorDetail.strErrorMessage = "Failed invoking API";
                m_ObjCommonTasks.WriteNetAppLog("NetAppApi " + objRequest.Name + " Error -> " + ex.Message);
            }
            // Null is the failure signal, and ObjErrorDetail already explains it.
            return null;
        }

        public string GetNetAppVserion(string strHost, string strUser, string strPassword, ErrorDetail ObjErrorDetail)
        {
            NaElement objResult = InvokeApi(GetNaServer(strHost, strUser, strPassword), new NaElement("system-get-version"), ObjErrorDetail);
            // An empty string means the call failed; the reason is in ObjErrorDetail.
            return objResult == null ? "" : objResult.GetChildContent("version");
        }

        public NaServer bNaServerConnected(string strHost, string strUser, string strPassword, ErrorDetail ObjErrorDetail)
        {
            NaServer objNaServer = GetNaServer(strHost, strUser, strPassword);
            // Works as a connectivity probe: the server object is returned only when
            // system-get-version succeeds, so it can be passed on to GetVolumeInfo.
            return InvokeApi(objNaServer, new NaElement("system-get-version"), ObjErrorDetail) == null ? null : objNaServer;
        }

        /// <summary>
        /// NetAppVserion of a "NetApp Release 9.1P2: ..." string; above 9.5 NHigher; 0 when it names no release
        /// </summary>
        public int NetAppVersionList(string strVersion)
        {
            // For "NetApp Release 9.1P2: ..." the groups are 9 and 1, with no third group;
            // "Release 8.3.2" gives 8, 3 and 2.
            Match objMatch = Regex.Match(strVersion ?? "", @"Release (\d+)\.(\d+)(?:\.(\d+))?");
            if (!objMatch.Success)
            {
                return 0;
            }
            int iMajor = int.Parse(objMatch.Groups[1].Value);
            int iMinor = int.Parse(objMatch.Groups[2].Value);
            // A missing micro part counts as 0, so 8.3 is handled like 8.3.0.
            int iMicro = objMatch.Groups[3].Success ? int.Parse(objMatch.Groups[3].Value) : 0;

            // 9.6 and 10.0 both land here, while 9.5 falls through to the 9.x case.
            if (iMajor > 9 || (iMajor == 9 && iMinor > 5))
            {
                return (int)NetAppVserion.NHigher;
            }
            if (iMajor == 9)
            {
                // The minor number is added as an offset from N9_0, so 9.1 returns N9_0 + 1.
                return (int)NetAppVserion.N9_0 + iMinor;
            }
            // Only 8.3.0 through 8.3.2 are mapped, e.g. 8.3.2 gives N8_3 + 2; 8.3.3 falls through
            // to 0.
            if (iMajor == 8 && iMinor == 3 && iMicro <= 2)
            {
                return (int)NetAppVserion.N8_3 + iMicro;
            }
            if (iMajor == 8 && iMinor == 2 && iMicro <= 3)
            {
                return (int)NetAppVserion.N8_2 + iMicro;
            }
            // Other releases, such as 8.1 or 7.x, return 0, the same value as text that names no
            // release.
            return 0;
        }

        #endregion

        #region Volumes and Shares

        public List<CVolumeInfo> GetVolumeInfo(NaServer objNaServer, ErrorDetail ObjErrorDetail)
        {
            List<CVolumeInfo> pVolumeInfo = new List<CVolumeInfo>();
            // An empty list comes back both when the call fails and when the filer lists no
            // volumes, so callers must check ObjErrorDetail to tell them apart.
            NaElement objResult = InvokeApi(objNaServer, new NaElement("volume-get-iter"), ObjErrorDetail);
            if (objResult != null && objResult.GetChildByName("attributes-list") != null)
            {
                foreach (NaElement objVolume in objResult.GetChildByName("attributes-list").GetChildren())
                {
                    NaElement objIdAttributes = objVolume.GetChildByName("volume-id-attributes");
                    CVolumeInfo objVolumeInfo = new CVolumeInfo();
                    objVolumeInfo.name = objIdAttributes.GetChildContent("name");
                    objVolumeInfo.junction_path = objIdAttributes.GetChildContent("junction-path");
                    objVolumeInfo.containing_aggregate_name = objIdAttributes.GetChildContent("containing-aggregate-name");
                    objVolumeInfo.creation_time = objIdAttributes.GetChildContent("creation-time");
                    pVolumeInfo.Add(objVolumeInfo);
                }
            }
            return pVolumeInfo;
        }

        public List<CShareInfo> GetShareInfo(string strHost, string strUser, string strPassword, ErrorDetail ObjErrorDetail)
        {
            List<CShareInfo> pShareInfo = new List<CShareInfo>();
            // As with volumes, an empty list is ambiguous without ObjErrorDetail.
            NaElement objResult = InvokeApi(GetNaServer(strHost, strUser, strPassword), new NaElement("cifs-share-get-iter"), ObjErrorDetail);
            if (objResult != null && objResult.GetChildByName("attributes-list") != null)
            {
                foreach (NaElement objShare in objResult.GetChildByName("attributes-list").GetChildren())
                {
                    CShareInfo objShareInfo = new CShareInfo();
                    objShareInfo.share_name = objShare.GetChildContent("share-name");
                    objShareInfo.path = objShare.GetChildContent("path");
                    // Property values are appended with a trailing ';', e.g. "browsable;oplocks;";
                    // the string stays empty when share-properties is absent.
                    objShareInfo.cifs_share_properties = "";
                    NaElement objProperties = objShare.GetChildByName("share-properties");
                    if (objProperties != null)
                    {
                        foreach (NaElement objProperty in objProperties.GetChildren())
                        {
                            objShareInfo.cifs_share_properties += objProperty.GetContent() + ";";
                        }
                    }
                    pShareInfo.Add(objShareInfo);
                }
            }
            return pShareInfo;
        }

        #endregion

        #region Audit Configuration

        /// <summary>
        /// The filer's audit configuration, null when auditing is not configured or the call failed
        /// </summary>
        private CAuditConfigDetail GetAuditConfig(NaServer objNaServer, ErrorDetail ObjErrorDetail)
        {
            NaElement objResult = InvokeApi(objNaServer, new NaElement("fileservice-audit-config-get-iter"), ObjErrorDetail);
            if (objResult == null)
            {
                return null;
            }
            // A missing attributes-list and a missing config entry are both treated as "not
            // configured"; only the first fileservice-audit-config is read.
            NaElement objConfig = objResult.GetChildByName("attributes-list")?.GetChildByName("fileservice-audit-config");
            if (objConfig == null)
            {
                // AutomaticSett matches this exact text to tell "not configured" from a failed
                // call, so changing the wording changes its behaviour.
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = "Auditing is not configured on the NetApp file server";
                return null;
            }
            CAuditConfigDetail objAuditConfig = new CAuditConfigDetail();
            objAuditConfig.str_VolumeName = objConfig.GetChildContent("destination");
            // Only the exact content "true" counts as enabled.
            objAuditConfig.bIsEnable = objConfig.GetChildContent("is-enabled") == "true";
            return objAuditConfig;
        }

        /// <summary>
        /// Log volume (LogVolumeName form: no leading '/', '\' between parts) the audit configuration writes to
        /// </summary>
        public string AutoDetected(string strHost, string strUser, string strPassword, int iVersion, ErrorDetail ObjErrorDetail)
        {
            CAuditConfigDetail objAuditConfig = GetAuditConfig(GetNaServer(strHost, strUser, strPassword), ObjErrorDetail);
            if (objAuditConfig == null)
            {
                return "";
            }
            // Leading and trailing '/' are removed and the remaining ones become '\', e.g.
            // "/audit/logs/" becomes "audit\logs".
            return objAuditConfig.str_VolumeName.Trim('/').Replace("/", "\\");
        }

        /// <summary>
        /// Checks that auditing is configured, enabled and writes to /strLogVolume
        /// </summary>
        public void ManualSett(string strHost, string strUser, string strPassword, string strLogVolume, int iVersion, ErrorDetail ObjErrorDetail)
        {
            // A null result returns with ObjErrorDetail already set by GetAuditConfig.
            CAuditConfigDetail objAuditConfig = GetAuditConfig(GetNaServer(strHost, strUser, strPassword), ObjErrorDetail);
            if (objAuditConfig == null)
            {
                return;
            }
            // The destination is compared case-insensitively after normalising both sides:
            // "/Audit/" becomes "/Audit", and "\audit\" becomes "/audit", so they match. On a
            // match bIsSuccess stays true from the successful API call.
            if (!objAuditConfig.bIsEnable)
            {
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = "Auditing is not enabled on the NetApp file server";
            }
            else if (!objAuditConfig.str_VolumeName.TrimEnd('/').Equals("/" + strLogVolume.Trim('\\', '/').Replace("\\", "/"), StringComparison.OrdinalIgnoreCase))
            {
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = "Audit logs are written to " + objAuditConfig.str_VolumeName + ", not to the volume " + strLogVolume;
            }
        }

        /// <summary>
        /// Creates the log volume at the junction path on the aggregate when it is missing, points the audit configuration at it and enables it
        /// </summary>
        public void AutomaticSett(string strHost, string strUser, string strPassword, string strJunctionPath, string strAggregate, int iVersion, ErrorDetail ObjErrorDetail)
        {
            // One connection serves every step of the setup.
            NaServer objNaServer = GetNaServer(strHost, strUser, strPassword);
            List<CVolumeInfo> pVolumeInfo = GetVolumeInfo(objNaServer, ObjErrorDetail);
            // bIsSuccess is checked rather than the list, because an empty list is a valid answer.
            if (!ObjErrorDetail.bIsSuccess)
            {
                return;
            }
            // The match on the junction path is exact and case-sensitive, and an existing volume
            // at that path is reused whatever its aggregate.
            if (!pVolumeInfo.Exists(objVolume => objVolume.junction_path == strJunctionPath))
            {
                NaElement objVolumeCreate = new NaElement("volume-create");
                // The volume name is derived from the path, e.g. "/audit/logs" becomes
                // "audit_logs".
                objVolumeCreate.AddNewChild("volume", strJunctionPath.Trim('/').Replace("/", "_").Replace("\\", "_"));
                objVolumeCreate.AddNewChild("containing-aggr-name", strAggregate);
                objVolumeCreate.AddNewChild("junction-path", strJunctionPath);
                if (InvokeApi(objNaServer, objVolumeCreate, ObjErrorDetail) == null)
                {
                    return;
                }
            }

            CAuditConfigDetail objAuditConfig = GetAuditConfig(objNaServer, ObjErrorDetail);
            // "Not configured" is tolerated and leads to the create request below; any other
            // failure stops here.
            if (objAuditConfig == null && ObjErrorDetail.strErrorMessage != "Auditing is not configured on the NetApp file server")
            {
                return;
            }
            // Create is used when no configuration exists, and modify when the destination string
            // differs exactly. The next successful InvokeApi clears the "not configured" failure
            // left in ObjErrorDetail.
            if (objAuditConfig == null || objAuditConfig.str_VolumeName != strJunctionPath)
            {
                NaElement objAuditRequest = new NaElement(objAuditConfig == null ? "fileservice-audit-config-create" : "fileservice-audit-config-modify");
                objAuditRequest.AddNewChild("destination", strJunctionPath);
                if (InvokeApi(objNaServer, objAuditRequest, ObjErrorDetail) == null)
                {
                    return;
                }
            }
            // Enable is sent on every run that gets this far, even when auditing is already
            // enabled; its result is what the caller sees in ObjErrorDetail.
            InvokeApi(objNaServer, new NaElement("fileservice-audit-enable"), ObjErrorDetail);
        }

        #endregion
    }
}
