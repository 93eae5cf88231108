/*
 * Animates a scene-change wipe. fadeIn shrinks a large sprite toward the centre while fading it
 * in, bounces it back to full size and fills the solid centre. It then loads the requested scene,
 * either directly or through an async load with a loading animation. In the next scene the
 * controller starts in FADE_OUT: it clears the centre, shrinks slightly, then grows the sprite off
 * screen and deactivates itself. Other screens reach it through the static instance, and
 * seeTransition lets them hide one fade-out.
 */
using UnityEngine;
using System.Collections;

public class TransitionController : MonoBehaviour 
{
    public static TransitionController instance;
    public static bool seeTransition = true;

	private const float scaleSpeed = 0.8f;
	private const float scaleBounceSpeed = 0.05f;
	private const float opacityFadeSpeed = 0.04f;
	
	public enum PHASE {FADE_IN, FADE_OUT};
	
	public const string GAME = "game";
	public const string TITLE_SCREEN = "title screen";
	public const string LEVEL_SELECT = "level selection";
	public const string ENDING = "ending";
	
	public GameObject solidCenter;
	
	public PHASE transitionPhase = PHASE.FADE_OUT;
	
	private string nextScene;
	private AsyncOperation asyncOp;
	private bool hasCalledCoroutine;
	
	private float centerOpacity = 1;
	private float opacity = 1;
	
	public bool endScaleDown;
	public bool startScaleUp;
	
	private float currentScale = 1;
	private float xOffsetScale = 13.2f;
	
	public GameObject loadingAnim;
	public Sprite[] loadingSprites;
	private int timer;
	
	// Use this for initialization
	void Start () 
	{
		// instance is assigned in Start, so it is reachable only after this scene's Start has run.
		instance = this;
		setScale(currentScale);
		solidCenter.GetComponent<SpriteRenderer>().color = new Color(1,1,1,centerOpacity);

		startScaleUp = true;

        // When seeTransition is false both sprites are hidden, and the flag is set back to true so
        // only one transition is skipped.
        if (!seeTransition)
        {
            GetComponent<SpriteRenderer>().enabled = false;
            solidCenter.GetComponent<SpriteRenderer>().enabled = false;
            seeTransition = true;
        }
	}
	
	void setScale(float s)
	{
		Vector3 scale = transform.localScale;
		scale.x = s;
		scale.y = s;
		transform.localScale = scale;
	}
    
	public void fadeIn(string scene = GAME)
	{
		// Repeated calls are ignored during a fade-in, so the first requested scene wins.
		if(transitionPhase == PHASE.FADE_IN)return;
		
		nextScene = scene;
		gameObject.SetActive(true);
		transitionPhase = PHASE.FADE_IN;
		endScaleDown = false;
		opacity = 0;
		
		GetComponent<SpriteRenderer>().enabled = true;
		solidCenter.GetComponent<SpriteRenderer>().enabled = true;

        SoundManager.instance.playSound("transition", 0.4f);
    }
	
	void Update () 
	{
		timer ++;
		
		if(loadingAnim)
		{
			// timer advances twice a frame while a loading animation exists, so the sprite
			// alternates every 4 frames between the first two loadingSprites.
			timer++;
			loadingAnim.GetComponent<SpriteRenderer>().sprite = loadingSprites[(timer / 8)%2];
		}
		
		if(transitionPhase == PHASE.FADE_IN)
		{
			if(!endScaleDown)
			{
				currentScale -= scaleSpeed;

				// Each shrinking frame shifts left by xOffsetScale; the bounce phase later snaps
				// the position back to the origin.
				transform.Translate(new Vector2(-xOffsetScale, 0));
				
				// Starting from 15, the scale drops 0.8 a frame and falls below 5.5 after 12
				// frames; opacity then reaches 1 in 7 more.
				if(currentScale<5.5f)
				{
					opacity+= 0.15f;
					if(opacity>1)opacity=1;
				}
				
				GetComponent<SpriteRenderer>().color = new Color(1,1,1,opacity);
		
				setScale(currentScale);

				// The scale reaches 0.85 after 18 frames and is clamped there. It then grows back
				// by 0.05 a frame, about three frames to reach 1.
				if(currentScale <= 0.85f)
				{
					currentScale = 0.85f;
					endScaleDown = true;
					
					setScale(currentScale);

					transform.Translate(new Vector2(+xOffsetScale, 0));


				}
			}
			else
			{
				transform.localPosition = new Vector3(0,0,transform.localPosition.z);
				
				currentScale += scaleBounceSpeed;
				setScale(currentScale);
				
				if(currentScale >= 1)
				{
					currentScale = 1;
					setScale(currentScale);
					
					// At full size the centre gains 0.04 alpha a frame, so it takes about 25
					// frames to become opaque.
					centerOpacity += opacityFadeSpeed;
					solidCenter.GetComponent<SpriteRenderer>().color = new Color(1,1,1,centerOpacity);
					
					if(centerOpacity >= 1)
					{
						solidCenter.GetComponent<SpriteRenderer>().color = new Color(1,1,1,centerOpacity);
		
		                // Without a loading animation the scene loads synchronously after unused
		                // assets are unloaded and garbage is collected. Otherwise the spinner
		                // shows and LoadLevel starts once, guarded by hasCalledCoroutine.
		                if (loadingAnim == null)
						{
							Resources.UnloadUnusedAssets();
							System.GC.Collect();
							Application.LoadLevel(nextScene);
						}
						else
						{
							if(!hasCalledCoroutine)
							{
								loadingAnim.GetComponent<SpriteRenderer>().enabled = true;
								StartCoroutine("LoadLevel");
					
								hasCalledCoroutine = true;
							}
						}
					}
				}
			}
		}
		else
		if(transitionPhase == PHASE.FADE_OUT)
		{
			if(loadingAnim)
			{
				loadingAnim.GetComponent<SpriteRenderer>().enabled = false;
			}
			
			// The solid centre clears first, and the scaling steps wait until it is fully
			// transparent.
			centerOpacity -= opacityFadeSpeed;
			if(centerOpacity<=0)centerOpacity=0;
			solidCenter.GetComponent<SpriteRenderer>().color = new Color(1,1,1,centerOpacity);
			
			if(centerOpacity <= 0)
			{
				// startScaleUp, set in Start, makes the sprite shrink from 1 to 0.85 before the
				// outward growth.
				if(startScaleUp)
				{
					currentScale -= scaleBounceSpeed;
					setScale(currentScale);
					
					if(currentScale <= 0.85f)
					{
						currentScale = 0.85f;
						setScale(currentScale);
						
						startScaleUp = false;
					}
				}
				else
				{
					transform.Translate(new Vector2(xOffsetScale, 0));

					// The sprite grows 0.8 a frame while moving right, and past scale 2 it loses
					// 0.15 alpha a frame. Starting from 0.85 it hits the cap of 15 after 18
					// frames.
					currentScale += scaleSpeed;
					
					if(currentScale>2)
					{
						opacity-=0.15f;
						GetComponent<SpriteRenderer>().color = new Color(1,1,1,opacity);
					}
					
					if(currentScale >= 15)currentScale = 15;
					
					setScale(currentScale);
					
					// The cap makes this exact match possible. The last shift cancels this frame's
					// move before the object is deactivated.
					if(currentScale == 15)
					{
						transform.Translate(new Vector2(-xOffsetScale, 0));
						gameObject.SetActive(false);
					}
				}
			}
		}
	}
	
	IEnumerator LoadLevel()
    {
		asyncOp = Application.LoadLevelAsync(nextScene);
		yield return asyncOp;
	}

}
