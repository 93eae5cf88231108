/*
 * Platform that breaks after four jumps and animates its debris. Jumps one to three swap in a
 * cracked sprite, throw small debris and start a short sideways shake. The fourth jump hides the
 * sprite and collider, throws big debris and starts the shadow fade. FixedUpdate drives the fade,
 * the shake and the shrinking of debris, and rebuild restores the sprite, collider and jump count.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrumblePlatform : Platform 
{
	public Sprite[] sprites;
	private Sprite originalSprite;
	private int jumps;
	
	public int disappearTimer;
	
	private int particleTimer;
	private float shakeTimer;
	private List<GameObject> particles = new List<GameObject>();
	
	public override void Start ()
	{
		base.Start();
		sr.color =  new Color(1, 1, 1, 1);
		originalSprite = sr.sprite;
	}

	
	public override void jumpOn (bool spread = true)
	{
		base.jumpOn(spread);
		// jumps keeps counting past 4, and later jumps change nothing. sprites needs at least
		// three entries, for jumps 1 to 3.
		jumps++;
		if (jumps < 4) 
		{
			sr.sprite = sprites[jumps - 1];
		
			// Integer Random.Range excludes its upper bound, so this gives one or two small
			// pieces, and the big-debris count below gives two or three.
			int quantity = Random.Range(1, 3);
			for (int i = 0; i < quantity; i ++)
			{
				GameObject particle = Particles.instance.addParticle(Particles.instance.getSmallCrumbleParticles(), Random.Range(0, 6), transform.position + new Vector3(Random.Range(0, 32), Random.Range(0, -32), 0), 1);
				// addParticle may return nothing. Only returned particles are tracked, and each
				// spawn restarts the debris countdown.
				if (particle)
				{
					Rigidbody2D rb = particle.GetComponent<Rigidbody2D>();
					rb.velocity = new Vector3(Random.Range(-60.0f, 60.0f), Random.Range(0, 90.0f));
					particles.Add(particle);
					particleTimer = 1;
				}
			}
			
			SoundManager.instance.playSound("crumble", 0.65f);
		}
		
		if (jumps == 4 && disappearTimer == 0) 
		{
			disappear();
			
			int quantity = Random.Range(2, 4);
			for (int i = 0; i < quantity; i ++)
			{
				GameObject particle = Particles.instance.addParticle(Particles.instance.getBigCrumbleParticles(), Random.Range(0, 7), transform.position + new Vector3(Random.Range(6, 26), Random.Range(-6, -28), 0), 1);
				if (particle)
				{
					Rigidbody2D rb = particle.GetComponent<Rigidbody2D>();
					rb.velocity = new Vector3(Random.Range(-50.0f, 50.0f), Random.Range(0, 100.0f));
					particles.Add(particle);
					particleTimer = 1;
				}
			}
			
			GameController.instance.screenShake(5, 5);
			SoundManager.instance.playSound("crumble");
		}
		
		
		if (jumps < 4 && shakeTimer == 0)
		{
			shakeTimer = 1;
		}
	}
	
	
	public void FixedUpdate()
	{
		if (disappearTimer > 0) 
		{
			disappearTimer ++;
			// Only the group's first tile updates the shadow and number plate. The shadow's height
			// reaches 0 at step 7, and its alpha reaches 0 at step 35.
			if (tile.firstTileInGroup == tile)
			{
				foreach (SpriteRenderer sr in shadowContainer.GetComponentsInChildren<SpriteRenderer>())
				{
					sr.material.color = new Color(1, 1, 1, 1 - disappearTimer / 35.0f);
				}
				
				Vector3 scale = shadowContainer.transform.localScale;
				scale.y = 1 - disappearTimer / 7.0f;
				if (scale.y <= 0) scale.y = 0;
				
				shadowContainer.transform.localScale = scale;
			}
			if (tile.firstTileInGroup == tile && numberPlate != null)
			{
				numberPlate.SetActive(false);
			}
		}
		
		
		if (shakeTimer > 0)
		{
			// A cosine wobble with a shrinking amplitude: about 44 / 13 ≈ 3.4 px at step 1 and 24
			// / 13 ≈ 1.8 px at step 21. At step 22 the tile snaps back to its grid x.
			float newPX = Mathf.Cos(shakeTimer * 1.05f) * (45 - shakeTimer) / 13.0f;
			tile.go.transform.localPosition = new Vector3(tile.gridX * 16 + newPX, transform.localPosition.y, transform.localPosition.z);
			shakeTimer ++;
			if (shakeTimer == 22)
			{
				tile.go.transform.localPosition = new Vector3(tile.gridX * 16, transform.localPosition.y, transform.localPosition.z);
				shakeTimer = 0;
			}
		}
		
		
		bool particleRemoved = false;
		for (int i = particles.Count - 1; i >= 0; i--) 
		{
			// Debris waits until 35 steps after the latest spawn, then shrinks by 0.07 a step
			// until it is removed. Its scale is reset to 1 as it is handed back to Particles.
			if (particleTimer >= 35)
			{
				Vector3 scale = particles[i].transform.localScale;
				scale.x -= 0.07f;
				scale.y = scale.x;
				if (scale.x <= 0)
				{
					Particles.instance.removeParticle(particles[i]);
					particleRemoved = true;
					scale.x = 1;
					scale.y = 1;
					particles[i].transform.localScale = scale;
					particles.RemoveAt(i);
					
				}
				else particles[i].transform.localScale = scale;
			}
		}
		// Once all debris is gone the timer stops, leaving later spawns to restart it.
		if (particleRemoved && particles.Count == 0) particleTimer = 0;
		
		if (particleTimer > 0) particleTimer++;
	}
	
	
	private void disappear()
	{
		sr.enabled = false;
		gameObject.GetComponent<BoxCollider2D>().enabled = false;
		if (disappearTimer == 0) disappearTimer = 1;
	}
	
	
	public void rebuild()
	{
		sr.enabled = true;
		sr.sprite = originalSprite;
		jumps = 0; 
		gameObject.GetComponent<BoxCollider2D>().enabled = true;
		disappearTimer = 0;
	}
}
