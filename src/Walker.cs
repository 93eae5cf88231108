/*
 * Animates a walking enemy built on PlatformElement. It faces its direction of travel and plays a
 * short turn whenever that direction changes. A walker of type WALKER_JUMP_ON can be stomped from
 * above, which squashes it and lowers its collider top for a while before it walks again. The
 * stomp also sets the character's stomping flag, which disables this walker's collider until the
 * flag clears.
 */
using UnityEngine;

public class Walker : PlatformElement {

  public Sprite[] walkSprites;
  public Sprite[] turnSprites;
  public Sprite[] stompSprites;
  public Sprite fallSprite;

  int walkTimer = 1;
  int turnTimer = 0;
  int stompTimer = 0;
  float xStart;
  bool hasBeenStomped = false;
	// Use this for initialization
	public override void Start () {
    base.Start();
    xStart = transform.localPosition.x;
	}
	
	public override void FixedUpdate () {
    // Stands still for the whole stomp animation.
    if (stompTimer == 0) {
      speed = 0.60f;
    }
    else {
      speed = 0;
    }
    base.FixedUpdate();

    if (movingLeft) {
      // Scale x is 1 when moving left and -1 otherwise; a change of direction restarts the turn
      // animation.
      if (transform.localScale.x != 1) {
        Vector3 v = transform.localScale;
        v.x = 1;
        transform.localScale = v;
        walkTimer = 0;
        turnTimer = 1;
      }
    }
    else {
      if (transform.localScale.x != -1) {
        Vector3 v = transform.localScale;
        v.x = -1;
        transform.localScale = v;
        walkTimer = 0;
        turnTimer = 1;
      }
    }

    updateAnimation();

    if (type == TYPE.WALKER_JUMP_ON) {
      if (GameController.instance.character.stomping) {
        GetComponent<BoxCollider2D>().enabled = false;
      }
      else {
        GetComponent<BoxCollider2D>().enabled = true;
      }
    }
  }

  void updateAnimation() {
    if (falling) {
      sr.sprite = fallSprite;
    }
    else if (walkTimer > 0) {
      sr.sprite = walkSprites[(walkTimer / 2) % 16];
      walkTimer++;
      
    }
    else if (turnTimer > 0) {
      sr.sprite = turnSprites[0];
      turnTimer++;
      // The turn sprite holds for four ticks (turnTimer 1..4) before walking resumes.
      if (turnTimer == 5) {
        turnTimer = 0;
        walkTimer = 1;
      }
      
    }
    else if (stompTimer > 0) {
      // Sprites up to index 44 (89 / 2) are shown, so stompSprites needs 45 entries.
      if (stompTimer <= 89) {
        sr.sprite = stompSprites[(stompTimer / 2)];
      }
      
      // For ticks 1..7 the collider is dropped by 17.5 and the character's locked tip sinks 1.2
      // per tick, 8.4 in all; at tick 20 the collider rises back.
      if (stompTimer < 8) {
        GetComponent<BoxCollider2D>().offset = new Vector2(2, 0);
        GameController.instance.character.tipLockedPosition += new Vector3(0, -1.2f, 0);

      }

      if (stompTimer == 20) {
        GetComponent<BoxCollider2D>().offset = new Vector2(2, 17.5f);
      }

      stompTimer++;

      if (stompTimer == 96) {
        stompTimer = 0;
        walkTimer = 1;
      }
    }
    
  }

  public override float getYTop() {
    // With offset y at 17.5, the top is position y plus collider height; while squashed at offset
    // 0, it is 17.5 lower.
    float yTop = transform.position.y + GetComponent<BoxCollider2D>().size.y + GetComponent<BoxCollider2D>().offset.y - 17.5f;
    return yTop;
    

  }

  public override void hitOnTop() {

    if (type == TYPE.WALKER_JUMP_ON) {
      if (GameController.instance.character.stomping) return;
      // A new stomp is accepted when idle or once the current one is past tick 30.
      if (stompTimer == 0 || stompTimer > 30) {
        SoundManager.instance.playSound("walker_stomp", 1f);
        stompTimer = 1;

        walkTimer = 0;
        turnTimer = 0;

        GameController.instance.character.stomping = true;
        transform.position = new Vector3(transform.position.x, transform.position.y, GameController.instance.character.transform.position.z);
        // hasBeenStomped makes each walker count only once toward the endless-mode total.
        if (GlobalSettings.instance.endlessMode && !hasBeenStomped) {
          GameController.instance.totalWalkersStomped++;
          if(GameController.instance.totalWalkersStomped >= 100) {
            Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_STOMP_100_ENEMIES);
          }
          hasBeenStomped = true;
        }
      }
    }
  }

  public void resetPosition() {
    fall();
  }

}
