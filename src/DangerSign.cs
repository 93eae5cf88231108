/*
 * Warning sign for the next platform group when that group carries a walker or a flying enemy.
 * showIfNeeded picks the group's first platform. FixedUpdate then follows the enemy's height, bobs
 * the sign sideways, and fades it in or out depending on how far the enemy is from the camera
 * horizontally. The warning sound plays once for each newly warned platform.
 */
using UnityEngine;

public class DangerSign : MonoBehaviour
{
	private SpriteRenderer sr;
	private float opacity = 1;
	
	private float localX;
	private float xOffset;
	
	private int fadeInTimer;
	private int fadeOutTimer;
	
	private Platform platformEnemyisOn_save;
	private Platform platformEnemyisOn;


	private void Start()
	{
		sr = GetComponent<SpriteRenderer>();
		sr.enabled = false;
		// The sign's x is set once, 8 units inside the same camera-relative distance that
		// FixedUpdate uses to decide fading.
		localX = CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio - 8;
	}
	
	
	public void showIfNeeded(Platform previousPlatform)
	{
		int nextGroupIndex = GameController.instance.character.indexTileGroup + 1;
		
		// Past the last group there is nothing ahead, so the sign fades out.
		if (nextGroupIndex >= GameController.instance.tileGroups.Count)
		{
			fadeOut();
			return;
		}
		
		Tile currTile = GameController.instance.tileGroups[nextGroupIndex];
		platformEnemyisOn = currTile.firstTileInGroup.go.GetComponent<Platform>();
		
		
		// This only enables the renderer; FixedUpdate chooses fade in or fade out on every step.
		if (platformEnemyisOn.walkerOnIt != null) 
		{
			sr.enabled = true;
		}
		
		else if (platformEnemyisOn.flyingEnemyOnIt)
		{
			sr.enabled = true;
		}
		
		else
		{
			fadeOut();
		}
	}
	
	
	private void FixedUpdate()
	{
		if (fadeInTimer > 0)
		{
			sr.enabled = true;
			opacity += 0.05f;
			if (opacity >= 1) opacity = 1;
			sr.color = new Color(1, 1, 1, opacity);
		}
		
		else if (fadeOutTimer > 0)
		{
			// Fading out is faster: 0.15 per step empties full opacity in 7 steps, while 0.05 per
			// step fills it in 20.
			opacity -= 0.15f;
			if (opacity <= 0) 
			{
				opacity = 0;
				sr.enabled = false;
			}
			sr.color = new Color(1, 1, 1, opacity);
		}
		
		
		// A horizontal bob of ±3 units with a period of about 25 steps (8π).
		xOffset = Mathf.Cos(GameController.instance.timer / 4f) * 3;
		
		float? newposy = null;
		
		if (platformEnemyisOn != null && platformEnemyisOn.walkerOnIt != null) 
		{
			// The sign sits 24 above walkers and level with flyers. The camera's y is subtracted
			// because the value is assigned as a local position.
			newposy = platformEnemyisOn.walkerOnIt.transform.position.y - Camera.main.transform.position.y + 24;
		}
		
		else if (platformEnemyisOn != null && platformEnemyisOn.flyingEnemyOnIt != null)
		{
			newposy = platformEnemyisOn.flyingEnemyOnIt.transform.position.y - Camera.main.transform.position.y;
		}
		
		if (newposy != null)
		{
				transform.localPosition = new Vector3 (localX + xOffset, newposy.Value, transform.localPosition.z);
		}
		
		
		if (platformEnemyisOn != null && platformEnemyisOn.walkerOnIt != null) 
		{
			// The enemy's x, less 12, is measured from the camera. Closer than the threshold fades
			// the sign out; otherwise it fades in.
			if (platformEnemyisOn.walkerOnIt.transform.position.x - 12 - Camera.main.transform.position.x < CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio)
			{
				fadeOut();
			}
			else
			{
				fadeIn();
			}
		}
		
		if (platformEnemyisOn != null && platformEnemyisOn.flyingEnemyOnIt != null)
		{
			if (platformEnemyisOn.flyingEnemyOnIt.transform.position.x - 12 - Camera.main.transform.position.x < CameraScaleController.instance.cameraZoomNormalSize / CameraScaleController.instance.screenRatio)
			{
				fadeOut();
			}
			else
			{
				fadeIn();
			}
		}
	}
	
	
	private void fadeIn(float _flyingEnemyHeight = 0)
	{
		// Guarding on the timer makes the repeated calls on each step harmless. The sound plays
		// only when the platform differs from the last one warned about.
		if (fadeInTimer == 0)
		{
			fadeInTimer = 1;
			fadeOutTimer = 0;
			if (platformEnemyisOn != platformEnemyisOn_save)
			{
				SoundManager.instance.playSound("danger", 0.9f);
				platformEnemyisOn_save = platformEnemyisOn;
			}
		}
	}
	
	
	private void fadeOut()
	{
		if (fadeOutTimer == 0)
		{
			fadeOutTimer = 1;
			fadeInTimer = 0;
		}
	}
}
