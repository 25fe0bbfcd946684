/*
 * Builds a mesh of small flat splash quads scattered over a square area, for the RainsplashBox
 * children to share. The mesh is generated on the first request and cached on this component.
 */
using UnityEngine;

/// <summary>
/// 雨滴溅射区域：子物体RainsplashBox共用预生成的网格
/// </summary>
public class RainsplashManager : MonoBehaviour
{
    private const int SPLASH_COUNT = 64;
    private const float SPLASH_SIZE = 0.1f;

    public float areaSize = 10f;
    public float areaHeight = 5f;

    private Mesh mPreGennedMesh;

    /// <summary>
    /// 第一次调用时生成：SPLASH_COUNT个小四边形随机分布在areaSize × areaSize、高度0的区域内
    /// </summary>
    public Mesh GetPreGennedMesh()
    {
        // After the first call the cached mesh is returned, so later changes to areaSize do not
        // affect it.
        if (mPreGennedMesh != null)
        {
            return mPreGennedMesh;
        }
        Vector3[] vertices = new Vector3[SPLASH_COUNT * 4];
        Vector2[] uvs = new Vector2[SPLASH_COUNT * 4];
        int[] triangles = new int[SPLASH_COUNT * 6];
        float half = areaSize * 0.5f;
        for (int i = 0; i < SPLASH_COUNT; i++)
        {
            // With the default areaSize of 10, half is 5, so each quad centre falls in [-5, 5] on
            // both x and z.
            float x = Random.Range(-half, half);
            float z = Random.Range(-half, half);
            int v = i * 4;
            // Each quad extends SPLASH_SIZE each way from its centre, making it 0.2 wide, so quads
            // near the border can stick out past the area.
            vertices[v] = new Vector3(x - SPLASH_SIZE, 0, z - SPLASH_SIZE);
            vertices[v + 1] = new Vector3(x + SPLASH_SIZE, 0, z - SPLASH_SIZE);
            vertices[v + 2] = new Vector3(x + SPLASH_SIZE, 0, z + SPLASH_SIZE);
            vertices[v + 3] = new Vector3(x - SPLASH_SIZE, 0, z + SPLASH_SIZE);
            uvs[v] = new Vector2(0, 0);
            uvs[v + 1] = new Vector2(1, 0);
            uvs[v + 2] = new Vector2(1, 1);
            uvs[v + 3] = new Vector2(0, 1);
            int t = i * 6;
            // The two triangles (v, v+2, v+1) and (v, v+3, v+2) split each quad along the diagonal
            // from corner v to corner v+2.
            triangles[t] = v;
            triangles[t + 1] = v + 2;
            triangles[t + 2] = v + 1;
            triangles[t + 3] = v;
            triangles[t + 4] = v + 3;
            triangles[t + 5] = v + 2;
        }
        mPreGennedMesh = new Mesh();
        mPreGennedMesh.vertices = vertices;
        mPreGennedMesh.uv = uvs;
        mPreGennedMesh.triangles = triangles;
        return mPreGennedMesh;
    }
}
