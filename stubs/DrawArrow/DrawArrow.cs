// Stand-in for the DrawArrow gizmo helper (global namespace, as its caller uses it; draws nothing).
using UnityEngine;

public static class DrawArrow
{
	public static void ForGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength, float arrowHeadAngle)
	{
	}
}
