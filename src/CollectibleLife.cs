/*
 * Extra-life pickup that is collected once on any trigger enter. Its idle frames cycle over 22
 * entries of the global timer. Collecting adds a life, refreshes the counter and plays the collect
 * frames before the object deactivates.
 */
using UnityEngine;

public class CollectibleLife : MonoBehaviour 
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
			sr.sprite = collectSprites[(collectTimer - 1) / 2];
			collectTimer++;
			if (collectTimer == 18)gameObject.SetActive(false);
		}
		else
		{
			sr.sprite = sprites[GameController.instance.timer / 2 % 22];
		}
	}
	
	
	private void OnTriggerEnter2D(Collider2D other)
	{
		collect();
	}
	
	
	private void collect()
	{
		// The zero check stops repeated triggers during the animation from adding more lives.
		if (collectTimer == 0)
		{
			collectTimer = 1;
			GlobalSettings.instance.addLifeCollected(1);
			GameController.instance.updateLifeCounter();
			SoundManager.instance.playSound("pickup_life");
		}
	}
}
