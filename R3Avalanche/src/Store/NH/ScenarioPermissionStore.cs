/*
 * Reads, replaces and evaluates per-scenario permission rows through NHibernate, with each public
 * method opening and disposing its own session from the injected factory. Each row carries a
 * scenario id, either a login or a group id, and three integer values for play, edit and review.
 * Private helpers convert those values to and from the Allowed and Denied sets of
 * ScenarioPermissions. UpdatePermissionLists replaces all rows of a scenario and can set its
 * sharing flag. GetPermittedScenarioIds merges a user's and their groups' rows per scenario, keeps
 * scenarios meeting the required permissions, and removes scenarios with sharing disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Store.NH
{
    /// <summary>
    /// Holds no state besides the session factory, so calls don't share sessions or cached rows.
    /// </summary>
    public class ScenarioPermissionStore : IScenarioPermissionStore, IAvailabilityTestable
    {
        private ISessionFactory sessionFactory;

        public ScenarioPermissionStore(ISessionFactory sessionFactory) { this.sessionFactory = sessionFactory; }

        #region IAvailabilityTestable Members

        public void TestAvailability() { }

        #endregion

        #region IScenarioPermissionStore Members

        public void GetPermissionLists(int scenarioId,
                                      out Dictionary<string, ScenarioPermissions> userPermission,
                                      out Dictionary<Guid, ScenarioPermissions> groupPermission)
        {
            using (ISession session = sessionFactory.OpenSession())
            {
                getPermissionLists(session, scenarioId, out userPermission, out groupPermission);
            }
        }

        /// <summary>
        /// Runs inside the caller's session and loads every row of the scenario in one query, then
        /// splits the rows in memory.
        /// </summary>
        private void getPermissionLists(ISession session, int scenarioId,
                                      out Dictionary<string, ScenarioPermissions> userPermission,
                                      out Dictionary<Guid, ScenarioPermissions> groupPermission)
        {
            ICriteria crit = session.CreateCriteria<db_scenariopermission>();
            crit.Add(Restrictions.Eq("scenarioid", scenarioId));
            List<db_scenariopermission> dbItemList = crit.List<db_scenariopermission>().ToList();
            // A row goes to the user list when its login is non-empty and to the group list when
            // its groupid is non-empty; a row with both would land in both lists, and one with
            // neither in none.
            List<db_scenariopermission> userDbList = dbItemList.Where(p => !String.IsNullOrEmpty(p.login)).ToList();
            List<db_scenariopermission> groupDbList = dbItemList.Where(p => !String.IsNullOrEmpty(p.groupid)).ToList();

            userPermission = StructureUtils.ConvertToDictionary(userDbList,
                                                               perm => perm.login, convertDBToScenarioPermissions);
            // new Guid throws a FormatException if a stored groupid is not a parseable Guid
            // string, so one bad row fails the whole read.
            groupPermission = StructureUtils.ConvertToDictionary(groupDbList,
                                                               perm => new Guid(perm.groupid),
                                                               convertDBToScenarioPermissions);
        }
        /// <summary>
        /// A null sharingEnabled leaves the scenario's flag untouched; a null dictionary writes no
        /// rows of that kind, so passing both as null simply removes every permission of the
        /// scenario.
        /// </summary>
        public void UpdatePermissionLists(int scenarioId,
                                          Boolean? sharingEnabled,
                                          Dictionary<string, ScenarioPermissions> userPermission,
                                          Dictionary<Guid, ScenarioPermissions> groupPermission)
        {
            using (ISession session = sessionFactory.OpenSession())
            {
                // The delete, the inserts and the sharing update share one transaction; if any
                // step throws before Commit, disposing the uncommitted transaction rolls it back
                // and the old rows stay.
                using (ITransaction tran = session.BeginTransaction())
                {
                    // Delete all the previous records
                    session.CreateQuery("delete db_scenariopermission p where p.scenarioid = (:scenarioId)")
                        .SetParameter("scenarioId", scenarioId)
                        .ExecuteUpdate();

                    // Dump all the user records into the database
                    if (userPermission != null)
                    {
                        foreach (var pair in userPermission)
                        {
                            string login = pair.Key;
                            ScenarioPermissions permission = pair.Value;
                            var db_permission = new db_scenariopermission();
                            // The unused group column is written as an empty string, which keeps
                            // the IsNullOrEmpty filters in getPermissionLists sorting this row as
                            // a user row on read.
                            updateDBFromDetails(db_permission, scenarioId, login, "", permission);
                            session.SaveOrUpdate(db_permission);
                        }
                    }

                    // Dump all the group records into the database
                    if (groupPermission != null)
                    {
                        foreach (var pair in groupPermission)
                        {
                            // Guid.ToString gives the hyphenated form that new Guid parses back
                            // when the rows are read.
                            string groupid = pair.Key.ToString();
                            ScenarioPermissions permission = pair.Value;
                            var db_permission = new db_scenariopermission();
                            updateDBFromDetails(db_permission, scenarioId, "", groupid, permission);
                            session.SaveOrUpdate(db_permission);
                        }
                    }

                    if (sharingEnabled != null)
                    {
                        ICriteria crit = session.CreateCriteria<db_scenario>();
                        crit.Add(Restrictions.Eq("scenarioid", scenarioId));
                        List<db_scenario> dbItemList = crit.List<db_scenario>().ToList();

                        // Every db_scenario row with this id gets the flag, so the loop also copes
                        // with zero or several matching rows.
                        foreach (var item in dbItemList)
                        {
                            item.sharingenabled = sharingEnabled.Value;
                            session.Update(item);
                        }

                    }

                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the ids of scenarios the user may access with all of requiredPermissions,
        /// combining direct user rows with rows of each related group.
        /// </summary>
        public Set<int> GetPermittedScenarioIds(string userLogin, Set<Guid> relatedUserGroupIds, Set<ScenarioPermission> requiredPermissions)
        {
            // A null login becomes empty, which skips the user lookup, and a null group set
            // becomes empty, which skips the group loop.
            userLogin = userLogin ?? "";
            relatedUserGroupIds = relatedUserGroupIds ?? new Set<Guid>();
            using (ISession session = sessionFactory.OpenSession())
            {
                using (ITransaction tran = session.BeginTransaction())
                {
                    // The literal "admin" login returns every scenario id at once, bypassing both
                    // the permission check and the exclusion of unshared scenarios.
                    if (userLogin == "admin")
                    {
                        return getAllScenarioIds(session);
                    }

                    // Accumulates, per scenario id, the joined permissions from the user row and
                    // from each group row that names that scenario.
                    Dictionary<int, ScenarioPermissions> analysisPad = new Dictionary<int, ScenarioPermissions>();
                    if (!String.IsNullOrEmpty(userLogin))
                    {
                        ICriteria crit = session.CreateCriteria<db_scenariopermission>();
                        crit.Add(Restrictions.Eq("login", userLogin));
                        Dictionary<int, ScenarioPermissions> additionalPermission = StructureUtils.ConvertToDictionary(crit.List<db_scenariopermission>(),
                                                                                perm => perm.scenarioid,
                                                                                perm => convertDBToScenarioPermissions(perm));
                        performAnalysis(analysisPad, additionalPermission);
                    }

                    // One query runs per group id, so the cost grows with the number of related
                    // groups.
                    foreach (Guid groupId in relatedUserGroupIds)
                    {
                        ICriteria crit = session.CreateCriteria<db_scenariopermission>();
                        crit.Add(Restrictions.Eq("groupid", groupId.ToString()));
                        Dictionary<int, ScenarioPermissions> additionalPermission = StructureUtils.ConvertToDictionary(crit.List<db_scenariopermission>(),
                                                                                perm => perm.scenarioid,
                                                                                perm => convertDBToScenarioPermissions(perm));
                        performAnalysis(analysisPad, additionalPermission);
                    }

                    Set<int> returnSet = new Set<int>();
                    // Only scenarios that have at least one matching user or group row are tested;
                    // a scenario with no rows is never returned here.
                    foreach (KeyValuePair<int, ScenarioPermissions> pair in analysisPad) {
                        int scenarioId = pair.Key;
                        ScenarioPermissions permission = pair.Value;
                        
                        // Add if the combined permissions satisfy the required ones
                        if (permission.SatisfyPermission(requiredPermissions))
                        {
                            returnSet.Include(scenarioId);
                        }
                    }
                    // Exclude unshared scenarios
                    returnSet.Exclude(getAllUnsharedScenarioIds(session));
                    return returnSet;
                }
            }
        }

        /// <summary>
        /// Projects distinct scenario ids of db_scenario rows whose sharingenabled is false.
        /// </summary>
        private Set<int> getAllUnsharedScenarioIds(ISession session)
        {
            ICriteria crit = session.CreateCriteria<db_scenario>();
            crit.Add(Restrictions.Eq("sharingenabled", false));
            crit.SetProjection(
                          Projections.Distinct(
                          Projections.Property("scenarioid")));
            return new Set<int>(crit.List<int>());
        }

        /// <summary>
        /// For each scenario in additionalPermission, creates an empty entry on first sight and
        /// then folds the new permissions in with PerformPermissionJoin; scenarios absent from
        /// additionalPermission keep their current entry. For example, a user row and a group row
        /// both for scenario 5 create pad[5] once and join into it twice.
        /// </summary>
        private void performAnalysis(Dictionary<int, ScenarioPermissions> analysisPad, Dictionary<int, ScenarioPermissions> additionalPermission)
        {
            foreach (KeyValuePair<int, ScenarioPermissions> pair in additionalPermission)
            {
                int key = pair.Key;
                ScenarioPermissions value = pair.Value;
                if (!analysisPad.ContainsKey(key))
                {
                    analysisPad[key] = new ScenarioPermissions();
                }
                analysisPad[key].PerformPermissionJoin(value);
            }
        }

        /// <summary>
        /// Projects the distinct ids of all db_scenario rows, used only for the admin shortcut.
        /// </summary>
        private Set<int> getAllScenarioIds(ISession session)
        {
            ICriteria crit = session.CreateCriteria<db_scenario>();
            crit.SetProjection(
                          Projections.Distinct(
                          Projections.Property("scenarioid")));
            return new Set<int>(crit.List<int>());
        }

        #endregion

        /// <summary>
        /// Each stored integer is cast to ScenarioPermissionValue, and setPermissionValues adds the
        /// permission to the Allowed or Denied set; any other value, such as NotSet, leaves it in
        /// neither set.
        /// </summary>
        private ScenarioPermissions convertDBToScenarioPermissions(db_scenariopermission db_perm)
        {
            var scenarioPermission = new ScenarioPermissions();
            var playPermissionValue = (ScenarioPermissionValue)Convert.ToInt32(db_perm.playpermission);
            var editPermissionValue = (ScenarioPermissionValue)Convert.ToInt32(db_perm.editpermission);
            var reviewPermissionValue = (ScenarioPermissionValue)Convert.ToInt32(db_perm.reviewpermission);

            setPermissionValues(scenarioPermission, ScenarioPermission.Play, playPermissionValue);
            setPermissionValues(scenarioPermission, ScenarioPermission.Edit, editPermissionValue);
            setPermissionValues(scenarioPermission, ScenarioPermission.Review, reviewPermissionValue);

            return scenarioPermission;
        }

        /// <summary>
        /// Fills every column of a fresh row, including the scenario id, so no field of the new row
        /// is left at its default.
        /// </summary>
        private void updateDBFromDetails(db_scenariopermission db_permission, int scenarioId, string login, string groupid,
        ScenarioPermissions permissions)
        {
            db_permission.scenarioid = scenarioId;
            db_permission.login = login;
            db_permission.groupid = groupid;
            db_permission.playpermission = (int)getPermissionValues(permissions, ScenarioPermission.Play);
            db_permission.editpermission = (int)getPermissionValues(permissions, ScenarioPermission.Edit);
            db_permission.reviewpermission = (int)getPermissionValues(permissions, ScenarioPermission.Review);
        }

        /// <summary>
        /// Only Allowed and Denied change the sets; every other value falls through the switch and
        /// adds nothing.
        /// </summary>
        private static void setPermissionValues(ScenarioPermissions permission,
                                ScenarioPermission relatedPermission,
                                ScenarioPermissionValue scenarioPermissionValue)
        {
            switch (scenarioPermissionValue)
            {
                case ScenarioPermissionValue.Allowed: permission.Allowed.Include(relatedPermission); break;
                case ScenarioPermissionValue.Denied: permission.Denied.Include(relatedPermission); break;
            }
        }

        /// <summary>
        /// Denied is checked before Allowed, so a permission present in both sets is stored as
        /// Denied, and one in neither is stored as NotSet; reading these values back through
        /// setPermissionValues restores a single set membership.
        /// </summary>
        private static ScenarioPermissionValue getPermissionValues(ScenarioPermissions permissions,
                                 ScenarioPermission relatedPermission)
        {
            var scenarioPermissionValue = ScenarioPermissionValue.NotSet;
            if (permissions.Denied.Contains(relatedPermission))
            {
                scenarioPermissionValue = ScenarioPermissionValue.Denied;
            }
            else if (permissions.Allowed.Contains(relatedPermission))
            {
                scenarioPermissionValue = ScenarioPermissionValue.Allowed;
            }
            return scenarioPermissionValue;
        }
    }
}
