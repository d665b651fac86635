/*
 * Keeps the company-wide configuration, competency options and marking label presets, as a single
 * NHibernate row whose arrays are stored as comma-separated strings. Reads return an empty
 * CompanyConfig when no row exists. Updates replace the row by deleting and then inserting inside
 * one transaction.
 */
using NHibernate;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Store.NH
{
    public class CompanyConfigStore : ICompanyConfigStore, IAvailabilityTestable
    {
        private ISessionFactory sessionFactory;
		
        public CompanyConfigStore(ISessionFactory sessionFactory)
		{
			this.sessionFactory = sessionFactory;
		}

		public void TestAvailability()
		{
		}

        #region ICompanyConfigStore Members

        public CompanyConfig GetCompanyConfig()
        {
			using (ISession session = sessionFactory.OpenSession())
			{
				using (session.BeginTransaction())
				{
					// UniqueResult expects at most one row. UpdateCompanyConfig keeps it that way
					// by always deleting before it saves.
					db_companyconfig dbconfig = session.CreateCriteria<db_companyconfig>().UniqueResult<db_companyconfig>();
					var result = new CompanyConfig();

					// With no stored row, both arrays keep whatever defaults CompanyConfig gives
					// them.
					if (dbconfig != null)
					{
						result.CompetencyOptions = Utilities.CommaSeparatedStringToStringArray(dbconfig.competencyoptions);
						result.MarkingLabelPresets = Utilities.CommaSeparatedStringToStringArray(dbconfig.markinglabelpresets);	
					}

					return result;
				}
			}
        }

        public void UpdateCompanyConfig(CompanyConfig config)
        {
			using (ISession session = sessionFactory.OpenSession())
			{
				using (var trans = session.BeginTransaction())
				{
					// The delete and the save share one transaction, so if Save or Commit fails
					// the old row is not lost.
					deleteAllConfigs(session);
					
                    db_companyconfig dbconfig = new db_companyconfig();
					dbconfig.competencyoptions = Utilities.StringArrayToCommaSeparatedString(config.CompetencyOptions);
					dbconfig.markinglabelpresets = Utilities.StringArrayToCommaSeparatedString(config.MarkingLabelPresets); 
					session.Save(dbconfig);

					trans.Commit();
				}
			}
        }
		
		private void deleteAllConfigs(NHibernate.ISession session)
		{
			db_companyconfig existing = session.CreateCriteria<db_companyconfig>().UniqueResult<db_companyconfig>();
			if (existing != null)
			{
				session.Delete(existing);
			}
		}

        #endregion
    }
}
