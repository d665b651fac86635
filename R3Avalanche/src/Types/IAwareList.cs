/*
 * A generic IList that raises OnListChanged and offers ResetItem for signalling a change to a
 * single item.
 */
using System.Collections.Generic;
using System.Collections;

namespace R3.Avalanche.Types
{
    #region Interface defintions.

    public interface IAwareList<T> : System.Collections.Generic.IList<T>
	{
		event ChangeEventHandler<T> OnListChanged;
        void ResetItem(T item);
	}

    #endregion
    
}
