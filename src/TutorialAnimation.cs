/*
 * Plays the tutorial sprites at three ticks per frame. It holds for 39 ticks at the start and at
 * frames 13, 22, 31, 36 and 41, and loops from frame 0 after frame 41, so at least 42 sprites are
 * needed.
 */
using UnityEngine;

public class TutorialAnimation : MonoBehaviour {

  public Sprite[] sprites;

  private int timer = 0;
  private SpriteRenderer sr;
  int pauseTimer = 1;
	// Use this for initialization
	void Start () {
    sr = GetComponent<SpriteRenderer>();
	}
	
	void FixedUpdate () {
    if (pauseTimer == 0) {
      int s = timer / 3;
      sr.sprite = sprites[s];
      if (s == 13 || s == 22 || s == 31 ||
        s == 36 ||
        s == 41) {
        pauseTimer = 1;

        timer += 3;

        if (s == 41) {
          timer = 0;
          pauseTimer = 1;
        }
      }
      else {
        timer++;
      }
    }
    else {
      pauseTimer++;
      if (pauseTimer == 40) {
        pauseTimer = 0;
      }
    }
	  
	}
}
