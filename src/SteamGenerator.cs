/*
 * Drives a steam vent that switches between blowing and stopped on each impact call. While it
 * blows, it animates the steam sprite and enables a trigger that kills the character. The on/off
 * state is the parity of impactCount. setImpactCount can preset that parity before Start, so an
 * odd count makes the vent start out blowing.
 */
using UnityEngine;

public class SteamGenerator : MonoBehaviour {

  public Sprite[] steamLoopSprites;
  public Sprite[] steamEndSprites;
  public GameObject steam;

  private SpriteRenderer steamSr;
  BoxCollider2D col;

  private int activeTimer = 0;
  private int stopTimer = 0;

  private int impactCount = 0;

  // Use this for initialization
  void Start () {
    steamSr = steam.GetComponent<SpriteRenderer>();
    col = GetComponent<BoxCollider2D>();
    col.enabled = false;

    if (impactCount == 1) {
      activate();
    }
	}

  public void setImpactCount(int n) {
    impactCount = n % 2;
  }

  void FixedUpdate() {
    if (activeTimer > 0) {
      // Cycles the eight loop sprites, two ticks each.
      steamSr.sprite = steamLoopSprites[(activeTimer / 2) % 8];
      activeTimer++;
    }

    if (stopTimer > 0) {
      // stopTimer runs 1..21 here, so end sprites 0..10 are shown before the steam is hidden at
      // 22.
      steamSr.sprite = steamEndSprites[stopTimer / 2];
      stopTimer++;
      if (stopTimer == 22) {
        steamSr.enabled = false;
        stopTimer = 0;
      }
    }
  }

  public void impact() {
    impactCount++;
    impactCount = impactCount % 2;

    if (impactCount == 0) {
      stop();
    }

    if (impactCount == 1) {
      activate();
    }
  }

  private void activate() {
    // Repeated activation while already blowing is ignored, but activating cuts off a running end
    // animation.
    if (activeTimer == 0) {
      activeTimer = 1;
      stopTimer = 0;
      steamSr.enabled = true;
      col.enabled = true;

      Vector2 d = new Vector2(transform.position.x - GameController.instance.character.transform.position.x,
                               transform.position.y - GameController.instance.character.transform.position.y);
      float dSqr = d.sqrMagnitude;

      // The hiss plays only when the character is within 160 units (25600 is 160 squared).
      if (dSqr < 25600) {
        SoundManager.instance.playSound("steam", 0.55f);
      }
    }
  }

  private void stop() {
    if (stopTimer == 0) {
      stopTimer = 1;
      activeTimer = 0;
      col.enabled = false;
    }
  }


  void OnTriggerEnter2D(Collider2D other) {
    GameController.instance.character.die(Character.DEATH_TYPE.GENERIC);
    
  }
}
