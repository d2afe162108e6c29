/*
 * Publishes a looping 0-to-1 shader time, _myTime, advancing by _speed per second, and snaps this
 * object to Target after updates.
 */
using UnityEngine;

public class IncrementTime : MonoBehaviour {
  public Transform Target;
  private float myTime;
  public float _speed;

  void Start () {
    myTime = 0.00f;
  }

  void LateUpdate() {
    transform.position = Target.position;
  }


  void Update () {
    myTime = myTime + Time.deltaTime * _speed;
    if (myTime > 1.00f) {
      myTime = 0.0f;
    }

    Shader.SetGlobalFloat("_myTime", myTime);
  }
}
