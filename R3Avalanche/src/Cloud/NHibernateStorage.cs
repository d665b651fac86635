/*
 * Holds an NHibernate session factory and exposes it as an ICloudStorage implementation.
 */
using NHibernate;

namespace R3.Avalanche.Cloud {
    class NHibernateStorage : ICloudStorage {
        private ISessionFactory sessionFactory;

        public NHibernateStorage(ISessionFactory sessionFactory) {
            this.sessionFactory = sessionFactory;
        }

        public NHibernate.ISessionFactory SessionFactory {
            get {
                return this.sessionFactory;
            }
        }

    }
}
