/*
 * Plain callback that takes no parameters and returns nothing.
 */
namespace R3.Avalanche.Types
{
	public delegate void NoArgsDelegate();
}
