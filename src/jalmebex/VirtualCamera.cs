using UnityEngine;

namespace jalmebex
{
    /// <summary>
    /// ExecuteInEditMode makes Start and Update also run in the editor, not only in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class VirtualCamera : MonoBehaviour
    {

        BezierSpline spline;

        GameObject cam;
        // Use this for initialization
        void Start()
        {
          

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
