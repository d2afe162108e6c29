/*
 * Builds a slow shader clock that grows by 0.05 per second of frame time and publishes it as
 * _EternalShaderTime.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class EternalShaderTime : MonoBehaviour
{
    float _timer;
    void Start()
    {
        _timer = 0;
    }

    void Update()
    {
        _timer += 0.05f * Time.deltaTime;
        Shader.SetGlobalFloat("_EternalShaderTime", _timer);
    }
}
