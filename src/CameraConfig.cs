/*
 * Holds process-wide static settings for camera speed and easing.
 */
using UnityEngine;

public class CameraConfig : MonoBehaviour {

    public static float SpeedMultiplier = 1.0f;
    public static float SpeedOverride = 0.0f;
    public static bool AllowEasing = true;
}
