/*
 * A placed bomb waits, flashes faster and faster, and then explodes. The explosion destroys each
 * object with a Rigidbody among the first maxFound colliders on tankLayerMask within
 * explosionRadius. Start caches the material colors and launches the Standby countdown. Update
 * enables the NavMeshObstacle once the nearest "Enemy"-tagged object is far enough away. Touching
 * anything other than the owner sets the bomb off early through OnTriggerEnter.
 */
using UnityEngine;

public class BombExplosion : MonoBehaviour
{
    public float beforeExplosionTime = 6f;
    public float explosionRadius = 5f;
    private Color _color;
    private Color _lightColor;
    private Material _material;
    private UnityEngine.AI.NavMeshObstacle _obstacle;
    public UnityEngine.ParticleSystem explosionParticle;
    public float flashingInterval = 0.3f;
    public float flashingTime = 3f;
    public int maxFound = 10;
    public LayerMask tankLayerMask;
    public GameObject owner;

    /// <summary>
    /// Returns the distance to the nearest object with the tag, skipping this bomb itself, or
    /// float.MaxValue when there are no such objects.
    /// </summary>
    private float calcDistance(string tag)
    {
        var distance = float.MaxValue;

        var targets = GameObject.FindGameObjectsWithTag(tag);

        foreach (var target in targets)
        {
            if (target != gameObject)
            {
                var tmpDistance = Vector3.Distance(target.transform.position, gameObject.transform.position);
                if (tmpDistance < distance)
                {
                    distance = tmpDistance;
                }
            }
        }

        return distance;
    }

    private void Start()
    {
        _material = gameObject.GetComponent<Renderer>().material;
        _color = _material.color;
        // Flash color is each RGB channel times 1.5 with alpha kept, so a red of 0.6 becomes 0.9.
        _lightColor = new Color(_color.r * 1.5f, _color.g * 1.5f, _color.b * 1.5f, _color.a);
        _obstacle = gameObject.GetComponent<UnityEngine.AI.NavMeshObstacle>();

        StartCoroutine(Standby());
    }

    private void Update()
    {
        // With explosionRadius 5, the obstacle turns on once the nearest enemy is farther than 15
        // units, or when no enemy exists. Nothing here turns it back off.
        if (calcDistance("Enemy") > explosionRadius * 3f)
        {
            _obstacle.enabled = true;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (owner != null && other.gameObject.Equals(owner))
        {
            return;
        }

        Explosion();
    }

    private System.Collections.IEnumerator Standby()
    {
        // With the defaults of 6 and 3, the bomb stays steady for 3 seconds before it starts
        // flashing.
        yield return new WaitForSeconds(beforeExplosionTime - flashingTime);

        var cnt = (int)(flashingTime / flashingInterval);

        // Each toggle shrinks the interval by 10%, and the loop stops once flashingTime /
        // flashingInterval reaches 500. From 0.3 and 3 that takes 38 waits, about 2.95 s in total,
        // so the explosion lands close to beforeExplosionTime.
        while (cnt < 500)
        {
            yield return new WaitForSeconds(flashingInterval);

            _material.color = _material.color.Equals(_color) ? _lightColor : _color;
            flashingInterval *= 0.9f;
            cnt = (int)(flashingTime / flashingInterval);
        }

        Explosion();
    }

    private void Explosion()
    {
        // Only up to maxFound overlapping colliders are examined; any beyond that are ignored.
        var results = new Collider[maxFound];
        var size = Physics.OverlapSphereNonAlloc(transform.position, explosionRadius, results, tankLayerMask);
        for (int i = 0; i < size; i++)
        {
            if (results[i].GetComponent<Rigidbody>())
            {
                Destroy(results[i].gameObject);
            }
        }

        // The particle system is unparented so that destroying the bomb does not cut the effect
        // short; it is destroyed on its own after its duration.
        explosionParticle.transform.parent = null;
        explosionParticle.Play();
        Destroy(explosionParticle.gameObject, explosionParticle.main.duration);

        Destroy(gameObject);
    }
}
