using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools of short-lived objects: debris, cars and street lights. A pool holds inactive copies, one
/// per sprite and copy, that are switched on where needed and off again instead of being made and
/// destroyed.
/// </summary>
public class Particles : MonoBehaviour 
{
	private const int STREET_LIGHT_COPIES = 3;
	private const int CAR_COPIES = 2;
	private const int SMALL_CRUMBLE_COPIES = 3;
	private const int BIG_CRUMBLE_COPIES = 2;
	private const int FLYER_COPIES = 2;
	private const int CHARACTER_PROP_COPIES = 1;
	// Debris this far below the bottom of the view is out of play and goes back to its pool.
	private const float FALLEN_MARGIN = 200;
	
	public static Particles instance;
	
	public GameObject[] streetLightPrefabs;
	public Sprite[] carSprites;
	public Sprite[] smallCrumbleSprites;
	public Sprite[] bigCrumbleSprites;
	public Sprite[] flyerSprites;
	public Sprite[] characterPropSprites;
	
	public GameObject[] streetLights;
	private GameObject[] cars;
	private GameObject[] smallCrumbles;
	private GameObject[] bigCrumbles;
	private GameObject[] flyers;
	private GameObject[] characterProps;
	
	// The sprite (or prefab) index each pooled object was made for.
	private Dictionary<GameObject, int> indexes = new Dictionary<GameObject, int>();
	private List<GameObject> bodies = new List<GameObject>();
	
	
	private void Awake()
	{
		instance = this;
		
		for (int i = 0; i < streetLightPrefabs.Length; i ++)
		{
			for (int c = 0; c < STREET_LIGHT_COPIES; c ++)
			{
				GameObject go = Instantiate(streetLightPrefabs[i]);
				addToPool(ref streetLights, go, i);
			}
		}
		
		addToPool(ref cars, carSprites, CAR_COPIES, false);
		addToPool(ref smallCrumbles, smallCrumbleSprites, SMALL_CRUMBLE_COPIES, true);
		addToPool(ref bigCrumbles, bigCrumbleSprites, BIG_CRUMBLE_COPIES, true);
		addToPool(ref flyers, flyerSprites, FLYER_COPIES, true);
		addToPool(ref characterProps, characterPropSprites, CHARACTER_PROP_COPIES, true);
	}
	
	
	/// <summary>
	/// Adds copies of each sprite to the pool, sprite by sprite, each with a Rigidbody2D when
	/// physics is asked for.
	/// </summary>
	public void addToPool(ref GameObject[] pool, Sprite[] sprites, int copies, bool physics)
	{
		// Sprites added to a pool that already has some are numbered after them.
		int first = 0;
		if (pool != null)
		{
			foreach (GameObject go in pool)
			{
				if (indexes[go] >= first) first = indexes[go] + 1;
			}
		}
		
		for (int i = 0; i < sprites.Length; i ++)
		{
			for (int c = 0; c < copies; c ++)
			{
				GameObject go = new GameObject(sprites[i].name);
				go.AddComponent<SpriteRenderer>().sprite = sprites[i];
				if (physics)
				{
					go.AddComponent<Rigidbody2D>();
					bodies.Add(go);
				}
				addToPool(ref pool, go, first + i);
			}
		}
	}
	
	
	private void addToPool(ref GameObject[] pool, GameObject go, int index)
	{
		go.transform.parent = transform;
		go.SetActive(false);
		indexes[go] = index;
		
		List<GameObject> list = new List<GameObject>();
		if (pool != null) list.AddRange(pool);
		list.Add(go);
		pool = list.ToArray();
	}
	
	
	/// <summary>
	/// Switches on free copies of the sprite at index, as many as asked, at position and returns
	/// the last one switched on; null when every copy is in use.
	/// </summary>
	public GameObject addParticle(GameObject[] pool, int index, Vector3 position, int copies = 1)
	{
		GameObject last = null;
		for (int i = 0; i < pool.Length && copies > 0; i ++)
		{
			if (pool[i].activeInHierarchy || indexes[pool[i]] != index) continue;
			
			pool[i].transform.position = position;
			Rigidbody2D body = pool[i].GetComponent<Rigidbody2D>();
			if (body != null)
			{
				body.velocity = Vector2.zero;
			}
			pool[i].SetActive(true);
			last = pool[i];
			copies --;
		}
		return last;
	}
	
	
	public void removeParticle(GameObject particle)
	{
		particle.SetActive(false);
	}
	
	
	private void FixedUpdate()
	{
		if (Camera.main == null) return;
		float bottom = Camera.main.transform.position.y - Camera.main.orthographicSize - FALLEN_MARGIN;
		for (int i = 0; i < bodies.Count; i ++)
		{
			if (bodies[i].activeInHierarchy && bodies[i].transform.position.y < bottom)
			{
				removeParticle(bodies[i]);
			}
		}
	}
	
	
	public GameObject[] getCarParticles()
	{
		return cars;
	}
	
	
	public GameObject[] getSmallCrumbleParticles()
	{
		return smallCrumbles;
	}
	
	
	public GameObject[] getBigCrumbleParticles()
	{
		return bigCrumbles;
	}
	
	
	public GameObject[] getFlyerParticles()
	{
		return flyers;
	}
	
	
	public GameObject[] getCharacterPropParticles()
	{
		return characterProps;
	}
}
