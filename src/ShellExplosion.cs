/*
 * A shell that bounces off surfaces up to maxReflection times and explodes on tanks, on other
 * shells, or on the hit after its last bounce. Start makes the collider a trigger for 0.1 s and
 * schedules destruction after maxLifeTime whatever happens. Each bounce reflects the velocity,
 * turns the shell to face its new path, and freezes rotation until contact ends.
 */
using UnityEngine;

public class ShellExplosion : MonoBehaviour
{
    private int _reflection;
    private Rigidbody _rigidbody;
    public float maxLifeTime = 3f;
    public int maxReflection = 1;
    public ParticleSystem explosionParticle;
    public GameObject owner;

    private void Start()
    {
        _reflection = 0;
        _rigidbody = gameObject.GetComponent<Rigidbody>();

        // While the collider is a trigger, the shell passes through whatever it overlaps at spawn;
        // it becomes solid after 0.1 s.
        EnableColliderTrigger();
        Invoke("DisableColliderTrigger", 0.1f);

        Destroy(gameObject, maxLifeTime);
    }

    private void DisableColliderTrigger()
    {
        gameObject.GetComponent<Collider>().isTrigger = false;
    }

    private void EnableColliderTrigger()
    {
        gameObject.GetComponent<Collider>().isTrigger = true;
    }

    private void OnCollisionExit(Collision other)
    {
        _rigidbody.freezeRotation = false;
    }

    private void OnCollisionEnter(Collision other)
    {
        // A hit on the owner destroys the shell, and the owner's velocity is cleared so the impact
        // gives it no push.
        if (other.gameObject.Equals(owner))
        {
            other.rigidbody.isKinematic = true;
            Destroy(gameObject);
            other.rigidbody.isKinematic = false;
            other.rigidbody.velocity = Vector3.zero;
            return;
        }

        var isTank = LayerMask.LayerToName(other.gameObject.layer).Equals("Tank");
        var isShell = other.gameObject.tag.Equals("Shell");

        // With maxReflection 1, the first wall hit bounces and raises _reflection to 1, and the
        // next hit explodes.
        if (isTank || isShell || _reflection >= maxReflection)
        {
            // Destroy takes effect at the end of the frame, so the bounce code below still runs on
            // this hit.
            Destroy(gameObject);

            if (isTank)
            {
                Destroy(other.gameObject);
            }

            // The effect is unparented so it can keep playing after the shell is gone, and it is
            // removed after its duration.
            explosionParticle.transform.parent = null;
            explosionParticle.Play();

            Destroy(explosionParticle.gameObject, explosionParticle.main.duration);
        }

        var dir = _rigidbody.velocity;
        var normal = other.contacts[0].normal;
        var speedIntoSurface = Mathf.Abs(Vector3.Dot(dir, normal));
        // Example: velocity (10, 0, 0) against normal (-1, 0, 0) gives |v·n| = 10, so the new
        // velocity is (10, 0, 0) + 20 × (-1, 0, 0) = (-10, 0, 0).
        var reflected = dir + 2 * speedIntoSurface * normal;
        _rigidbody.velocity = reflected;
        gameObject.transform.LookAt(_rigidbody.position + reflected);
        _reflection++;
        _rigidbody.freezeRotation = true;
    }
}
