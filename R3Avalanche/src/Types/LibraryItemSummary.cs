/*
 * Pairs a library item with the id, name, category and description stored alongside it. Category
 * and description come from the item itself, via GetCategory(null) and
 * CategorizableItemFullDescription, whenever an item is supplied or set, so they track the item.
 * The four-value constructor instead takes them verbatim and leaves the item null. The
 * name-and-item constructor sets the id to -1.
 */
using System;

namespace R3.Avalanche.Types {

	// A summary of an item to ensure we persist the properties in the database in <b>addition</b> to the serialized object in the database

    [Serializable]
    public class LibraryItemSummary {
		private int		libraryItemId;
		private string	name;				// <summary>Name of the item</summary>
        private string  category;			// <summary>Category of the item</summary>
        private string  description;			// <summary>Description for this item</summary>
		private ILibraryStorableItem item; // Item must implement this interface before it can be stored in the library
		 
		#region Constructors

        /// <summary>
        /// Requires a non-null item, since its category and description are read immediately.
        /// </summary>
        public LibraryItemSummary(string name, ILibraryStorableItem item) {
            this.libraryItemId = -1;
            this.name = name;

            category = item.GetCategory(null);
            description = item.CategorizableItemFullDescription;

            this.item = item;
        }

        public LibraryItemSummary(int libraryItemId, string name, ILibraryStorableItem item) {
            this.libraryItemId = libraryItemId;
            category = item.GetCategory(null);
            description = item.CategorizableItemFullDescription;
            this.name = name;
            this.item = item;
        }

        public LibraryItemSummary(int libraryItemId, string name, string category, string description) {
            this.libraryItemId = libraryItemId;
            this.name = name;
            this.category = category;
            this.description = description;
        }

        /// <summary>
        /// Copies another summary under a new id; the item reference is shared, not cloned.
        /// </summary>
        public LibraryItemSummary(int libraryItemId, LibraryItemSummary reference) {
            this.libraryItemId = libraryItemId;
            name = reference.name;
            category = reference.category;
            description = reference.description;
            item = reference.item;
        }

		#endregion

        public int LibraryItemId
        {
            get { return libraryItemId; }
        }

        public string Category
        {
            get { return category; }
        }

        public string Description
        {
            get { return description; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        

        public ILibraryStorableItem Item
        {
            get { return item; }        
            // Assigning an item also recomputes category and description from it, so the value
            // must not be null; the name is left unchanged.
            set
            {
                item = value;
                refreshPropertiesFromItem();
            }
        }



	    /// <summary>
	    /// Same two reads as the item constructors use; the name is never derived from the item.
	    /// </summary>
	    private void refreshPropertiesFromItem()
        {
            category = item.GetCategory(null);
            description = item.CategorizableItemFullDescription;
        }
    }
}
