/*
 * Controls the player tank. Update reads the Vertical and Horizontal axes and the reticle point,
 * and FixedUpdate applies them through Rigidbody moves. The turret aims at the nearest
 * "Enemy"-tagged object while Share is held. Otherwise it aims at the point where a ray from
 * turretCamera through the reticle meets a horizontal plane.
 */
using UnityEngine;

public class TankMovement : MonoBehaviour
{
    private float _distance;
    public float movementSpeed = 12.0f;
    private float _movementInputValue;
    private Vector3 _sightInputPosition;
    private Plane _plane;
    private Rigidbody _rigidbody;
    public float turnSpeed = 180.0f;
    private float _turnInputValue;
    private Transform _turretTransform;

    public Camera turretCamera;
    public GameObject sight;

    private void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        // The prefab must contain a child path "TankRenderers/TankTurret".
        _turretTransform = _rigidbody.transform.Find("TankRenderers").Find("TankTurret");
    }

    /// <summary>
    /// Clearing input on enable keeps a stale value from moving the tank in the first physics step
    /// after controls are restored.
    /// </summary>
    public void OnEnable()
    {
        _movementInputValue = 0f;
        _turnInputValue = 0f;
    }

    private void Update()
    {
        _movementInputValue = Input.GetAxis("Vertical");
        _turnInputValue = Input.GetAxis("Horizontal");
        // Without a sight, the turret ray is cast from the screen origin.
        _sightInputPosition = sight != null ? sight.GetComponent<MousePoint>().point : Vector3.zero;
        EngineAudio();
    }

    private void EngineAudio()
    {
    }

    private void FixedUpdate()
    {
        Move();
        Turn();
    }

    private void Move()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed timestep. At full input, speed 12 and a
        // 0.02 s step, the tank moves 0.24 units per step.
        var movement = Time.deltaTime * _movementInputValue * movementSpeed * transform.forward;
        _rigidbody.MovePosition(_rigidbody.position + movement);
    }

    private void Turn()
    {
        // At 180 degrees per second and a 0.02 s step, full input turns the tank 3.6 degrees per
        // step.
        var turn = _turnInputValue * turnSpeed * Time.deltaTime;
        var turnRotation = Quaternion.Euler(0f, turn, 0f);
        _rigidbody.MoveRotation(_rigidbody.rotation * turnRotation);

        if (Input.GetButton("Share"))
        {
            GameObject target = null;
            var minDistance = float.MaxValue;

            var enemies = GameObject.FindGameObjectsWithTag("Enemy");

            foreach (var enemy in enemies)
            {
                // Comparing squared distances picks the same nearest enemy without square roots.
                var distance = (enemy.transform.position - gameObject.transform.position).sqrMagnitude;

                if (distance < minDistance)
                {
                    minDistance = distance;
                    target = enemy;
                }
            }

            if (target != null)
            {
                var targetPosition = target.transform.position;
                // Flattening the height keeps the turret turning only about the vertical axis.
                targetPosition.y = _turretTransform.position.y;
                _turretTransform.LookAt(targetPosition);
            }
        }
        else
        {
            var ray = turretCamera.ScreenPointToRay(_sightInputPosition);
            _plane.SetNormalAndPosition(Vector3.up, _turretTransform.localPosition);

            // When the ray does not meet the plane in front of it, the turret keeps its current
            // direction for this step.
            if (!_plane.Raycast(ray, out _distance))
            {
                return;
            }

            var point = ray.GetPoint(_distance);
            point.y = _turretTransform.position.y;
            _turretTransform.LookAt(point);
        }
    }
}
