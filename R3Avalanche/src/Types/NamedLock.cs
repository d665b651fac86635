/*
 * Holds a settable name in its own object, so each instance is a distinct reference even when the
 * names match.
 */
namespace R3.Avalanche.Types
{
    public class NamedLock
    {
        public NamedLock(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }
}
