/*
 * Shows splash and blowout objects on demand and hides each again after a delay. All three start
 * hidden, and each public method activates one object and starts a coroutine that deactivates it.
 */
using UnityEngine;
using System.Collections;

public class TriggerSplash : MonoBehaviour {
    public GameObject SplashGO1;
    public GameObject SplashGO2;
    public GameObject BlowOutGO;

    void Start() {
        SplashGO1.SetActive(false);
        SplashGO2.SetActive(false);
        BlowOutGO.SetActive(false);
    }

    public void Splash1() {
        SplashGO1.SetActive(true);
        // A repeat call within 5 seconds starts another timer, and the earlier timer hides the
        // object first.
        StartCoroutine("TurnOff1");
    }

    public void Splash2() {
        SplashGO2.SetActive(true);
        StartCoroutine("TurnOff2");
    }

    IEnumerator TurnOff1() {
        yield return new WaitForSeconds(5);
        SplashGO1.SetActive(false);
    }

    IEnumerator TurnOff2() {
        yield return new WaitForSeconds(5);
        SplashGO2.SetActive(false);
    }

    public void BlowOut() {
        BlowOutGO.SetActive(true);
        StartCoroutine("TurnOff3");
    }

    IEnumerator TurnOff3() {
        yield return new WaitForSeconds(4);
        BlowOutGO.SetActive(false);
    }
}
