/*
 * Builds a flat rectangle of XSize by YSize, centred on the object's origin, in the XY plane or in
 * the XZ plane for ZX. It assigns the mesh to the MeshFilter in Awake, which runs in edit mode
 * too. Per-edge texture shifts move the UV corners.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
[AddComponentMenu("Lightless/Simple Plane")]
[RequireComponent(typeof(MeshRenderer))]
public class SimplePlane : MonoBehaviour
{
	[Serializable]
	public class Shifts
	{
		public float leftShift;
		public float rightShift;
		public float topShift;
		public float bottomShift;
	}

	public enum Finding
	{
		XY,
		ZX,
	}

	public float XSize;
	public float YSize;
	public Finding Orientation;
	public Shifts textureShifts;
	public bool needNormals;

	private void Awake()
	{
		GetComponent<MeshFilter>().mesh = CreateMesh();
	}

	private Mesh CreateMesh()
	{
		Vector2 size = new Vector2(XSize, YSize);
		var uv = Rect.MinMaxRect(0, 0, 1, 1);
		// The centre is half the size. For ZX it is moved into the Z component so that it matches
		// the vertex layout.
		Vector3 center = Vector2.Scale(new Vector2(0.5f, 0.5f), size);
		Vector3[] vertices;
		if (Orientation == Finding.XY)
		{
			vertices = new[] { new Vector3(0,0,0), new Vector3(0,size.y,0), new Vector3(size.x,size.y,0), new Vector3(size.x,0,0) };
		}
		else
		{
			vertices = new[] { new Vector3(0,0,0), new Vector3(0,0,size.y), new Vector3(size.x,0,size.y), new Vector3(size.x,0,0) };
			center.Set(center.x, 0, center.y);
		}
		for(int i=0;i<vertices.Length;i++)
			vertices[i] -= center;

		// The UVs follow the vertex order: bottom-left, top-left, top-right, bottom-right. For
		// example, a leftShift of 0.1 gives the left edge a U of -0.1, pulling the texture
		// sideways.
		Vector2[] uvs = new[] { new Vector2(uv.xMin - textureShifts.leftShift, 1 - uv.yMax - textureShifts.bottomShift), new Vector2(uv.xMin - textureShifts.leftShift, 1 - uv.yMin - textureShifts.topShift), new Vector2(uv.xMax - textureShifts.rightShift, 1 - uv.yMin - textureShifts.topShift), new Vector2(uv.xMax - textureShifts.rightShift, 1 - uv.yMax - textureShifts.bottomShift) };
		// The two triangles 0-1-2 and 0-2-3 together cover the quad.
		int[] triangles = new[] { 0,1,2,0,2,3 };
		var mesh = new Mesh { vertices = vertices, uv = uvs, triangles = triangles };
		if (needNormals)
			mesh.RecalculateNormals();
		return mesh;
	}
}
