namespace ManageOntap
{
    public static class NaSecurity
    {
        /// <summary>
        /// Kinds of permission change kept in CUserPermission.iNewUserAdded
        /// </summary>
        public static class PermissionType
        {
            /// <summary>
            /// Values 0 and 1 are not defined here; a stored value outside 2 to 5 matches none of
            /// these kinds.
            /// </summary>
            public const int Removed_Permissions = 2;
            public const int Added_Permissions = 3;
            public const int NewUser_NewPermission_Changed = 4;
            public const int NewUserWithNewPermission_Changed = 5;
        }
    }
}
