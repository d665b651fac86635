/*
 * Pairs an application name with a debug or release flag. Equality and hashing use both fields, so
 * two instances with the same name and flag compare equal. ToString gives text such as "[Release]
 * name".
 */
using System;

namespace R3.Avalanche.Database.NH.Utils
{
    public class BackupProduct
    {
        public string ApplicationName { get; private set; }
        public bool IsDebug { get; private set; }

        public BackupProduct(string productName, bool isDebug)
        {
            ApplicationName = productName;
            IsDebug = isDebug;
        }

        protected bool Equals(BackupProduct other)
        {
            return string.Equals(ApplicationName, other.ApplicationName) && IsDebug.Equals(other.IsDebug);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison rather than "is", so an instance of a subclass never equals a
            // base instance, even with the same fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((BackupProduct)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name contributes 0, so a null-named Release product hashes to
                // false.GetHashCode(); the multiply by 397 keeps the name's hash from simply
                // XOR-ing against the flag's.
                return ((ApplicationName != null ? ApplicationName.GetHashCode() : 0) * 397) ^ IsDebug.GetHashCode();
            }
        }

        public override string ToString()
        {
            string buildType = IsDebug ? "Debug" : "Release";
            return string.Format("[{0}] {1}", buildType, ApplicationName);
        }
    }
}
