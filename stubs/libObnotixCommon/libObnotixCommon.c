/* Stand-in for the native libObnotixCommon.dll, which is not shipped: the one export that
   R3.Avalanche.Utils.StructureUtils calls, comparing two byte arrays of equal length. */
#include <string.h>

int obnotix_byteArrayEquals(int inputSize, const void *array1, const void *array2)
{
    if (inputSize <= 0)
        return 1;
    return memcmp(array1, array2, (size_t)inputSize) == 0 ? 1 : 0;
}
