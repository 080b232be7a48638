using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using UnityEngine;

/// <summary>
/// Builds strip meshes along a path: a row of vertices across the strip at each path point, the triangles between
/// the rows, and UVs that run along the path's length so that strips laid end to end tile without a seam.
/// </summary>
public static class MeshFactory
{
    private const int DEFAULT_VERTICES_WIDE = 2;

    /// <summary>
    /// A mesh to build later: its name, material and geometry.
    /// </summary>
    public struct sMeshData
    {
        public string Name;
        public Material Material;
        public Vector3[] Vertices;
        public int[] Triangles;
        public Vector2[] UVs;
    }

    #region Vertices and Triangles

    /// <summary>
    /// The vertices of a strip along the path's local points: at each point, a row of <paramref name="wide"/>
    /// vertices evenly spaced from firstOffset to lastOffset across the path (positive to its right). Vertex
    /// [point * wide + column]. With relativeToStart the strip is moved so that the path's first point is the origin.
    /// </summary>
    public static Vector3[] GetMeshVertices(PathPoints path, float firstOffset, float lastOffset, bool relativeToStart, int wide = DEFAULT_VERTICES_WIDE)
    {
        int pointCount = path.LocalPoints.Count;
        Vector3[] vertices = new Vector3[pointCount * wide];
        Vector2 origin = relativeToStart && pointCount > 0 ? path.LocalPoints[0] : Vector2.zero;

        for (int column = 0; column < wide; ++column)
        {
            float offset = wide > 1 ? Mathf.Lerp(firstOffset, lastOffset, (float)column / (wide - 1)) : firstOffset;
            List<Vector2> points = path.GetLocalOffsetPath(offset).LocalPoints;

            for (int i = 0; i < pointCount; ++i)
            {
                vertices[i * wide + column] = points[i] - origin;
            }
        }

        return vertices;
    }

    /// <summary>
    /// The triangles between consecutive rows of a strip laid out as <see cref="GetMeshVertices"/> does: two
    /// clockwise triangles (as seen by the camera) per quad.
    /// </summary>
    public static int[] GetTriangles(int pointCount, int verticesPerPoint)
    {
        if (pointCount < 2 || verticesPerPoint < 2)
        {
            return new int[0];
        }

        int[] triangles = new int[(pointCount - 1) * (verticesPerPoint - 1) * 6];
        int index = 0;

        for (int i = 0; i < pointCount - 1; ++i)
        {
            for (int column = 0; column < verticesPerPoint - 1; ++column)
            {
                int bottomLeft = i * verticesPerPoint + column;
                int bottomRight = bottomLeft + 1;
                int topLeft = bottomLeft + verticesPerPoint;
                int topRight = topLeft + 1;

                triangles[index++] = bottomLeft;
                triangles[index++] = topLeft;
                triangles[index++] = bottomRight;

                triangles[index++] = bottomRight;
                triangles[index++] = topLeft;
                triangles[index++] = topRight;
            }
        }

        return triangles;
    }

    #endregion

    #region UVs

    /// <summary>
    /// The UVs of a strip along the path (vertex layout of <see cref="GetMeshVertices"/>). U runs 0 to 1 across the
    /// strip (1 to 0 with flipU); V is the distance along the path, from startDistance, in texture lengths, so the
    /// next strip continues where this one ends. With stretch the texture spans the whole path once; with mirror
    /// every other texture length runs backwards; swapAxis exchanges U and V.
    /// </summary>
    public static Vector2[] GetMeshUVs(PathPoints path, float textureLength, float startDistance, bool flipU, bool stretch, bool mirror, int wide = DEFAULT_VERTICES_WIDE, bool swapAxis = false)
    {
        List<Vector2> points = path.LocalPoints;
        Vector2[] uvs = new Vector2[points.Count * wide];
        float distance = 0.0f;

        for (int i = 0; i < points.Count; ++i)
        {
            if (i > 0)
            {
                distance += Vector2.Distance(points[i - 1], points[i]);
            }

            float v = stretch ? (path.Length > 0.0f ? distance / path.Length : 0.0f) : (startDistance + distance) / textureLength;

            if (mirror)
            {
                v = Mathf.PingPong(v, 1.0f);
            }

            for (int column = 0; column < wide; ++column)
            {
                float u = wide > 1 ? (float)column / (wide - 1) : 0.0f;

                if (flipU)
                {
                    u = 1.0f - u;
                }

                uvs[i * wide + column] = swapAxis ? new Vector2(v, u) : new Vector2(u, v);
            }
        }

        return uvs;
    }

    /// <summary>
    /// World-space UVs: each vertex's world position (through the transform) divided by the world size of one tile.
    /// </summary>
    public static Vector2[] GetMeshUVs(Vector3[] vertices, Vector2 worldTiling, Transform transform)
    {
        Vector2[] uvs = new Vector2[vertices.Length];

        for (int i = 0; i < vertices.Length; ++i)
        {
            Vector3 world = transform.TransformPoint(vertices[i]);
            uvs[i] = new Vector2(world.x / worldTiling.x, world.y / worldTiling.y);
        }

        return uvs;
    }

    /// <summary>
    /// World-space UVs into the given array (resized to the vertex count): the tile is textureSize pixels of
    /// unitsPerPixel world units each, so a quad that moves or stretches keeps the texture fixed in the world.
    /// </summary>
    public static void GetMeshUVs(ref Vector2[] uvs, Vector3[] vertices, Vector2 textureSize, Transform parent, float unitsPerPixel)
    {
        if (uvs == null || uvs.Length != vertices.Length)
        {
            uvs = new Vector2[vertices.Length];
        }

        Vector2 tileSize = textureSize * unitsPerPixel;

        for (int i = 0; i < vertices.Length; ++i)
        {
            Vector3 world = parent.TransformPoint(vertices[i]);
            uvs[i] = new Vector2(world.x / tileSize.x, world.y / tileSize.y);
        }
    }

    #endregion

    /// <summary>
    /// Puts the mesh data into the filter's own mesh.
    /// </summary>
    public static void ApplyMesh(MeshFilter meshFilter, sMeshData meshData)
    {
        Mesh mesh = meshFilter.mesh;
        mesh.Clear();
        mesh.name = meshData.Name;
        mesh.vertices = meshData.Vertices;
        mesh.triangles = meshData.Triangles;
        mesh.uv = meshData.UVs;
        mesh.RecalculateBounds();
    }
}
