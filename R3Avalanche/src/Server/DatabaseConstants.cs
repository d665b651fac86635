/*
 * Compile-time constants for the user, group, group-assignment, scenario-permission and scenario
 * table names, plus a database login name and password.
 */
using R3.Avalanche.Database.NH;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Server
{
    public static class DatabaseConstants
    {
        public const string USER_TABLE_NAME = "users";
        public const string GROUP_TABLE_NAME = "usergroup";
        public const string GROUP_ASSIGNMENT_TABLE_NAME = "groupassignment";
        public const string PERMISSION_TABLE_NAME = "scenariopermission";
        public const string SCENARIO_TABLE_NAME = "scenario";

        public const string DATABASE_USERNAME = "avalanche";
        public const string DATABASE_PASSWORD = "<DATABASE_PASSWORD>";
    }
}
