/*
 * Reverses the order of the mesh's triangle index list at start, flipping which way every face
 * points.
 */
using UnityEngine;
using System.Linq;
public class FlipTriangles : MonoBehaviour {


    private void Start()
    {
        Mesh m = GetComponent<MeshFilter>().mesh;
        // Reversing the whole index array turns each triangle's winding from a,b,c into c,b,a, so
        // every face flips. Mesh.mesh gives this object its own copy, so shared meshes on other
        // objects stay as they were.
        m.triangles = m.triangles.Reverse().ToArray();
    
    }
}
