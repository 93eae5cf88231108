/*
 * Drives a pogo-stick player character one frame at a time. Update turns horizontal swipes of the
 * first touch into a tilt angle. FixedUpdate runs frame counters for the jump wind-up, the takeoff
 * stretch, the death sequence and the finish sequence, and eases the tilt back to zero while no
 * touch is held. A collision records the platform, may kill the character on a side hit, snaps the
 * pogo tip onto the platform top and starts a wind-up that ends in jump. die and finish each act
 * once and leave later FixedUpdate steps to open popups or change scenes.
 */
using System;
using UnityEngine;

public class Character : MonoBehaviour {
	/// <summary>
	/// Cosine threshold for an upright stick: above it, prepareJump snaps the tilt to zero and jump
	/// gives no horizontal speed.
	/// </summary>
	private const float SNAP_HIGH = 0.997f; //cos of degrees
	/// <summary>
	/// Lower end of the cosine band used by jump. jump overwrites it with cos(π/6) on every
	/// takeoff, which matches the 30-degree clamp of MAX_ANGLE.
	/// </summary>
	private float SNAP_LOW = 0.872f; //cos of degrees
	private const float MAX_ANGLE = 30f;
	private const bool RECENTERING = true;
	private const bool KEY_CONTROLS = false;
	public Rigidbody2D body;
	public GameObject characterBody;
	public GameObject pogoStick;
	public GameObject pogoStopper;
	public GameObject limbs;
	public Transform tip;
	public Transform topOfStopper;
	public Transform middleOfStick;
	/// <summary>
	/// Counts fixed steps since takeoff and keeps counting while positive. prepareJump sets it to
	/// 0, the only value at which jump acts. Starting at 64 skips the takeoff animation and already
	/// passes the landing check (at least 9), so the first touchdown can start a wind-up.
	/// </summary>
	int jumpTimer = 64;
	public LayerMask groundCollisionMask;
	public GameObject pogoSingle;
	GameObject popAnim;
	public Sprite[] popSprites;
	public Sprite[] explodeSprites;

	public GameObject puffAnim;
	public Sprite[] puffSprites;
	Sprite normalSprite;
	Sprite deathSprite;
	Sprite limbSprite;
	public Sprite[] panicBotDebrisSprites;
	public Sprite[] arcadeMachineDebrisSprites;
	public Sprite[] greenDebrisSprites;
	public Sprite[] purpleDebrisSprites;
	public Sprite[] jeromeDebrisSprites;
	public Sprite[] paperBagDebrisSprites;
	public Sprite[] siameseDebrisSprites;
	public Sprite[] snotDebrisSprites;
	public Sprite[] visorDebrisSprites;
	/// <summary>
	/// Debris pool filled in Start for the selected character. If the name matches none of the
	/// listed characters, it stays null and die spawns no debris.
	/// </summary>
	GameObject[] deathParticles;
	public PhysicsMaterial2D materialDead;
	SpriteRenderer bodySr;

	int prepareJumpTimer;

	/// <summary>
	/// Zero while alive. die sets it to 1, and each FixedUpdate step adds one; the game-over popups
	/// open at 90.
	/// </summary>
	public int deadTimer;
	/// <summary>
	/// Zero until finish sets it to 1. FixedUpdate counts it up to the jingle at 6 and the scene
	/// change at 130, and Update ignores input while it is positive.
	/// </summary>
	public int finishTimer;
	/// <summary>
	/// Zero means no pop has started. createPopAnim acts only at zero, and nothing here resets it.
	/// </summary>
	int popAnimTimer;
	public Vector2 deathImpact;

	bool holding;
	/// <summary>
	/// Tilt in degrees; lockedAngleRadians mirrors it for the trigonometry in jump and prepareJump.
	/// </summary>
	public float lockedAngle;
	float lockedAngleRadians;
	/// <summary>
	/// Touch x, as a fraction of screen width, at the previous frame, so each frame's swipe
	/// measures only new movement.
	/// </summary>
	float xTouchStart;
	float swipeValue;

	/// <summary>
	/// Platform last landed on, set in OnCollisionEnter2D and cleared by jump. The moving and
	/// conveyor references drag tipLockedPosition every fixed step.
	/// </summary>
	Platform genericPlatform;
	MovingPlatform movingPlatform;
	ConveyorPlatform conveyorPlatform;
	public int indexTileGroup;
	/// <summary>
	/// The next jump uses 1.29 times the vertical force and ignores fixedFactor, then clears this
	/// flag.
	/// </summary>
	public bool nextJumpIsPad;

	DEATH_TYPE deathType;

	bool hitBody;

	/// <summary>
	/// World point where the tip is pinned during a wind-up. rotateAroundPoint with aroundCenter
	/// false shifts the character back onto it after rotating, and platform motion moves it.
	/// </summary>
	public Vector3 tipLockedPosition;

	public bool stomping;

	public Platform startPlatform;
	public int startIndexTileGroup;

	/// <summary>
	/// Update frames the current touch has been held; it resets when the touch ends, and
	/// checkTutorial needs more than 40.
	/// </summary>
	int holdingTimer;
	bool tutorialAction;
	int tutorialActionDir;
	bool rightKeyDown;
	bool leftKeyDown;

	/// <summary>
	/// Degrees per fixed step that the tilt eases toward zero while no touch is held. It grows by
	/// 0.2 a step up to 4 and drops to 0.5 while holding. Example: releasing at 10 degrees steps
	/// 0.5, 0.7, 0.9, and so on, reaching zero on the ninth step.
	/// </summary>
	float recenteringSpeed = 0.5f;

	void Start() {
		// In level mode only, the offset from the level origin becomes 16-unit tile coordinates,
		// truncated by the cast before the integer division, and the tile two rows lower gives the
		// start group. Example: an offset of (50, 70) gives tile (3, 4) and checks (3, 2).
		if (!GlobalSettings.instance.endlessMode) {
			int x = (int)(transform.position.x - GameController.instance.level.transform.position.x)/16;
			int y = (int)(transform.position.y - GameController.instance.level.transform.position.y)/16;
			Tile t = Tile.getTile(GameController.instance.level, x, y-2);
			if (t != null) {
				startIndexTileGroup = t.firstTileInGroup.indexTileGroup;
			}
		}
		body = GetComponent<Rigidbody2D>();
		if (characterBody) {
			bodySr = characterBody.GetComponent<SpriteRenderer>();
		}
		// The 37-unit lift comes after the tile lookup, so the lookup uses the spawn position.
		transform.Translate(new Vector2(0, 37));

		// Hidden puff object reused for every takeoff; FixedUpdate positions, shows and animates
		// it.
		puffAnim = new GameObject();
		puffAnim.AddComponent<SpriteRenderer>();
		puffAnim.SetActive(false);

		// The selected index picks the normal, death and limb sprites from parallel arrays.
		int c = GlobalSettings.instance.characterSelected;
		normalSprite = GlobalSettings.instance.characterNormalSprites[c];
		deathSprite = GlobalSettings.instance.characterDeathSprites[c];
		limbSprite = GlobalSettings.instance.characterLimbSprites[c];
		bodySr.sprite = normalSprite;
		limbs.GetComponent<SpriteRenderer>().sprite = limbSprite;

		if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "panic bot") {
			Particles.instance.addToPool(ref deathParticles, panicBotDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "puck") {
			Particles.instance.addToPool(ref deathParticles, arcadeMachineDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "kidney") {
			Particles.instance.addToPool(ref deathParticles, greenDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "stretch") {
			Particles.instance.addToPool(ref deathParticles, purpleDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "jerome") {
			Particles.instance.addToPool(ref deathParticles, jeromeDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "baggy") {
			Particles.instance.addToPool(ref deathParticles, paperBagDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "bill and phil") {
			Particles.instance.addToPool(ref deathParticles, siameseDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "snot") {
			Particles.instance.addToPool(ref deathParticles, snotDebrisSprites, 1, true);
		} else if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "visor") {
			Particles.instance.addToPool(ref deathParticles, visorDebrisSprites, 1, true);
		}
	}

	void Update() {
		if (finishTimer > 0) {
			return;
		}
		// Reset every frame, so a frame without a held touch reports no swipe.
		swipeValue = 0;
		// Only the first touch is read. It counts as held from its Began phase to its Ended phase.
		if (Input.touchCount > 0) {
			if (Input.GetTouch(0).phase == TouchPhase.Began) {
				holding = true;
				xTouchStart = Input.GetTouch(0).position.x / Screen.width;
			}
			if (Input.GetTouch(0).phase == TouchPhase.Ended) {
				holding = false;
				holdingTimer = 0;
				// Releasing after the tutorial gesture was detected starts the tutorial fade.
				if (tutorialAction) {
					GameController.instance.tutorialFading = true;
				}
			}
			if (holding) {
				holdingTimer++;
				float angleBefore = lockedAngle;
				// Movement since the last frame becomes a tilt of 160 degrees per full screen
				// width, and moving right tilts negative. Example: moving 0.1 of the width right
				// calls rotate(-16).
				swipeValue = (Input.GetTouch(0).position.x / Screen.width) - xTouchStart;
				rotate(-swipeValue * 160f);
				xTouchStart = Input.GetTouch(0).position.x / Screen.width;

				checkTutorial(angleBefore);
			}
		}

		// Caps the falling speed at 400.
		if (body.velocity.y < -400) {
			body.velocity = new Vector2(body.velocity.x, -400);
		}
	}

	/// <summary>
	/// Returns early in endless mode until the score passes 3, and on level index 0. Otherwise,
	/// while the tutorial is unseen, each tilt change records its direction (1 rising, 0 falling).
	/// tutorialAction turns on when, after more than 40 held frames, the tilt moves against the
	/// recorded direction. The direction starts at 0, so a first rise also counts.
	/// </summary>
	void checkTutorial(float lockedAngleBefore) {
		if (GlobalSettings.instance.endlessMode) {
			if (GlobalSettings.instance.lastScore <= 3) {
				return;
			}
		} else if (GlobalSettings.instance.levelSelected == 0) {
			return;
		}

		if (GlobalSettings.instance.hasSeenTutorial == 0 && lockedAngle != lockedAngleBefore) {
			if (lockedAngle > lockedAngleBefore) {
				if (holdingTimer > 40 && tutorialActionDir == 0) {
					tutorialAction = true;
				}
				tutorialActionDir = 1;
			} else {
				if (holdingTimer > 40 && tutorialActionDir == 1) {
					tutorialAction = true;
				}
				tutorialActionDir = 0;
			}
		}
	}

	void FixedUpdate() {
		// Panic bot's death shows 14 explode sprites for 3 steps each, where (timer-1)/3 gives 0
		// to 13. Every other case shows 18 pop sprites, one per step. The object is then hidden,
		// but the timer keeps counting.
		if (popAnimTimer > 0 && popAnim != null) {
			SpriteRenderer popSr = popAnim.GetComponent<SpriteRenderer>();
			if (CharacterSelect.characterNames[GlobalSettings.instance.characterSelected] == "panic bot" && deadTimer > 0) {
				if (popAnimTimer <= 14*3) {
					popSr.sprite = explodeSprites[(popAnimTimer - 1) / 3];
				} else {
					popAnim.SetActive(false);
				}
			} else {
				if (popAnimTimer <= 18) {
					popSr.sprite = popSprites[popAnimTimer-1];
				} else {
					popAnim.SetActive(false);
				}
			}
			popAnimTimer++;
		}


		// While dead and before the end menu exists, only the death sequence runs, and the rest of
		// the step is skipped.
		if (deadTimer > 0 && GameController.instance.endScreenMenu == null) {
			// A side-exit death skips shake and sound in die. They play here once the character
			// drops below the TOO_LOW height, and switching the type keeps this to one time.
			if (deathType == DEATH_TYPE.OUTSIDE_BOUNDARIES_OF_LEVEL) {
				if (transform.position.y < (GameController.instance.cameraYLocked - CameraScaleController.instance.cameraZoomNormalSize + 15)) {
					GameController.instance.screenShake(7f, 7f);
					deathType = DEATH_TYPE.TOO_LOW;
					SoundManager.instance.playSound("crash");
				}
			}

			deadTimer++;
			// After 89 counted steps, endless mode opens the continue popup. Otherwise the game
			// pauses, shows the try-again popup and plays the fail jingle.
			if (deadTimer == 90) {
				if (GlobalSettings.instance.endlessMode) {
					GameController.instance.continuePopup.open(true);
				} else {
					GameController.instance.pauseGame();
					GameController.instance.tryAgainPopup.open(true);
					SoundManager.instance.fadeOutMusic();
					SoundManager.instance.playSound("gopogo_jingle_fail");
					AdsManager.instance.EndOfGame();
				}
				if (GlobalSettings.instance.endlessMode && GlobalSettings.instance.videoRecordingOn) {
					GameServices.stopCurrentRecording();
					GameController.instance.videoEditButton.setActive(true);
				}
			}
			return;
		}
		// The finish sequence does not return early, so recentering and the rest of the step still
		// run.
		if (finishTimer > 0) {
			finishTimer++;
			if (finishTimer == 6) {
				SoundManager.instance.playSound("gopogo_jingle_win");
			}
			// Fades to the ending scene if the game-ending platform was reached, otherwise to the
			// title screen from level index 50 or to level selection.
			if (finishTimer == 130) {
				if (GameController.instance.hasReachedGameEndingPlatform) {
					GameController.instance.finishGame();
					TransitionController.instance.fadeIn("ending");
				} else {
					GameController.instance.finishGame();
					if (GlobalSettings.instance.levelSelected == 50) {
						TransitionController.instance.fadeIn("title screen");
					} else {
						TransitionController.instance.fadeIn("level selection");
					}
				}
			}
		}

		// Clamping at zero keeps the easing from overshooting. Example: 3 degrees at speed 4 gives
		// -1, which is clamped to 0.
		if (!holding) { // ok to recenter
			if (lockedAngle > 0) {
				setLockedAngle(lockedAngle - recenteringSpeed);
				if (lockedAngle < 0) {
					setLockedAngle(0);
				}
			}
			if (lockedAngle < 0) {
				setLockedAngle(lockedAngle + recenteringSpeed);
				if (lockedAngle > 0) {
					setLockedAngle(0);
				}
			}
			// During a wind-up the tip stays pinned; otherwise the rotation is about the pivot.
			rotateAroundPoint(lockedAngle, prepareJumpTimer == 0);
			recenteringSpeed += 0.2f;
			if (recenteringSpeed > 4f) {
				recenteringSpeed = 4f;
			}
		} else {
			recenteringSpeed = 0.5f;
		}

		// Wind-up squash over steps 1 to 19. Through step 11, the body widens from 105% to 130%,
		// sinking 6 units a step for steps 1 to 3 and 1.2 units for steps 4 to 9. The stick
		// shrinks to 1 - t/30 (0.63 at step 11), and the limbs get the reciprocal. From step 12
		// the body holds 125% width and rises 1 unit a step through step 15.
		if (prepareJumpTimer > 0) {
			if (characterBody) {
				float characterBodyScaleX = 1f;
				float characterBodyScaleY = 1f;
				if (prepareJumpTimer <= 11) {
					characterBodyScaleX = 105f + (prepareJumpTimer - 1) * 2.5f;
					if (prepareJumpTimer >= 1 && prepareJumpTimer <= 3) {
						characterBody.transform.localPosition += new Vector3(0f, -6f, 0f);
					} else if (prepareJumpTimer <= 9) {
						characterBody.transform.localPosition += new Vector3(0f, -1.2f, 0f);
					}

					float stickScaleY = 1f - (prepareJumpTimer / 30f);
					scaleObject(pogoStick, 1f, stickScaleY);
					scaleObject(limbs, 1f, stickScaleY, true);
				} else {
					characterBodyScaleX = 125f;
					if (prepareJumpTimer <= 15) {
						characterBody.transform.localPosition += new Vector3(0f, 1f, 0f);
					}
				}

				if (prepareJumpTimer == 1) {
					characterBodyScaleY = 75f;
				} else {
					characterBodyScaleY = 60f;
				}
				scaleObject(characterBody, characterBodyScaleX/100f, characterBodyScaleY/100f);

				// The stopper widens by t/17 and gets half the reciprocal height through step 15.
				// The stick is then reseated on the stopper's top.
				float scaleStopper = 1f + (prepareJumpTimer / 17f);
				if (prepareJumpTimer <= 15) {
					scaleObject(pogoStopper, scaleStopper, 1f / scaleStopper * 0.5f);
				}

				pogoStick.transform.position = topOfStopper.transform.position;
			}

			prepareJumpTimer++;
			if (prepareJumpTimer == 20) {
				jump();
				prepareJumpTimer = 0;
			}
		}

		// Steps 1 to 13 show puff sprites indexed jumpTimer/2 (0 to 6). Through step 32 the stick
		// relaxes from about 1.19 to 1.0 in height, and the body width grows from 75% by 1.78
		// points a step, capped at 100% from step 16.
		if (jumpTimer > 0) {
			if (jumpTimer <= 13) {
				puffAnim.SetActive(true);
				SpriteRenderer puffSR = puffAnim.GetComponent<SpriteRenderer>();
				puffSR.sprite = puffSprites[jumpTimer/2];
			} else {
				puffAnim.SetActive(false);
			}
			if (characterBody) {
				if (jumpTimer <= 32) {
					float stickScaleY = 1.2f - (jumpTimer / 160f);
					scaleObject(pogoStick, 1f, stickScaleY);
					scaleObject(limbs, 1f, stickScaleY, true);
					if (jumpTimer <= 12) {
						// For 12 steps the body's local y is set outright to 13 + step; after that
						// it creeps up 0.15 a step.
						characterBody.transform.localPosition = new Vector3(0f, 13f + jumpTimer * 1f, 0.4f);
					} else {
						characterBody.transform.localPosition += new Vector3(0f, 0.15f, 0f);
					}

					float characterScale = 75f + (jumpTimer - 1)*1.78f;
					if (characterScale > 100f) {
						characterScale = 100f;
					}
					scaleObject(characterBody, characterScale/100f, 1f);
					scaleObject(pogoStopper, 1f, 1f);
					
					pogoStick.transform.localPosition = new Vector3(0f, -3f, 0f);
				} else if (jumpTimer >= 38 && jumpTimer < 50) {
					characterBody.transform.localPosition += new Vector3(0f, -0.15f, 0f);
				}
			}
			if (jumpTimer == 4) {
				stomping = false;
			}
			jumpTimer++;
		}

		// The pin point follows a moving platform's speed in its direction, or a conveyor's moving
		// speed, so a wind-up rides the surface.
		if (movingPlatform != null) {
			if (movingPlatform.direction == EntityOnPath.DIRECTIONS.RIGHT) {
				tipLockedPosition += new Vector3(movingPlatform.speed, 0);
			}
			if (movingPlatform.direction == EntityOnPath.DIRECTIONS.LEFT) {
				tipLockedPosition += new Vector3(-movingPlatform.speed, 0);
			}
		} else if (conveyorPlatform != null) {
			tipLockedPosition += new Vector3(conveyorPlatform.movingSpeed, 0);
		}

		// Dropping below this height relative to the locked camera y kills the character in either
		// mode.
		if (transform.position.y < (GameController.instance.cameraYLocked - CameraScaleController.instance.cameraZoomNormalSize + 15)) {
			die(DEATH_TYPE.TOO_LOW);
			return;
		}

		if (!GlobalSettings.instance.endlessMode) {
			// Level bounds are in tiles of 16 units. Going more than 40 units below the lowest
			// tile, or more than 30 units past either horizontal end, counts as out of
			// bounds.
			if (transform.position.y - GameController.instance.level.transform.position.y < GameController.instance.level.relativeLowest*16 - 40) {
				die(DEATH_TYPE.OUTSIDE_BOUNDARIES_OF_LEVEL);
				return;
			}
			if (transform.position.x - GameController.instance.level.transform.position.x > GameController.instance.level.relativeXEnd*16 + 30) {
				die(DEATH_TYPE.OUTSIDE_BOUNDARIES_OF_LEVEL);
				return;
			}
			if (transform.position.x - GameController.instance.level.transform.position.x < GameController.instance.level.relativeXStart*16 - 30) {
				die(DEATH_TYPE.OUTSIDE_BOUNDARIES_OF_LEVEL);
				return;
			}
		}


		animationControl();
	}

	public void animationControl() {
		if (deadTimer > 0)
			return;
	}

	// param value is + or - depending on the wanted rotation
	public void rotate(float value=0) {
		// Adds value, clamps the result to plus or minus MAX_ANGLE and applies it; a dead
		// character ignores the call. Example: at 25 degrees, rotate(16) gives 41, which is
		// clamped to 30.
		if (deadTimer > 0)
			return;

		setLockedAngle(lockedAngle + value);
		if (lockedAngle > 0) {
			if (lockedAngle > MAX_ANGLE) {
				lockedAngle = MAX_ANGLE;
                setLockedAngle(lockedAngle);
			}
		} else if (lockedAngle < 0) {
			if (lockedAngle < -MAX_ANGLE) {
				lockedAngle = -MAX_ANGLE;
                setLockedAngle(lockedAngle);
			}
		}
		rotateAroundPoint(lockedAngle, prepareJumpTimer == 0);
	}

	public void prepareJump() {
		// Starts only if no wind-up is running. Zeroing jumpTimer stops the takeoff animation and
		// arms jump. The tip is pinned before the snap, so a near-upright tilt is zeroed about
		// that point.
		if (prepareJumpTimer == 0) {
			prepareJumpTimer = 1;

			jumpTimer = 0;

			tipLockedPosition = tip.transform.position;
			if (Mathf.Cos(lockedAngleRadians) > SNAP_HIGH) {
				setLockedAngle(0);
				rotateAroundPoint(0, false);
			}
		}
	}

	public void jump(float fixedFactor=1f) {
		if (deadTimer > 0)
			return;

		if (jumpTimer == 0) {
			body.velocity = new Vector2(0, body.velocity.y);
			jumpTimer = 1;
			float force = 270f;
			SNAP_LOW = Mathf.Cos(Mathf.PI/6);
			// Horizontal multiplier. It is 0 above SNAP_HIGH. Inside the band, factor = (cos -
			// SNAP_LOW)/(SNAP_HIGH - SNAP_LOW) runs from 0 to 1, and the next lines reduce to 1 -
			// factor/2: from 1 at 30 degrees down to 0.5 near upright.
			float factorSnappingSlowdown = 1f;
			if (Mathf.Cos(lockedAngleRadians) > SNAP_HIGH) {
				factorSnappingSlowdown = 0;
			} else if (Mathf.Cos(lockedAngleRadians) >= SNAP_LOW && Mathf.Cos(lockedAngleRadians) <= SNAP_HIGH) {
				float factor = Mathf.Cos(lockedAngleRadians) - SNAP_LOW;
				factor = factor * (1f/(SNAP_HIGH-SNAP_LOW));
				factorSnappingSlowdown = 1f - factor;
				factorSnappingSlowdown = factorSnappingSlowdown + (0.5f - (1f-factor)*0.5f);
			}

			// Launch direction is the tilt plus 90 degrees, so positive tilts go left. Example: 30
			// degrees without a pad gives a multiplier of about 1 and a velocity of about (-135,
			// 234).
			if (nextJumpIsPad) {
				body.velocity = new Vector2(Mathf.Cos(lockedAngleRadians + Mathf.PI/2f) * force * factorSnappingSlowdown, Mathf.Sin(lockedAngleRadians + Mathf.PI/2f) * force*1.29f);
				nextJumpIsPad = false;
			} else {
				body.velocity = new Vector2(Mathf.Cos(lockedAngleRadians + Mathf.PI/2f) * force * factorSnappingSlowdown * fixedFactor, Mathf.Sin(lockedAngleRadians + Mathf.PI/2f) * force * fixedFactor);
			}
			if (genericPlatform != null) {
				genericPlatform.jumpOn();
			}

			// On a conveyor, if no ground-mask collider lies within 8 units of the tip, the launch
			// is cancelled.
			if (conveyorPlatform != null && genericPlatform != null) {
				bool isOnPlatformForReal = Physics2D.OverlapCircle(tip.transform.position, 8f, groundCollisionMask);
				if (!isOnPlatformForReal) {
					cancelNextJump();
				}
			}

			// Clearing these stops platform drag on the pin point until the next landing.
			genericPlatform = null;
			movingPlatform = null;
			conveyorPlatform = null;

			puffAnim.transform.position = tip.transform.position;
			SoundManager.instance.playSound("bounce", 0.4f);
		}
	}

	public void die(DEATH_TYPE type=DEATH_TYPE.GENERIC) {
		if (deadTimer == 0 && finishTimer == 0) {
			Debug.Log("DEATH: "+type);
			deathType = type;
			deadTimer = 1;

			// Frees the rigidbody, resets the scales and swaps in the death sprite, which undoes
			// any squash in progress.
			body.constraints = RigidbodyConstraints2D.None;

			Vector3 charScale = transform.localScale;
			charScale.x = 1f;
			charScale.y = 1f;
			transform.localScale = charScale;
			bodySr.sprite = deathSprite;
			scaleObject(pogoStick, 1f, 1f);
			scaleObject(pogoStopper, 1f, 1f);
			scaleObject(characterBody, 1f, 1f);

			// The stick becomes its own falling body carrying the stopper, with triple gravity.
			pogoStick.transform.parent = null;
			pogoStopper.transform.parent = pogoStick.transform;
			Rigidbody2D rigStick = pogoStick.AddComponent<Rigidbody2D>();
			rigStick.gravityScale = 3f;
			rigStick.velocity = body.velocity + new Vector2(UnityEngine.Random.Range(50f, 50f), 60f);
			limbs.SetActive(false);

			if (genericPlatform && genericPlatform.GetComponent<BoxCollider2D>() != null) {
				genericPlatform.GetComponent<BoxCollider2D>().sharedMaterial = materialDead;
			}
			// With both colliders off, the character falls through the level.
			characterBody.GetComponent<CircleCollider2D>().enabled = false;
			GetComponent<PolygonCollider2D>().enabled = false;
			// Knocks the character away from the impact point, measured from the body if the body
			// collider was hit, otherwise from the middle of the stick. The stick's spin uses the
			// raw x offset. The body gets 165 along the unit direction plus 100 upward, with
			// vertical speed at least 100. Example: an impact directly left of the body gives
			// (165, 100).
			if (deathType == DEATH_TYPE.HIT_SIDE_OF_PLATFORM || deathType == DEATH_TYPE.HIT_BY_ENEMY) {
				Vector2 deathDirection = Vector2.zero;
				if (hitBody) {
					deathDirection = new Vector2(characterBody.transform.position.x - deathImpact.x, characterBody.transform.position.y - deathImpact.y);
					rigStick.angularVelocity += deathDirection.x*8f;
					Debug.Log("hit body");
				} else {
					deathDirection = new Vector2(middleOfStick.transform.position.x - deathImpact.x, middleOfStick.transform.position.y - deathImpact.y);
					rigStick.angularVelocity -= deathDirection.x*40f;
					Debug.Log("hit pogo");
				}
				deathDirection.Normalize();
				body.velocity = deathDirection*165f + new Vector2(0f, 100f);
				if (body.velocity.y < 100f) {
					body.velocity = new Vector2(body.velocity.x, 100f);
				}
			}
			body.GetComponent<PolygonCollider2D>().sharedMaterial = materialDead;
			// Falls, leaving the bounds and POGO_NOT_TOUCHING_GROUND show no pop.
			if (type != DEATH_TYPE.TOO_LOW && type != DEATH_TYPE.OUTSIDE_BOUNDARIES_OF_LEVEL && type != DEATH_TYPE.POGO_NOT_TOUCHING_GROUND) {
				createPopAnim(transform.position + new Vector3(0, 15, 0));
			}
			if (type != DEATH_TYPE.OUTSIDE_BOUNDARIES_OF_LEVEL) {
				GameController.instance.screenShake(7f, 7f);
				if (type == DEATH_TYPE.TOO_LOW) {
					SoundManager.instance.playSound("crash");
				} else {
					SoundManager.instance.playSound("death");
				}
			}

			// In level mode each death costs one life.
			if (!GlobalSettings.instance.endlessMode) {
				GlobalSettings.instance.addLifeCollected(-1);
				GameController.instance.updateLifeCounter();
			}

			puffAnim.SetActive(false);

			if (deathParticles != null) {
				for (int i = 0; i < deathParticles.Length; i++) {
					GameObject go = Particles.instance.addParticle(deathParticles, i, transform.position + new Vector3(0f, 0f, -2f));
					go.GetComponent<Rigidbody2D>().velocity = new Vector2(UnityEngine.Random.Range(-90f, 90f), UnityEngine.Random.Range(160f, 250f));
				}
			}
		}
	}

	public void createPopAnim(Vector3 pos) {
		if (popAnimTimer == 0) {
			popAnim = new GameObject();
			popAnim.AddComponent<SpriteRenderer>();
			popAnim.GetComponent<SpriteRenderer>().sprite = popSprites[0];
			popAnim.transform.position = pos;
			popAnimTimer = 1;
		}
	}

	public void finish() {
		// Runs once. Zeroing the tilt and calling rotate applies the upright rotation, and
		// horizontal speed is dropped.
		if (finishTimer == 0) {
			finishTimer = 1;
			setLockedAngle(0);
			rotate(lockedAngle);
			body.velocity = new Vector2(0f, body.velocity.y);

			// Index 39 reports the level-40 achievement; indices 9 to 18, 19 to 28 and 29 to 38
			// report the level-10, 20 and 30 ones.
			if (GlobalSettings.instance.levelSelected == 39) {
				Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_LEVEL_40);
			} else if (GlobalSettings.instance.levelSelected >= 29 && GlobalSettings.instance.levelSelected < 39) {
				Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_LEVEL_30);
			} else if (GlobalSettings.instance.levelSelected >= 19 && GlobalSettings.instance.levelSelected < 29) {
				Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_LEVEL_20);
			} else if (GlobalSettings.instance.levelSelected >= 9 && GlobalSettings.instance.levelSelected < 19) {
				Achievements.report(Achievements.ACHIEVEMENTS.GOPOGO_LEVEL_10);
			}

			int l = GlobalSettings.instance.levelSelected + 1;
			// This unlocks the next level only if it is still locked and exists. levelSelected
			// advances only when an unlock happens.
			if (PlayerPrefs.GetInt("level unlocked" + l) == 0 && l < GlobalSettings.TOTAL_LEVELS_PLUS_EXTREME) {
				PlayerPrefs.SetInt("level unlocked" + l, 1);
				LevelSelection.levelUnlocking = l;
				GlobalSettings.instance.levelSelected++;
			}
			PlayerPrefs.SetInt("level selected", GlobalSettings.instance.levelSelected);
			PlayerPrefs.Save();

			SoundManager.instance.fadeOutMusic();
		}
	}

	void OnCollisionEnter2D(Collision2D col) {
		// A CircleCollider2D at the first contact marks a body hit, which die uses to pick the
		// knock-back origin.
		hitBody = false;
		Collider2D c = col.contacts[0].otherCollider;

		if (c.GetType() == typeof(CircleCollider2D)) {
			hitBody = true;
		}

		bool isPlatform = false;
		float yvalue = 0.0f;

		genericPlatform = null;
		movingPlatform = null;
		conveyorPlatform = null;

		bool onMovingPlatform = false;

		if (col.gameObject.GetComponent<Platform>() != null) {
			Tile t = col.gameObject.GetComponent<Platform>().getTile();
			// Empty tiles are ignored. A real tile sets the landing height to the platform's y,
			// updates camera centering and, except for flying enemies, the locked camera y.
			if (t != null && t.type != Tile.TYPE.EMPTY) {
				yvalue = col.gameObject.transform.position.y;
				isPlatform = true;

				if (t.firstTileInGroup.cameraCentered) {
					GameController.instance.cameraCenterChange();
				} else {
					GameController.instance.cameraCenterChange(false);
				}

				genericPlatform = col.gameObject.GetComponent<Platform>();
				indexTileGroup = t.firstTileInGroup.indexTileGroup;

				if (col.gameObject.GetComponent<FlyingEnemy>() == null) {
					GameController.instance.setCameraYLocked(col.gameObject.transform.position.y);
				}

				movingPlatform = col.gameObject.GetComponent<MovingPlatform>();
				if (movingPlatform != null) {
					onMovingPlatform = true;
				}
				conveyorPlatform = col.gameObject.GetComponent<ConveyorPlatform>();
			}
		}

		if (col.gameObject.GetComponent<PlatformElement>() != null) {
			yvalue = col.gameObject.GetComponent<PlatformElement>().getYTop();
			isPlatform = true;

			// An element lands at its top and inherits its platform's motion. An element with no
			// platform is treated as an enemy and kills on contact.
			MovingPlatform movP = col.gameObject.GetComponent<PlatformElement>().platform as MovingPlatform;
			if (movP != null) {
				movingPlatform = movP;
			}
			ConveyorPlatform conP = col.gameObject.GetComponent<PlatformElement>().platform as ConveyorPlatform;
			if (conP != null) {
				conveyorPlatform = conP;
			}
			if (col.gameObject.GetComponent<PlatformElement>().platform != null) {
				indexTileGroup = col.gameObject.GetComponent<PlatformElement>().platform.getTile().firstTileInGroup.indexTileGroup;
			} else {
				deathImpact = col.contacts[0].point;
				die(DEATH_TYPE.HIT_BY_ENEMY);
				return;
			}
		}

		// A tip more than 4 units below a platform top, or 14 below an element top, counts as a
		// side hit and kills the character. This does not apply on moving platforms or
		// cloud-behaving elements.
		if (isPlatform) {
			float xColStart = col.gameObject.GetComponent<BoxCollider2D>().transform.position.x - col.gameObject.GetComponent<BoxCollider2D>().size.x/2f + col.gameObject.GetComponent<BoxCollider2D>().offset.x;
			float xColEnd = xColStart + col.gameObject.GetComponent<BoxCollider2D>().size.x;
			float tolerance = 4f; // 4 for platforms, 14 for enemies
			if (col.gameObject.GetComponent<Platform>() == null) { // it's element ont platform, like enemy
				tolerance = 14f;
			}
			if (tip.transform.position.y < (yvalue - tolerance)) {
				bool ignoreSideHit = onMovingPlatform || (col.gameObject.GetComponent<PlatformElement>() != null && col.gameObject.GetComponent<PlatformElement>().hasCloudBehaviour());

				if (!ignoreSideHit) {
					deathImpact = col.contacts[0].point;
					Debug.Log("death impact");
					die(DEATH_TYPE.HIT_SIDE_OF_PLATFORM);
					if (col.gameObject.GetComponent<Walker>() != null && col.gameObject.GetComponent<Walker>().type == PlatformElement.TYPE.WALKER_JUMP_ON) {
						SoundManager.instance.playSound("zap");
					}
					indexTileGroup--;
					return;
				}
			}
			// A tip outside the box's x span moves the whole character onto the nearer edge at the
			// landing height. Example: a box at x 100, 32 wide, with no offset spans 84 to 116, so
			// a tip at 80 shifts 4 units right.
			if (tip.transform.position.x < xColStart) {
				Vector3 posTip = new Vector3(xColStart, yvalue, tip.transform.position.z);
				Vector3 offset = posTip - tip.transform.position;
				transform.position += offset;
			} else if (tip.transform.position.x > xColEnd) {
				Vector3 posTip = new Vector3(xColEnd, yvalue, tip.transform.position.z);
				Vector3 offset = posTip - tip.transform.position;
				transform.position += offset;
			}
			// Landings within 8 steps of takeoff, and landings on props, start no wind-up.
			if (jumpTimer >= 9 && col.gameObject.GetComponent<CharacterProp>() == null) {
				prepareJump();
				onTouchingGroundForEndless(col);

				Walker w = col.gameObject.GetComponent<Walker>();
				if (w != null) {
					col.gameObject.GetComponent<Walker>().hitOnTop();
				}
			}
		}
	}

	void repositionOnPlatform(float xColStart, float xColEnd, float yTop) {
		if (tip.transform.position.x < xColStart) {
			Vector3 posTip = new Vector3(xColStart, yTop, tip.transform.position.z);
			Vector3 offset = posTip - tip.transform.position;
			transform.position += offset;
		} else if (tip.transform.position.x > xColEnd) {
			Vector3 posTip = new Vector3(xColEnd, yTop, tip.transform.position.z);
			Vector3 offset = posTip - tip.transform.position;
			transform.position += offset;
		}
	}

	void onTouchingGroundForEndless(Collision2D col) {
		// A landing on a group with a higher index than lastScore sets the new score and bounces
		// that group's number plate. Every landing lets the danger sign decide whether to show.
		if (GlobalSettings.instance.endlessMode) {
			if (indexTileGroup > GlobalSettings.instance.lastScore) {
				GlobalSettings.instance.lastScore = indexTileGroup;

				if (col.gameObject.GetComponent<Platform>() != null) {
					Tile t = col.gameObject.GetComponent<Platform>().getTile().firstTileInGroup;
					if (t.go.GetComponent<Platform>().numberPlate != null) {
						GameObject obj = t.go.GetComponent<Platform>().numberPlate;
						if (obj != null) {
							GameController.instance.startBouncingTextEffect(obj.GetComponent<TextComponent>());
						}
					}
				} else if (col.gameObject.GetComponent<PlatformElement>() != null) {
					Tile t = col.gameObject.GetComponent<PlatformElement>().platform.getTile().firstTileInGroup;
					if (t.go.GetComponent<Platform>().numberPlate != null) {
						GameObject obj = t.go.GetComponent<Platform>().numberPlate;
						if (obj != null) {
							GameController.instance.startBouncingTextEffect(obj.GetComponent<TextComponent>());
						}
					}
				}
			}

			if (col.gameObject.GetComponent<Platform>() != null) {
				GameController.instance.dangerSignal.GetComponent<DangerSign>().showIfNeeded(col.gameObject.GetComponent<Platform>());
			} else if (col.gameObject.GetComponent<PlatformElement>() != null) {
				GameController.instance.dangerSignal.GetComponent<DangerSign>().showIfNeeded(col.gameObject.GetComponent<PlatformElement>().platform);
			}
		}
	}

	void setLockedAngle(float a) {
		// Sets both tilt fields together, so the radian value read by jump matches the degrees.
		lockedAngle = a;
		lockedAngleRadians = a * Mathf.PI / 180f;
	}

	void setLockedAngleInRadians(float a) {
		lockedAngleRadians = a;
		lockedAngle = a * 180f / Mathf.PI;
	}

	void rotateAroundPoint(float angle, bool aroundCenter=true) {
		// Sets the absolute z rotation. When not rotating about the center, it then moves the
		// character by the gap between the pin and the tip's new position.
		transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
		if (!aroundCenter) {
			Vector3 offset = tipLockedPosition - tip.transform.position;
			transform.position += offset;
		}
	}

	public void cancelNextJump() {
		body.velocity = Vector2.zero;
    }

    private void scaleObject(GameObject go, float sx, float sy, bool inverse=false) {
		// Sets x and y outright and keeps z; with inverse, y becomes the reciprocal, so 0.8
		// becomes 1.25.
		Vector3 scale = go.transform.localScale;
		scale.x = sx;
		if (inverse) {
			scale.y = 1f / sy;
		} else {
			scale.y = sy;
		}
		go.transform.localScale = scale;
	}

	/// <summary>
	/// die branches on these: the hit types trigger knock-back, and OUTSIDE_BOUNDARIES_OF_LEVEL
	/// defers its shake and sound.
	/// </summary>
	public enum DEATH_TYPE {
		GENERIC, TOO_LOW, OUTSIDE_BOUNDARIES_OF_LEVEL, HIT_SIDE_OF_POGO, HIT_SIDE_OF_PLATFORM, POGO_NOT_TOUCHING_GROUND, HIT_BY_ENEMY
	}
}
