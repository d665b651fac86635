/*
 * Holds a list id, a nesting level and a ListStyle, all set once in the constructor and exposed
 * only through read-only properties, so a pointer cannot be retargeted after it is created.
 */
namespace R3.Avalanche.Client.Reporting.Word2007Export
{
    public class ListPointerObject
    {
        private ListStyle listStyle;
        private int listId;
        private int listLevel;

        public ListPointerObject(int listId, int listLevel, ListStyle listStyle)
        {
            this.listId = listId;
            this.listStyle = listStyle;
            this.listLevel = listLevel;
        }

        public int ListId
        {
            get { return this.listId; }
        }

        public int ListLevel
        {
            get { return this.listLevel; }
        }

        public ListStyle ListStyle
        {
            get { return this.listStyle; }
        }
    }
}
