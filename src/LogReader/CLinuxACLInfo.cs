/*
 * Holds the result of reading one item's Linux permissions: a success flag, the basic owner, group
 * and permission text, an extended-security flag, and lists of extended mask, user and group
 * entries.
 */
using System.Collections.Generic;



namespace LogReader

{
    public class CLinuxACLInfo

    {

        public bool bISsuccess { get; set; }

        public string str_BasicOwner { get; set; }

        public string str_BasicGroup { get; set; }

        public string str_BasicSecurity { get; set; }

        public bool bIsExtendedSecurity { get; set; }

        public List<string> pExtendedMask { get; set; }

        public List<string> pExtendedUserSecurity { get; set; }

        public List<string> pExtendedGroupSecurity { get; set; }
    }
}
