/*
 * Adds a DistanceTo extension that passes both points' coordinates to
 * MathUtils.GetDistanceBetween.
 */
using R3.Avalanche.Utils;
using System.Windows;

namespace R3.Avalanche.Controls
{
	public static class PointExtensions
	{
		public static double DistanceTo( this Point point, Point other )
		{
			return MathUtils.GetDistanceBetween( point.X, point.Y, other.X, other.Y );
		}
	}
}
