using System;

using UnityEngine;

/// <summary>
/// The quads of one node, four vertices each, handed to a mesh when they change.
/// </summary>
public class FRenderLayerSpriteAtlas
{
	public Vector3[] vertices = new Vector3[0];
	public Vector2[] uvs = new Vector2[0];
	public Color[] colors = new Color[0];
	public Vector4[] colors2 = new Vector4[0];

	protected Mesh mMesh = new Mesh ();

	public void SetQuadCount (int quadCount)
	{
		int vertexCount = quadCount * 4;
		if (vertices.Length == vertexCount) return;
		Array.Resize (ref vertices, vertexCount);
		Array.Resize (ref uvs, vertexCount);
		Array.Resize (ref colors, vertexCount);
		Array.Resize (ref colors2, vertexCount);
	}

	public void HandleVertsChange ()
	{
		mMesh.vertices = vertices;
		mMesh.uv = uvs;
		mMesh.colors = colors;
		mMesh.tangents = colors2;
	}
}
