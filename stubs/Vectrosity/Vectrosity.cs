// Stand-in for the Vectrosity vector-line library (global namespace, as the scripts use it).
// A renderer, so nothing is drawn: each draw records the points it would draw.
using UnityEngine;

public class VectorLine
{
	public string name;
	public Vector3[] points;
	public Color[] colors;
	public float[] widths;
	public float width;
	// The points of the last draw.
	public Vector3[] drawn = new Vector3[0];

	public VectorLine(string name, Vector3[] points, Color[] colors, Material material, float width)
	{
		this.name = name;
		this.points = points;
		this.colors = colors;
		this.width = width;
	}
}

public class VectorPoints : VectorLine
{
	public VectorPoints(string name, Vector3[] points, Color[] colors, Material material, float width) : base(name, points, colors, material, width) { }
}

public static class Vector
{
	public static Camera SetCamera(CameraClearFlags clearFlags)
	{
		Camera cam = new GameObject("VectorCam").AddComponent<Camera>();
		cam.clearFlags = clearFlags;
		return cam;
	}

	public static void SetWidths(VectorLine line, float[] widths) { line.widths = widths; }
	public static void DrawPoints(VectorPoints points) { points.drawn = (Vector3[])points.points.Clone(); }
	public static void DrawLine3D(VectorLine line) { line.drawn = (Vector3[])line.points.Clone(); }
	public static void DestroyLine(ref VectorPoints points) { points = null; }
	public static void ZeroPointsInLine(VectorLine line) { System.Array.Clear(line.points, 0, line.points.Length); }
}
