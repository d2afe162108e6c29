using UnityEngine;

	public class LightPos : MonoBehaviour
	{
		void Start ()
        {
	
		}

	    // Update is called once per frame
	    void Update ()
	    {
            // Global, so every shader reading _LightPos sees this. With several instances, the
            // last Update wins.
            Shader.SetGlobalVector("_LightPos", transform.position);
	    }
}
