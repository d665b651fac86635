/*
 * Contract for a registry of diff plugins that produces and applies byte-array diffs between
 * objects.
 */
namespace ObjectSynchronization
{
    public interface IDiffGeneratorGroup
    {
        void RegisterDiffGenerator(IDiffGeneratorPlugin diffGenerator);
        bool GenerateDiff(object from, object to, out byte[] diffResult);
        object ApplyDiff(object obj, byte[] diff);
    }
}
