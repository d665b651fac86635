/*
 * Maps a point to a screen index, and a screen index to its bounds.
 */
using System.Drawing;

namespace R3.Avalanche.Types
{
	public interface IScreenBoundProvider
	{
    int GetScreenIndex(Point point);
    Rectangle GetScreenBounds(int screen_index);
  }
}
