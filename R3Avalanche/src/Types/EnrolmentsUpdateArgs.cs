/*
 * Event arguments carrying a replacement set of role assignments, passed unchanged from the
 * constructor to the read-only property.
 */
using System;

namespace R3.Avalanche.Types
{
    public class EnrolmentsUpdateArgs : EventArgs
    {
        IRoleAssignments newRoleAssignments;

        public EnrolmentsUpdateArgs(IRoleAssignments newRoleAssignments)
        {
            this.newRoleAssignments = newRoleAssignments;
        }

        public IRoleAssignments NewRoleAssignments
        {
            get { return newRoleAssignments; }
        }
    }
}
