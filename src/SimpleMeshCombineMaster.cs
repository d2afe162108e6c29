/*
 * Component holding one setting: whether to generate lightmap UVs.
 */
using UnityEngine;

public class SimpleMeshCombineMaster : MonoBehaviour {

    public bool generateLightmapUV = false;
	
}
