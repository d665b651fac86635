/*
 * Defines a scenario effect that, when executed, shows or hides a set of robots to a chosen
 * audience. Execute resolves the audience from the stored role GUIDs against the arena's involved
 * roles, or else uses the users related to the trigger. It then hands the robot list, the visible
 * flag and those logins to SimArena.UpdateRobotVisibility. ToStringForDisplay builds a one-line
 * description from the same three fields. State is saved through ISerializable with prefixed keys,
 * with a fallback for data that holds a single robot ID, and also through the
 * RequiredParameters/SetParameters pair, which is keyed by runtime type names.
 */
namespace R3.Avalanche.Types {
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using R3.Avalanche.Utils;

    /// <summary>
    /// Toggles the visibility of a specific robot to a person/role.
    /// Default is visible.
    /// </summary>
    [Serializable]
    public class ChangeRobotVisibilityEffect: SimEffectBase, IRobotCommand {
        /// <summary>
        /// Robot IDs are passed to the arena as one array. When this is empty, Execute does nothing
        /// and ToStringForDisplay reports the effect as invalid.
        /// </summary>
        private List<string> robotIds;
        /// <summary>
        /// true if the robot is to become visible; false if the robot is to become invisible.
        /// </summary>
        private bool visible;
        
        /// <summary>
        /// Role GUIDs that choose the audience. When this is empty, the audience is the
        /// relatedUsers array given to Execute. GUIDs that match no involved role are skipped.
        /// </summary>
        private List<Guid> targetRoleGuids;

        /// <summary>
        /// Starts with no robots, the invisible flag and no target roles, so the effect is inert
        /// until robots are added.
        /// </summary>
        public ChangeRobotVisibilityEffect():this(new List<string>(), false, new List<Guid>()) {            
        }

        /// <summary>
        /// Each list is copied into a new List and null becomes empty, so later changes to the
        /// caller's lists do not reach this effect.
        /// </summary>
        public ChangeRobotVisibilityEffect(List<string> robotIds, bool visible, List<Guid> targetRoles) {
            this.robotIds = new List<string>(robotIds ?? new List<string>());
            this.visible = visible;
            this.targetRoleGuids = new List<Guid>(targetRoles ?? new List<Guid>());
        }

        /// <summary>
        /// Every instance returns the same Type object, so display grouping puts all visibility
        /// effects under one key.
        /// </summary>
        public object GetKeyForDisplay() {
            return typeof(ChangeRobotVisibilityEffect);
        }

        protected ChangeRobotVisibilityEffect(SerializationInfo original_info, StreamingContext context)
                : base(original_info, context) {
            // Fields are read through the versioning wrapper with the same prefixed keys that
            // GetObjectData writes.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ChangeRobotVisibilityEffect));

            this.robotIds = info.GetValue<List<string>>("ChangeRobotVisibilityEffect_robotIds");
            this.visible = info.GetBoolean("ChangeRobotVisibilityEffect_visible");
            this.targetRoleGuids = info.GetValue<List<Guid>>("ChangeRobotVisibilityEffect_targetRoleGuids");

            // A null list is also the case where the stored value was null. It becomes an empty
            // list, which Execute treats as "no robots".
            if ( robotIds == null ) {
                // it was older than version 4, so the robotIds (plural) strings Collection wasn't present
                robotIds = new List<string>();
                // let's see if there was a robotId (singular) string present
                string oldRobotId = info.GetString("ChangeRobotVisibilityEffect_robotId", null);
                if ( !String.IsNullOrEmpty(oldRobotId) ) {
                    // if there was, let's set this to be the currently only robot in the robotIds Collection
                    robotIds.Add(oldRobotId);
                }
            }
        }

        /// <summary>
        /// The base state is written first and then this type's three fields. Only the plural robot
        /// key is written, so data loaded from the singular key is re-saved in the list form.
        /// </summary>
        public override void GetObjectData(SerializationInfo original_info, StreamingContext context) {
            base.GetObjectData(original_info, context);
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ChangeRobotVisibilityEffect));

            info.AddValue("ChangeRobotVisibilityEffect_robotIds", robotIds);
            info.AddValue("ChangeRobotVisibilityEffect_visible", visible);
            info.AddValue("ChangeRobotVisibilityEffect_targetRoleGuids", targetRoleGuids);
        }

        /// <summary>
        /// The setters of these properties store the given object itself without copying, unlike
        /// the constructor, so a caller holding the list still sees and makes changes.
        /// </summary>
        public List<string> RobotIds {
            get { return robotIds; }
            set { robotIds = value; }
        }

        public List<Guid> TargetRoleGuids {
            get { return targetRoleGuids; }
            set { targetRoleGuids = value; }
        }

        public bool Visible {
            get { return visible; }
            set { visible = value; }
        }

        /// <summary>
        /// The relatedTrack argument and failureMessage are not read or set here. Only the arena
        /// and relatedUsers shape the result.
        /// </summary>
        public void Execute(TrackReference relatedTrack, string[] relatedUsers, ISimulationScriptableArena scriptableArena, ref string failureMessage) {
            // With no robots the call ends without touching the arena, so no visibility event is
            // raised.
            if ( robotIds.Count > 0 ) {
                string[] targetUsers = relatedUsers;
                // Any stored role GUID switches the audience from the trigger's users to role
                // players. This holds even if none of the GUIDs resolve, in which case the
                // audience becomes an empty array.
                if ( targetRoleGuids.Count > 0 ) {
                    List<string> targetUserList = new List<string>();
                    foreach ( RoleSummary targetRole in generateTargetRoles(scriptableArena.GetRolesInvolved()) ) {
                        // A role with nobody assigned yields null, which becomes an empty array so
                        // AddRange does not throw. A person in two target roles is added once per
                        // role.
                        string[] currentRolePlayers = scriptableArena.RoleAssignments.GetPeopleAssignedToRole(targetRole.Title) ?? new string[0];
                        targetUserList.AddRange(currentRolePlayers);
                    }
                    targetUsers = targetUserList.ToArray();
                }
                // For example, robots ["R1","R2"], visible=true and roles A and B played by
                // ["ann"] and ["bob"] call UpdateRobotVisibility(["R1","R2"], true,
                // ["ann","bob"]).
                scriptableArena.SimArena.UpdateRobotVisibility(robotIds.ToArray(), visible, targetUsers);
            }
        }
        /// <summary>
        /// Roles are resolved against the scenario's involved roles, so GUIDs that no longer match
        /// a role drop out of the count.
        /// </summary>
        public override string ToStringForDisplay(IScenarioContext scenarioContext) {
            IRoleList rolesInvolved = scenarioContext.Details.Features.RolesInvolved;
            List<RoleSummary> targetRoles = generateTargetRoles(rolesInvolved);

            string robotId = robotIds.Count > 0 ? robotIds[0] : "no robot";
            string robotDescription;
            // For example, ["R1","R2","R3"] gives "R1 and 2 other robots", and ["R1"] gives "R1".
            switch ( robotIds.Count ) {
                case 0:
                    robotDescription = "no robot";
                    break;
                case 1:
                    robotDescription = string.Format("{0}", robotId);
                    break;
                default:
                    robotDescription = string.Format("{0} and {1} other robots", robotId, robotIds.Count - 1);
                    break;
            }

            string targetRolesDescription;
            int targetRolesCount = targetRoles.Count;
            // Zero resolved roles reads as "all involved roles". A single role shows its title
            // even when it is the only involved role, because that branch is checked before the
            // "everyone" comparison.
            if ( targetRolesCount == 0 ) {
                targetRolesDescription = "all involved roles";
            } else if ( targetRolesCount == 1 ) {
                targetRolesDescription = targetRoles[0].Title;
            } else if ( targetRolesCount == rolesInvolved.Count ) {
                targetRolesDescription = "everyone";
            } else {
                targetRolesDescription = string.Format("{0} roles", targetRolesCount);
            }

            string visibilityText = visible ? "visible" : "invisible";

            return robotIds.Count == 0
                ? "Invalid effect. You need to select at least one robot"
                // NOTE: Do not change this string without also updating the code that gets the verb type and the hot-spot
                : string.Format("Make {0} {1} to {2}", robotDescription, visibilityText, targetRolesDescription);
        }

        /// <summary>
        /// Keeps the stored GUID order and drops any GUID whose lookup returns null, so the result
        /// can be shorter than targetRoleGuids.
        /// </summary>
        private List<RoleSummary> generateTargetRoles(IRoleList roles_involved) {
            List<RoleSummary> targetRoles = new List<RoleSummary>();
            foreach ( Guid targetRoleGuid in targetRoleGuids ) {
                RoleSummary targetRole = roles_involved.GetRoleByGuid(targetRoleGuid);
                if ( targetRole != null ) {
                    targetRoles.Add(targetRole);
                }
            }
            return targetRoles;
        }

        #region Serialization support

        /// <summary>
        /// Called by the serializer to get the required parameters for this type.
        /// </summary>
        public override string[] RequiredParameters {
            // Names come from the fields' runtime type names, the role list's with its element type
            // so that it differs from the robot list's, and SetParameters expects exactly these keys.
            get { return new[] { robotIds.GetType().Name, visible.GetType().Name, targetRoleGuids.GetType().ToString() }; }
        }

        /// <summary>
        /// Called by the serializer to set the properties of this type.
        /// </summary>        
        public override void SetParameters(Dictionary<string, object> parameters, List<string> errors) {
            // These keys must match RequiredParameters exactly. They come from runtime types, so
            // robotIds and targetRoleGuids must be non-null here or GetType throws.
            string nameRobotIds = robotIds.GetType().Name;
            string nameVisible = visible.GetType().Name;
            string nameTargetRole = targetRoleGuids.GetType().ToString();

            // All three keys are checked before any field is assigned, so a missing key leaves the
            // effect unchanged.
            if ( !parameters.ContainsKey(nameRobotIds) ) {
                throw new ArgumentException(string.Format("parameters doesn't contain \"{0}\"", nameRobotIds), "parameters");
            }
            if ( !parameters.ContainsKey(nameVisible) ) {
                throw new ArgumentException(string.Format("parameters doesn't contain \"{0}\"", nameVisible), "parameters");
            }
            if ( !parameters.ContainsKey(nameTargetRole) ) {
                throw new ArgumentException(string.Format("parameters doesn't contain \"{0}\"", nameTargetRole), "parameters");
            }

            // Recognised keys are cast and stored without copying, and a value of the wrong type
            // throws InvalidCastException. Unrecognised keys do not stop the loop; each is
            // reported through errors.
            foreach ( string parameter in parameters.Keys ) {
                if ( parameter == nameRobotIds ) {
                    robotIds = (List<string>)parameters[parameter];
                } else if ( parameter == nameVisible ) {
                    visible = (bool)parameters[parameter];
                } else if ( parameter == nameTargetRole ) {
                    targetRoleGuids = (List<Guid>)parameters[parameter];
                } else {
                    errors.Add(string.Format("{0}.SetParameters was passed an unknown parameter \"{1}\"",
                                             GetType().Name, parameter));
                }
            }
        }

        #endregion

        #region Equals and GetHashCode

        /// <summary>
        /// Lists are compared with object.Equals, which for List is reference identity. Two effects
        /// with equal contents in separate lists are therefore not equal.
        /// </summary>
        public bool Equals(ChangeRobotVisibilityEffect obj) {
            if ( ReferenceEquals(null, obj) ) return false;
            if ( ReferenceEquals(this, obj) ) return true;
            return base.Equals(obj) && Equals(obj.robotIds, robotIds) && obj.visible.Equals(visible) &&
                   Equals(obj.targetRoleGuids, targetRoleGuids);
        }

        /// <summary>
        /// An object of another type becomes null through "as", which the typed overload turns into
        /// false.
        /// </summary>
        public override bool Equals(object obj) {
            if ( ReferenceEquals(null, obj) ) return false;
            if ( ReferenceEquals(this, obj) ) return true;
            return Equals(obj as ChangeRobotVisibilityEffect);
        }

        /// <summary>
        /// Multiply-xor with 397 mixes in the base hash, then robots, flag and roles. The block is
        /// unchecked, so overflow wraps instead of throwing.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int result = base.GetHashCode();
                result = (result * 397) ^ (robotIds != null ? robotIds.GetHashCode() : 0);
                result = (result * 397) ^ visible.GetHashCode();
                result = (result * 397) ^ (targetRoleGuids != null ? targetRoleGuids.GetHashCode() : 0);
                return result;
            }
        }
        #endregion

        /// <summary>
        /// The getter joins all IDs, for example ["A","B"] gives "A, B".
        /// </summary>
        public string RobotId {
            get {
                return string.Join(", ", robotIds.ToArray());
            }
            set {
                // Setting adds the ID only if it is new and non-null; it never replaces the list.
                // For example, setting "B" on ["A"] gives ["A","B"], and setting "A" again changes
                // nothing.
                if ( value != null && !robotIds.Contains(value) ) {
                    robotIds.Add(value);
                }
            }
        }

        #region IHasGuid Members

        /// <summary>
        /// Role GUIDs are rewritten in place after the base class applies its own substitution, so
        /// target roles follow a remapped scenario.
        /// </summary>
        public override void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor) {
            base.ApplyGuidSubstitution(guidSubstitutor);
            for ( int i = 0; i < targetRoleGuids.Count; i++ ) {
                targetRoleGuids[i] = guidSubstitutor.GetSubstitution(targetRoleGuids[i]);
            }
        }
        #endregion
    }
}
