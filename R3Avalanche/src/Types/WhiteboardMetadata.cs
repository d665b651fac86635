/*
 * Plain data types for the whiteboard GUI: an owner's login and display name with a value
 * comparer, plus two observable collections, for owners and for keys, that add only constructors
 * to ObservableCollection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace R3.Avalanche.Types
{
    public class WhiteboardOwnerDetails : INotifyPropertyChanged
    {
        public WhiteboardOwnerDetails(string login, string displayName)
        {
            Login = login;
            DisplayName = displayName;
        }

        /// <summary>
        /// The auto-property setters raise no PropertyChanged; only the protected helpers below
        /// raise the event.
        /// </summary>
        public string Login
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// Returns DisplayName as is, so a null display name gives a null string.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null array is ignored; otherwise each name raises its own event, in order.
        /// </summary>
        protected void RaisePropertyChanged(params string[] propertyNames)
        {
            if (propertyNames != null)
            {
                foreach (var propertyName in propertyNames)
                {
                    // This call resolves to the single-string overload rather than back to this
                    // one, because an exact non-params match is preferred.
                    RaisePropertyChanged(propertyName);
                }
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static readonly IEqualityComparer<WhiteboardOwnerDetails> Comparer = new WhiteboardOwnerDetailsEqualityComparer();

        private sealed class WhiteboardOwnerDetailsEqualityComparer : IEqualityComparer<WhiteboardOwnerDetails>
        {
            #region IEqualityComparer<WhiteboardOwnerDetails> Members

            /// <summary>
            /// Two owners are equal when they are the same instance, or when both are non-null, of
            /// the same runtime type, with ordinally equal Login and DisplayName. Null against
            /// non-null is unequal.
            /// </summary>
            public bool Equals(WhiteboardOwnerDetails x, WhiteboardOwnerDetails y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return string.Equals(x.Login, y.Login) && string.Equals(x.DisplayName, y.DisplayName);
            }

            public int GetHashCode(WhiteboardOwnerDetails obj)
            {
                unchecked
                {
                    // Hashes the same two fields that Equals compares, with null counting as 0, so
                    // equal owners hash alike.
                    return ((obj.Login != null ? obj.Login.GetHashCode() : 0) * 397) ^ (obj.DisplayName != null ? obj.DisplayName.GetHashCode() : 0);
                }
            }

            #endregion
        }


    }

    /// <summary>
    /// A cached collection of owners displayed on a whiteboard. Used only for GUI purposes.
    /// </summary>
    public class WhiteboardOwnerCollection : ObservableCollection<WhiteboardOwnerDetails>
    {
        #region ctor

        public WhiteboardOwnerCollection()
        {
        }

        public WhiteboardOwnerCollection(IEnumerable<WhiteboardOwnerDetails> collection)
            : base(collection)
        {
        }

        #endregion
    }

    /// <summary>
    /// Meant for menuing
    /// </summary>
    public class WhiteboardKeyCollection : ObservableCollection<WhiteboardKey>
    {
        #region ctor

        public WhiteboardKeyCollection()
        {
        }

        #endregion
    }
}
