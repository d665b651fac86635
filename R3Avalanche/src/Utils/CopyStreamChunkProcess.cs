/*
 * Callback given a buffer and a readCount for each copied chunk.
 */
namespace R3.Avalanche.Utils
{
    public delegate void CopyStreamChunkProcess(byte[] buffer, int readCount);
}
