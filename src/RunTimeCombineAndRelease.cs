/*
 * Component that combines the meshes of the SimpleMeshCombine on its own object shortly after
 * start, then later re-enables the source renderers and destroys the combined object.
 */
using UnityEngine;

public class RunTimeCombineAndRelease : MonoBehaviour {


    public SimpleMeshCombine simpleMeshCombine;
    public float combineTime = 0.5f;
    public float releaseTime = 2.0f;

    public void Awake()
    {
        simpleMeshCombine = GetComponent<SimpleMeshCombine>();
    }

    // Use this for initialization
    public void Start () {


        if (simpleMeshCombine == null)
        {
            return;
        }

        // Both delays count from Start; with the defaults the combine runs at 0.5 s and the
        // release at 2 s.
        Invoke("Combine", combineTime);
        Invoke("Release", releaseTime);
    }
	
	public void Combine () {
        simpleMeshCombine.CombineMeshes();
    }

    public void Release()
    {
        simpleMeshCombine.EnableRenderers(true);
        if (simpleMeshCombine.combined == null)
        {
            return;
        }
        Destroy(simpleMeshCombine.combined);
        simpleMeshCombine.combinedGameOjects = null;
    }
}
