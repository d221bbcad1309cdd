/*
 * Controls one obstacle. Big types (big rock and the wood, electric and metal traps) are scaled to
 * the camera width at start. Any particle hit plays a shared death burst and fades the sprite,
 * then after 3 seconds deactivates it and restores color and collider so it can be handed out
 * again as an inactive pooled object.
 */
using DG.Tweening;
using UnityEngine;

public class Obstacle : MonoBehaviour 
{
    private SpriteRenderer _spriteRenderer;
    private Collider2D _collider2D;
    private LevelManager.ObstacleType _obstacleType;

    private bool bigObstacle;

	void Start () 
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
		_collider2D = GetComponent<Collider2D>();
	    _obstacleType = GetComponent<ElementScript>()._obstacleType;

        if (_obstacleType == LevelManager.ObstacleType.bigRock ||
            _obstacleType == LevelManager.ObstacleType.woodTrap ||
            _obstacleType == LevelManager.ObstacleType.electricTrap ||
            _obstacleType == LevelManager.ObstacleType.metalTrap)
        {
            bigObstacle = true;
        }

	    if (bigObstacle)
	    {
            VO_ResizeSprite(gameObject);
        }
	}

	/// <summary>
	/// Any particle system hit kills the obstacle, and a hit from FireParticle also stops that
	/// system; the collider is disabled at once so the dying obstacle takes no further hits.
	/// </summary>
	private void OnParticleCollision(GameObject other)
	{
	    if (other.name == "FireParticle")
	    {
	        other.GetComponent<ParticleSystem>().Stop();
	    }
        StartCoroutine(DieAnim());
        _collider2D.enabled = false;
    }

    System.Collections.IEnumerator DieAnim()
    {
        // Divisor for the burst's leftward offset: half a unit for small obstacles, a full unit
        // for big ones, which also get a 3× burst.
        var particlePos = 2;

        if (bigObstacle)
        {
            GameManager.instance.obstacleDeadParticle.transform.localScale = new Vector3(3, 3, 3);
            particlePos = 1;
        }
        else
        {
            GameManager.instance.obstacleDeadParticle.transform.localScale = Vector3.one;
        }

        // The burst is one shared GameManager particle system, so it moves to whichever obstacle
        // died last.
        GameManager.instance.obstacleDeadParticle.transform.position = transform.position - Vector3.right / particlePos;
        GameManager.instance.obstacleDeadParticle.Play();

        gameObject.GetComponent<SpriteRenderer>().DOColor(new Color(0,0,0,0),1f);

        // The wait outlasts the 1-second fade before the object is hidden.
        yield return new WaitForSeconds(3f);

        gameObject.SetActive(false);
        // Restores what DieAnim changed so a reused object starts visible and collidable.
        ResetObstacle();
    }

    void ResetObstacle()
    {
        _spriteRenderer.color = Color.white;
        _collider2D.enabled = true;
    }

    void VO_ResizeSprite(GameObject gameobjectToResize)
    {
        SpriteRenderer spriteRenderer = gameobjectToResize.GetComponent<SpriteRenderer>();

        float width = spriteRenderer.sprite.bounds.size.x;

        // Visible world width comes from the orthographic camera: size 5 on 1080×1920 gives height
        // 10 and width 5.625, so a sprite 2.5 units wide gets scale 2.25 × 1.01 ≈ 2.27 on X and Y
        // and spans slightly wider than the screen.
        float worldHeight = Camera.main.orthographicSize * 2.0f;
        float worldWidth = worldHeight / Screen.height * Screen.width;

        spriteRenderer.transform.localScale = new Vector3(worldWidth / width * 1.01f, worldWidth / width * 1.01f, 1);
    }
}
