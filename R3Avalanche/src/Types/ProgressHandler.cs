/*
 * Reports progress as a current amount out of a total.
 */
namespace R3.Avalanche.Types
{
    public delegate void ProgressHandler(double current, double total);
}
