/*
 * Contract for values that produce and apply their own byte diffs, using a supplied diff group and
 * serializer group.
 */
namespace ObjectSynchronization
{
    public interface IDiffValueType
    {
        bool GenerateDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, object toValue, out byte[] result);
        object ApplyDiff(IDiffGeneratorGroup diffGenerator, CustomSerializerGroup customSerializerGroup, byte[] diff);
    }
}
