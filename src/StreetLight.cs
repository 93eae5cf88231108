/*
 * On init, each of up to two lights is randomly set on, off or flickering. Every physics tick
 * after that, the flickering ones randomly go dark and come back.
 */
using UnityEngine;

public class StreetLight : MonoBehaviour {

  public GameObject[] lights;

  /// <summary>
  /// Sized for two lights, so lights may hold at most two entries.
  /// </summary>
  private int[] timeOff = new int[2];
  private enum STATE { OFF, ON, FLICKERING };
  private STATE[] lightStates = new STATE[2];

  // Use this for initialization
  public void init () {
    for (int i = 0; i < lights.Length; i++) {
      // Values 0..3 give on for 0 and 1, off for 2 and flickering for 3, odds of 2:1:1.
      int r = Random.Range(0, 4);
      if (r < 2) {
        lightStates[i] = STATE.ON;
        lights[i].SetActive(true);
      }
      else if (r == 2) {
        lightStates[i] = STATE.OFF;
        lights[i].SetActive(false);
      }
      else if (r == 3) {
        lightStates[i] = STATE.FLICKERING;
        lights[i].SetActive(true);
      }
    }
	}
	
	void FixedUpdate () {
	  for (int i = 0; i < lights.Length; i++) {
      if (lightStates[i] == STATE.FLICKERING) {
        if (lights[i].activeInHierarchy) { //if it's on
          // A lit flickering light has a 1 in 55 chance per tick to go dark.
          int on = Random.Range(0, 55);
          if (on == 0) {
            lights[i].SetActive(false);

            timeOff[i] = 0;
          }
        }
        else { //if it's off
          timeOff[i]++;
          // A dark light stays off at least four ticks, then has a 1 in 5 chance per tick to
          // relight.
          if (timeOff[i] >= 4) {
            int off = Random.Range(0, 5);
            if (off == 0) {
              lights[i].SetActive(true);
            }
          }
        }
      }
    }
	}
}
