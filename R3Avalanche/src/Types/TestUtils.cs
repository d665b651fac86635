using System;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Helpers for the test models.
    /// </summary>
    public static class TestUtils
    {
        /// <summary>
        /// A readable Guid for tests: all zero but the last byte. For example, 5 gives
        /// 00000000-0000-0000-0000-000000000005.
        /// </summary>
        public static Guid TinyGuid(byte id)
        {
            byte[] bytes = new byte[16];
            bytes[15] = id;
            return new Guid(bytes);
        }
    }
}
