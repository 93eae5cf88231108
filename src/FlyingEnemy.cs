using UnityEngine;

/*
 Note: if this enemy is not on a platform, it won't bee shown in the starting screen because
 getTile() will return null
*/
public class FlyingEnemy : EntityOnPath
{

    /// <summary>
    /// Each sprite array is indexed with timer modulo 15, so it needs at least 15 frames.
    /// </summary>
    public Sprite[] flyingSprites;
    public Sprite[] idleSprites;
    /// <summary>
    /// Read at explodeTimer / 2 for explodeTimer 1 to 39, so indexes 0 to 19 are used and 20 frames
    /// are needed.
    /// </summary>
    public Sprite[] explodeSprites;
    int timer;
    int explodeTimer;

    bool isIdle;
    float startPosY;

    public override void Start()
    {
        base.Start();
        speed = 0.9f;

        startPosY = transform.position.y;

        if (pathPoints.Count == 0)
        {
            isIdle = true;
            // Without a path the enemy hovers in place, and on an even tile column the idle cycle
            // starts 50 frames ahead, so neighbouring enemies don't bob in step.
            if (getTile().gridX % 2 == 0)
            {
                timer = 50;
            }
        }

        //sometime this crash because getTile returns null. It might means
        //that this was initialized not where the player it. Check level 9999.
        //This could also happen if this was initialized outside of the visible screen
        //in other level, have to warp around but whatever.

        //Change the platform that is at the enemy start position to the flyingEnemyOnIt mode.
        //This prevent the character falling abruptly across the screen when it loand on such
        //platforms...
        Tile tile = null;

        if (GlobalSettings.instance.endlessMode)
        {
            // Local position is divided by 16 to get grid cells, then the search starts two rows
            // below and goes down to eleven rows below for the first non-null tile.
            int x = (int)transform.localPosition.x / 16;
            int y = (int)transform.localPosition.y / 16;
            int i = 2;
            do
            {
                tile = level.grid[x, y - i];
                i++;

            }
            while (tile == null && i <= 11 && i <= y);
            
        }

        // The search only runs in endless mode, so in other modes no platform is ever marked.
        if (tile != null)
            tile.firstTileInGroup.go.GetComponent<Platform>().flyingEnemyOnIt = this;
    }

    public override void FixedUpdate()
    {

        //if exploding
        if (explodeTimer > 0)
        {

            // Frames 1 to 39 show explosion sprites, frame 40 hides the renderer, and later frames
            // only count up and return, so the normal movement never runs again.
            if (explodeTimer < 40)
            {
                sr.sprite = explodeSprites[explodeTimer / 2];
            }

            explodeTimer++;

            if (explodeTimer == 40)
            {
              sr.enabled = false;
            }

            return;

        }

        // The base update only runs while not exploding, so an exploding enemy stops on its path.
        base.FixedUpdate();

        // The sprite faces left at its normal scale and is mirrored for right.
        if (direction == DIRECTIONS.LEFT)
        {
            Vector3 d = transform.localScale;
            d.x = 1;
            transform.localScale = d;
        }
        if (direction == DIRECTIONS.RIGHT)
        {
            Vector3 d = transform.localScale;
            d.x = -1;
            transform.localScale = d;
        }

        if (isIdle)
        {
            sr.sprite = idleSprites[timer % 15];
            // The idle bob has an amplitude of 3 units and a period of 2π·16, about 100 physics
            // frames.
            float oy = Mathf.Cos(timer / 16f) * 3;
            transform.position = new Vector3(transform.position.x, startPosY + oy, transform.position.z);
        }
        else
        {
            sr.sprite = flyingSprites[timer % 15];
            transform.position = new Vector3(transform.position.x, startPosY, transform.position.z);
        }

        timer++;
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        // Any collision kills the character, whatever the other collider is, and the first contact
        // point is passed on as the impact spot.
        GameController.instance.character.deathImpact = col.contacts[0].point;
        GameController.instance.character.die(Character.DEATH_TYPE.HIT_BY_ENEMY);
        explode();
    }

    void explode()
    {
        // This guard stops a second collision from replaying the particles and sound. Turning off
        // the collider also stops new contacts.
        if (explodeTimer == 0)
        {
            explodeTimer = 1;
            GetComponent<CircleCollider2D>().enabled = false;

            //add explosion particles
            for (int i = 0; i < 5; i++)
            {
                GameObject go = Particles.instance.addParticle(Particles.instance.getFlyerParticles(), i, transform.position, 1);
                go.GetComponent<Rigidbody2D>().velocity = new Vector2(Random.Range(-80f, 80f), Random.Range(40f, 130f));
            }

            SoundManager.instance.playSound("flying_explode", 1f);
        }
    }

}
