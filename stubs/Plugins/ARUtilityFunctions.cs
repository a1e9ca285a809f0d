// Stand-in for ARToolKit for Unity's ARUtilityFunctions: position and rotation out of a transformation matrix. Not ARToolKit's code.
using UnityEngine;

public static class ARUtilityFunctions
{
	// The translation column.
	public static Vector3 PositionFromMatrix(Matrix4x4 m) { return new Vector3(m.m03, m.m13, m.m23); }

	// The rotation whose Z and Y axes are the matrix's third and second columns (scale ignored).
	public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
	{
		return Quaternion.LookRotation(new Vector3(m.m02, m.m12, m.m22), new Vector3(m.m01, m.m11, m.m21));
	}
}
