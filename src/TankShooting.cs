/*
 * Handles the player tank's weapons. Held Fire1 fires shells in bursts and held Bomb drops bombs,
 * using the same timer rules as EnemyMovement. Each shell and bomb is given this tank as owner.
 */
using UnityEngine;

public class TankShooting : MonoBehaviour
{
    public float bombInterval = 2.0f;
    private float _bombingTimer;
    public float coolDownTime = 1.0f;
    private int _counter;
    public GameObject bomb;
    public Transform fireTransform;
    private bool _fired;
    public float lunchForce = 30.0f;
    public int maxRapidFire = 5;
    private MeshRenderer[] _renderers;
    private float _shootingTimer;
    public Rigidbody shell;
    public float shellSize = 1.0f;
    public float shotInterval = 0.2f;

    /// <summary>
    /// Zeroed timers mean the first shot waits more than shotInterval and the first bomb more than
    /// bombInterval.
    /// </summary>
    private void InitTimerAndCounter()
    {
        _shootingTimer = 0f;
        _bombingTimer = 0f;
        _counter = 0;
    }

    private void Start()
    {
        InitTimerAndCounter();
        _renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
    }

    private void Update()
    {
        _shootingTimer += Time.deltaTime;
        _bombingTimer += Time.deltaTime;

        if (Input.GetButton("Bomb") && _bombingTimer > bombInterval)
        {
            _bombingTimer = 0f;
            Bomb();
        }

        // With the defaults and Fire1 held, five shots come roughly 0.2 s apart. The counter is
        // then full until more than 1 s has passed since the last shot. The timer is clamped at 1
        // s, above 0.2, so the next burst starts at once.
        if (_shootingTimer > coolDownTime)
        {
            _counter = 0;
            _shootingTimer = coolDownTime;
        }

        if (Input.GetButton("Fire1") && _counter < maxRapidFire && _shootingTimer > shotInterval)
        {
            _shootingTimer = 0f;
            _counter++;
            Fire();
        }
    }

    private void Fire()
    {
        var shellInstance = Instantiate(shell, fireTransform.position, fireTransform.rotation);
        // lunchForce, set from TankManager's defaultLunchForce in Setup, is used directly as the
        // shell's speed.
        shellInstance.velocity = lunchForce * fireTransform.forward;
        var oldScale = gameObject.transform.localScale;
        shellInstance.gameObject.transform.localScale =
            new Vector3(shellSize * oldScale.x, shellSize * oldScale.y, shellSize * oldScale.z);
        shellInstance.GetComponent<ShellExplosion>().owner = gameObject;
    }

    private void Bomb()
    {
        var bombInstance = Instantiate(bomb, transform.position, transform.rotation);
        bombInstance.GetComponent<BombExplosion>().owner = gameObject;
        // The bomb is tinted with this tank's color from its first child renderer.
        bombInstance.GetComponent<Renderer>().material.color = _renderers[0].material.color;
    }
}
