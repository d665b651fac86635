/*
 * Pairs a minimum and a maximum int, both fixed by the constructor and never compared.
 */
namespace R3.Avalanche.Types
{
    public struct IntRange
    {
        public readonly int MinValue;
        public readonly int MaxValue;

        public IntRange( int minValue, int maxValue )
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }
}
