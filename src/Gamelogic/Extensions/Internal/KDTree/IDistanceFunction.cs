/*
 * Abstracts a 2D distance between two points, and from a point to a min/max rectangle.
 */
using UnityEngine;

namespace Gamelogic.Extensions.Internal.KDTree
{
	public interface IDistanceFunction
	{
		float Distance(Vector2 p1, Vector2 p2);
		float DistanceToRectangle(Vector2 point, Vector2 min, Vector2 max);
	}
}
