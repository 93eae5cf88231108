/*
 * Animated coin that is collected once when any trigger collider enters it. Its idle frames follow
 * the global game timer, so all coins stay in step. Collecting starts a local timer that steps
 * through the collect frames and then deactivates the object.
 */
using UnityEngine;

public class Coin : MonoBehaviour 
{
	public Sprite[] sprites;
	public Sprite[] collectSprites;
	private SpriteRenderer sr;
	public int xT;
	public int yT;
	private int collectTimer;
	
	
	private void Start () 
	{
		sr = GetComponent<SpriteRenderer>();
		transform.Translate(new Vector2(16, -16));
	}
	
	
	private void FixedUpdate () 
	{
		if (collectTimer > 0)
		{
			// Timers 1 to 17 give indices 0 to 8, so collectSprites needs at least 9 entries.
			sr.sprite = collectSprites[(collectTimer - 1) / 2];
			collectTimer++;
			if (collectTimer == 18)gameObject.SetActive(false);
		}
		else
		{
			sr.sprite = sprites[GameController.instance.timer / 2 % 20];
		}
	}
	
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		collect();
	}
	
	
	private void collect()
	{
		if (collectTimer == 0)
		{
			collectTimer = 1;
			GlobalSettings.instance.addCoinCollected(1, true, xT, yT);
			GameController.instance.updateCoinCounter();
			SoundManager.instance.playSound("coin");
		}
	}
}
