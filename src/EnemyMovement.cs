/*
 * An AI tank steers toward the "Player"-tagged object with a NavMeshAgent and moves through its
 * Rigidbody while aiming the turret at it. When the first collider along a ray toward the player
 * is the player, it fires bursts of shells. Otherwise it drops bombs on a timer. Awake sets the
 * base tuning values before GameManager scales them. Start finds the target once, so a tank
 * spawned before the player exists never gets one.
 */
using UnityEngine;
using UnityEngine.AI;

public class EnemyMovement : MonoBehaviour
{
    private int _counter;
    private NavMeshAgent _agent;
    private float _bombingTimer;
    private Rigidbody _rigidbody;
    private GameObject _target;
    private Transform _turretTransform;
    private MeshRenderer[] _renderers;
    private float _shootingTimer;
    public GameObject bomb;
    public float bombInterval;
    public float coolDownTime;
    public Transform fireTransform;
    public float lunchForce;
    public int maxRapidFire;
    public Rigidbody shell;
    public float shellSize;
    public float shotInterval;

    private void Awake()
    {
        // These assignments overwrite any inspector values on every new instance, so each round's
        // scaling starts from the same numbers.
        bombInterval = 2.0f;
        coolDownTime = 1.0f;
        lunchForce = 30.0f;
        maxRapidFire = 5;
        shellSize = 1.0f;
        shotInterval = 0.2f;
    }

    private void Start()
    {
        _rigidbody = GetComponent<Rigidbody>();
        _target = GameObject.FindGameObjectWithTag("Player");
        _turretTransform = _rigidbody.transform.Find("TankRenderers").Find("TankTurret");
        _renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        _agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        // With updatePosition off, the agent only computes steps. Update applies nextPosition
        // through MovePosition, so the Rigidbody does the actual moving.
        _agent.updatePosition = false;
        _counter = 0;
        // Starting the bomb timer at the full interval lets the first bomb drop on the first frame
        // without line of sight.
        _bombingTimer = bombInterval;
        _shootingTimer = 0f;
    }

    private void Update()
    {
        _shootingTimer += Time.deltaTime;
        _bombingTimer += Time.deltaTime;

        // After coolDownTime passes with no shot, the burst counter resets. The timer is clamped
        // at coolDownTime, which stays above shotInterval, so the next shot can fire at once.
        if (_shootingTimer > coolDownTime)
        {
            _counter = 0;
            _shootingTimer = coolDownTime;
        }

        // Once the player is destroyed this test fails, and the tank stops moving and attacking.
        if (_target)
        {
            _turretTransform.LookAt(_target.transform.position);
            _agent.destination = _target.transform.position;
            _rigidbody.MovePosition(_agent.nextPosition);

            Physics.Raycast(gameObject.transform.position,
                (_target.transform.position - gameObject.transform.position).normalized,
                out var hit);

            if (hit.collider.CompareTag("Player"))
            {
                // With maxRapidFire 5 and shotInterval 0.2, the tank fires five shots a little
                // over 0.2 s apart. It then waits until more than coolDownTime has passed since
                // its last shot.
                if (_counter < maxRapidFire && _shootingTimer > shotInterval)
                {
                    _counter++;
                    _shootingTimer = 0f;
                    Fire();
                }
            }
            else if (_bombingTimer >= bombInterval)
            {
                _bombingTimer = 0f;
                Bomb();
            }
        }
    }

    private void Fire()
    {
        var shellInstance = Instantiate(shell, fireTransform.position, fireTransform.rotation);

        // lunchForce is assigned directly as the shell's speed along the muzzle direction, not
        // applied as a physics force.
        shellInstance.velocity = lunchForce * fireTransform.forward;
        var oldScale = gameObject.transform.localScale;
        shellInstance.gameObject.transform.localScale =
            new Vector3(shellSize * oldScale.x, shellSize * oldScale.y, shellSize * oldScale.z);
        // Setting the owner lets the shell recognize collisions with the tank that fired it.
        shellInstance.GetComponent<ShellExplosion>().owner = gameObject;
    }

    private void Bomb()
    {
        var bombInstance = Instantiate(bomb, transform.position, transform.rotation);
        bombInstance.GetComponent<BombExplosion>().owner = gameObject;
        // The bomb takes the tank's color from its first child renderer, which TankManager.Setup
        // paints with tankColor.
        bombInstance.GetComponent<Renderer>().material.color = _renderers[0].material.color;
    }
}
