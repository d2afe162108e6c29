/*
 * Keeps this object at WhaleTrans's position plus Offset every frame.
 */
using UnityEngine;

public class TrackBlowout1 : MonoBehaviour {
    public Transform WhaleTrans;
    public Vector3 Offset;

    void Awake() {
    }

    void Update() {
        transform.position = WhaleTrans.position + Offset;
    }
}
