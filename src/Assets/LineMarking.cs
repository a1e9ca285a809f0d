/*
 * Builds a flat ribbon mesh of Width along the Points polyline in the object's local space.
 * ExecuteInEditMode lets Start run in the editor too; it ensures a MeshFilter, MeshRenderer and
 * mesh exist, then Generate replaces the mesh contents. Each segment gets its own quad, and
 * consecutive segments are joined by an extra quad across the bend.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Automated script that generates a flat mesh of a line marking.
/// Mesh can be placed on a road.
/// </summary>
[ExecuteInEditMode]
public class LineMarking : MonoBehaviour {
    public Vector3[] Points;
    public float Width = 0.2f;
    public Vector3 EndFacing = new Vector3(1, 0, 0);
    private MeshFilter Flt;
    private MeshRenderer MR;
    private Mesh M;
    private LinearTimer Tmr;

    // Use this for initialization
    void Start () {
        Flt = GetComponent<MeshFilter>();
        if (Flt == null) {
            Flt = gameObject.AddComponent<MeshFilter>();
        }
        MR = GetComponent<MeshRenderer>();
        if (MR == null) {
            MR = gameObject.AddComponent<MeshRenderer>();
        }

        M = Flt.sharedMesh;
        if (M == null) {
            M = new Mesh();
            M.name = "Generated Line Marking Mesh";
            Flt.sharedMesh = M;
        }
        Generate();
    }

    /// <summary>
    /// Needs at least two points; otherwise the mesh is left as it was.
    /// </summary>
    void Generate () {
        if (Points == null) {
            return;
        }
        if (Points.Length <= 1) {
            return;
        }

        float HalfWidth = Width/2;
        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tris = new List<int>();

        Vector3 Up = new Vector3(0, 1, 0);
        float percent = 0;
        Matrix4x4 Mat = Matrix4x4.identity;
        for (int i = 1; i < Points.Length; i++) {
            Vector3 Dir = Points[i] - Points[i - 1];
            Vector3 NormalDir = Dir;
            NormalDir.Normalize();
            Mat = Matrix4x4.identity;
            // Segment frame: origin at the start point, z along the segment, world up as the up
            // hint, so ±HalfWidth on x spans the width.
            Mat *= Matrix4x4.TRS(Points[i - 1], Quaternion.LookRotation(NormalDir, Up), new Vector3(1,1,1));

            verts.Add(Mat.MultiplyPoint(new Vector3(-HalfWidth, 0, 0)));
            // u runs 0 to 1 across the width; v is distance along the line, so a texture repeats
            // once per unit of length.
            uvs.Add(new Vector2(0, percent));
            verts.Add(Mat.MultiplyPoint(new Vector3(HalfWidth, 0, 0)));
            uvs.Add(new Vector2(1, percent));

            // From the second segment on, the last four vertices are the previous end pair and
            // this start pair, both at Points[i-1]; the same two triangles bridge the bend.
            if (i > 1) {
                tris.Add((verts.Count - 3));
                tris.Add((verts.Count - 4));
                tris.Add((verts.Count - 1));
                tris.Add((verts.Count - 2));
                tris.Add((verts.Count - 1));
                tris.Add((verts.Count - 4));
            }

            percent += Dir.magnitude;
            // Moving the frame forward by the segment length puts the end pair at Points[i].
            Mat *= Matrix4x4.TRS(new Vector3(0, 0, Dir.magnitude), Quaternion.identity, new Vector3(1, 1, 1));
            verts.Add(Mat.MultiplyPoint(new Vector3(-HalfWidth, 0, 0)));
            uvs.Add(new Vector2(0, percent));
            verts.Add(Mat.MultiplyPoint(new Vector3(HalfWidth, 0, 0)));
            uvs.Add(new Vector2(1, percent));

            // The last four vertices are start-left, start-right, end-left, end-right, and these
            // two triangles cover that quad.
            tris.Add((verts.Count - 3));
            tris.Add((verts.Count - 4));
            tris.Add((verts.Count - 1));
            tris.Add((verts.Count - 2));
            tris.Add((verts.Count - 1));
            tris.Add((verts.Count - 4));
        }
        // Clearing first keeps old triangle indices from referring past the new vertex array.
        M.Clear();
        M.vertices = verts.ToArray();
        M.uv = uvs.ToArray();
        M.SetTriangles(tris.ToArray(), 0);
        M.RecalculateNormals();
    }

    void Update () {
    }
}
