using UnityEngine;

/// <summary>
/// Loops a decoration's frames: a fan turns a frame each step, a machine every fourth.
/// </summary>
public class SimpleAnim : MonoBehaviour 
{
	public Sprite[] sprites;
	private SpriteRenderer sr;
	private int timer;
	private int stepsPerFrame;
	
	
	public void setup(string animName)
	{
		sr = GetComponent<SpriteRenderer>();
		stepsPerFrame = animName == "fan" ? 1 : 4;
		timer = 1;
	}
	
	
	private void FixedUpdate()
	{
		if (timer > 0)
		{
			sr.sprite = sprites[timer / stepsPerFrame % sprites.Length];
			timer ++;
		}
	}
}
