/*
 * Answers two enrolment questions from the roles currently in use. The first asks whether any used
 * tabletop-participant role sits under a presentation-site role that nobody holds. The second asks
 * whether no presentation-site role is held at all. Both look up each used role id in
 * rolesInvolved to read its RoleType and, for participants, its ParentRoleId.
 */
using System;
using System.Linq;
using R3.Avalanche.Types;

namespace R3.Avalanche.Common {

    public static class EnrolmentUtils {

        public static bool AreParticipantsInSitesWhereProjectorRoleNotYetTaken(IRoleList rolesInvolved, IRoleAssignments roleAssignments) {
            var usedRoleIds = roleAssignments.GetUsedRoleIds(rolesInvolved);
            // A deferred query that is re-run for every participant checked in the Any below; it
            // yields the used role ids whose type is PresentationSite.
            var usedPresentationSites = usedRoleIds.Where(roleId => rolesInvolved.GetRoleByGuid(roleId).RoleType == RoleType.PresentationSite);
            // Becomes true as soon as one used participant's parent id is missing from the used
            // sites: a participant under site A while only site B is taken gives true. It is false
            // when no participant role is used.
            return usedRoleIds
                .Where(roleId => rolesInvolved.GetRoleByGuid(roleId).RoleType == RoleType.TabletopParticipant)
                .Any(p => !usedPresentationSites.Contains(rolesInvolved.GetRoleByGuid(p).ParentRoleId));
        }

        public static bool IsNoFacilitatorEnrolledYet(IRoleList rolesInvolved, IRoleAssignments roleAssignments) {
            var usedRoleIds = roleAssignments.GetUsedRoleIds(rolesInvolved);
            // True when no used role is a presentation site, which includes the case where no role
            // is used at all.
            return !usedRoleIds.Where(roleId => rolesInvolved.GetRoleByGuid(roleId).RoleType == RoleType.PresentationSite).Any();
        }
    }
}
