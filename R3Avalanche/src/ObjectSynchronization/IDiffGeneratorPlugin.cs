/*
 * Contract for a single diff generator that holds a settable reference to its owning group.
 */
namespace ObjectSynchronization
{
    public interface IDiffGeneratorPlugin
    {
        IDiffGeneratorGroup DiffGeneratorGroup { get; set; }
        bool GenerateDiff(object from, object to, out byte[] diffResult);
        bool ApplyDiff(object obj, byte[] diff, out object result);
    }
}
