/*
 * Makes a camera trail a target point. Each LateUpdate eases its height toward target.y plus
 * height and its yaw toward the heading from SetMoveDirection. It then places the camera
 * usedDistance behind the target along that yaw and aims at a smoothed SetLookAtTarget point
 * raised by lookAtHeight. Initialize returns the camera to the pose captured in Awake and zeroes
 * all tracking state.
 */
using UnityEngine;

public class SmoothFollow2: MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static SmoothFollow2 Instance;

    public float lookAtHeight;
    public float distance = 20f;
    public float height = 5f;
    public float heightDamping = 2f;
    public float rotationDamping = 0.3f;
    public float distanceDamping;
    public float distanceMultiplier;

    private Vector3 lookAtVector;
    public float usedDistance;
    public float wantedYRotationAngle;
    private float wantedHeight;
    public float currentYRotationAngle;
    private float currentHeight;
    public Vector3 wantedPosition;
    private Vector3 lastTargetPos;
    private Vector3 dir = Vector3.zero;
    private float deltaTime = 0.016f;
    private float time = 1f;
    private Vector3 p1, p2;
    private Vector3 lookAtPoint;
    public Vector3 offset;
    private Vector3 direction;
    private Vector3 lookAtTarget;
    public Vector3 target;

    public bool endAnimatioin;

    private Vector3 initPos;
    private Quaternion initRot;

    void OnDestroy()
    {

    }

    void Awake()
    {
        Instance = this;

        initPos = transform.position;
        initRot = transform.rotation;
    }

    void GameManager_NextLevel()
    {
        Initialize();
    }

    void GameManager_Restart()
    {
        Initialize();
    }

    void Initialize()
    {
        usedDistance = distance;

        transform.position = initPos;
        transform.rotation = initRot;
        wantedYRotationAngle = currentYRotationAngle = 0;
        // lastTargetPos and target both become zero, so the next LateUpdate sees no horizontal
        // move and keeps the yaw at 0 until the target shifts.
        lookAtTarget = offset = direction = target = lastTargetPos = wantedPosition = p1 = p2 = Vector3.zero;
        lookAtVector = new Vector3(0, lookAtHeight, 0);
        
        this.transform.LookAt(Vector3.forward * 10 + lookAtVector, Vector3.up);
        endAnimatioin = false;
       
    }
    void Start()
    {


    }

    public void SetTarget(Vector3 target)
    {
        this.target = target;
    }

    public void SetLookAtTarget(Vector3 lookAtTarget)
    {
        this.lookAtTarget = lookAtTarget;
    }

    public void SetMoveDirection(Vector3 direction)
    {
        this.direction = direction;
    }

    //Smoothly follows character


    void LateUpdate()
    {
        deltaTime = Time.smoothDeltaTime;
        //Remeber to add time step delta time to keep it frame rate independent
        wantedHeight = target.y + height;
        currentHeight = this.transform.position.y;
        currentYRotationAngle = this.transform.eulerAngles.y;


        p1 = new Vector3(target.x, 0, target.z);
        p2 = new Vector3(lastTargetPos.x, 0, lastTargetPos.z);

        // The heading is updated only when the target has moved horizontally since the last frame.
        // With a still target, the camera keeps its last yaw.
        if (p1 != p2)
        {
            dir = direction;
            dir.y = 0;
            wantedYRotationAngle = Vector3.SignedAngle(Vector3.forward, dir, Vector3.up);
        }


       

        // Multiplying by deltaTime*60 scales the damping to a 60 fps frame. With rotationDamping
        // 0.3, each frame closes 30% of the remaining angle at 60 fps and about 60% at 30 fps. The
        // factor is clamped at 1.
        currentYRotationAngle = Mathf.LerpAngle(currentYRotationAngle, wantedYRotationAngle, rotationDamping * deltaTime * 60);
        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * deltaTime * 60);

        wantedPosition = target;
        wantedPosition.y = currentHeight;

        {

            // With distanceDamping at its default 0, the factor is 0 and usedDistance never
            // changes.
            usedDistance = Mathf.Lerp(usedDistance, distance + distanceMultiplier, distanceDamping * deltaTime * 60);
            // Rotates a point straight behind by the yaw. At yaw 90 and usedDistance 20 this gives
            // (-20, 0, 0), which keeps the camera behind a target heading +x.
            offset = Quaternion.Euler(0, currentYRotationAngle, 0) * new Vector3(0, 0, -usedDistance);
            transform.position = wantedPosition + offset;
            // The horizontal part eases toward lookAtTarget at deltaTime*10, about a sixth per
            // frame at 60 fps, while y is pinned to the target's height.
            lookAtPoint = Vector3.Lerp(lookAtPoint, lookAtTarget, deltaTime * 10);
            lookAtPoint.y = target.y;
            this.transform.LookAt(lookAtPoint + lookAtVector, Vector3.up);
            // Stored so that the next frame can tell whether the target moved horizontally.
            lastTargetPos = target;
        }
    }
   

}
