using NHibernate;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Utils
{
    public static class DBUtils
    {
        /// <summary>
        /// A session factory for an Avalanche database, with every db_* mapping; the tables and columns
        /// that the mappings name and the database lacks are created, so an empty database can take a copy.
        /// </summary>
        public static ISessionFactory CreateSessionFactory(IDatabaseConfigurationInfo dbConfiguration)
        {
            return NHibernateUtils.CreateSessionFactory(dbConfiguration, true, typeof(db_scenarioMap).Assembly);
        }
    }
}
