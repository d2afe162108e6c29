/*
 * Fires the Animator's Drop trigger whenever a collider leaves this trigger.
 */
using UnityEngine;

public class GetWet : MonoBehaviour {
  public Animator WaterDrop;

  void Start () {
  }


  void OnTriggerExit() {
    WaterDrop.SetTrigger("Drop");
  }




}
