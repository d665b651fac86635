/*
 * Flag set of user rights, each a distinct bit, so they combine; for example, PlaySoloScenarios |
 * AssessSessions is 0x0014. Test for one right with a bitwise AND.
 */
using System;

namespace R3.Avalanche.Types
{
    [Flags]
    public enum UserPermission
    {
        FacilitateGroupSessions = 0x0001,

        JoinGroupSessions = 0x0002,

        PlaySoloScenarios = 0x0004,

        DesignScenarios = 0x0008,

        AssessSessions = 0x0010,

        DebriefOwnSessions = 0x0020,

        AdminUsers = 0x0040,

        DeleteSessions = 0x0080,

        GenerateReports = 0x0100,

        DebriefAnyUserSessions = 0x0200
    }
}
