/*
 * A migration whose Up and Down do nothing. Its private helpers load every db_scenario row through
 * an NHibernate session built on the given connection and apply one action per row inside a single
 * session transaction. applyUpdate appends a marker suffix to a scenario name, and reverseUpdate
 * strips it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NHibernate;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Database.NH.Migrations
{
    public class TestCreateAndDropTableMigration : DatabaseMigration
    {
        public override void Up()
        {
        }

        public override void Down()
        {
        }

        private void updateScenarios(IDbConnection databaseConnection, IDbTransaction dbTransaction)
        {
            updateScenariosWithAction(databaseConnection, dbTransaction, applyUpdate);
        }

        private void rollbackScenarios(IDbConnection databaseConnection, IDbTransaction dbTransaction)
        {
            updateScenariosWithAction(databaseConnection, dbTransaction, reverseUpdate);
        }

        /// <summary>
        /// The full scenario list is read before the transaction begins. Each row is then passed to
        /// the action, and all changes are committed together.
        /// </summary>
        private void updateScenariosWithAction(IDbConnection databaseConnection, IDbTransaction dbTransaction, Action<ISession, db_scenario> scenarioUpdateAction)
        {
            using (var databaseSession = GetNHibernateSession(databaseConnection))
            {
                var scenarios = databaseSession.CreateCriteria<db_scenario>().List<db_scenario>();

                using (var transaction = databaseSession.BeginTransaction())
                {
                    foreach (var scenario in scenarios)
                    {
                        scenarioUpdateAction(databaseSession, scenario);
                    }

                    try
                    {
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Replace removes every occurrence, not only the trailing one. For example,
        /// "a!!!xxxb!!!xxx" becomes "ab".
        /// </summary>
        private void reverseUpdate(ISession databaseSession, db_scenario scenario)
        {
            if (scenario.name.EndsWith("!!!xxx"))
            {
                scenario.name = scenario.name.Replace("!!!xxx", "");
                databaseSession.SaveOrUpdate(scenario);
            }
        }

        /// <summary>
        /// The EndsWith guard keeps repeated runs from stacking the suffix. "Alpha" becomes
        /// "Alpha!!!xxx", and a second pass leaves it unchanged.
        /// </summary>
        private void applyUpdate(ISession databaseSession, db_scenario scenario)
        {
            if (!scenario.name.EndsWith("!!!xxx"))
            {
                scenario.name = scenario.name + "!!!xxx";
                databaseSession.SaveOrUpdate(scenario);
            }
        }
    }
}
