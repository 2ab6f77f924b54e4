/*
 * Free-flying replay camera steered by keyboard and mouse. It starts five units behind the target
 * and can jump back there. Each held movement key moves worldPos along a camera-relative axis at a
 * speed that builds while held, and the position is then kept at least half a unit above ground
 * found by a downward raycast. Mouse drags build separate yaw, pitch and roll rotations that are
 * combined into transformRotation, which also orients movement. Frame time comes from the realtime
 * clock rather than the passed value.
 */
using App.Core;
using UnityEngine;

public class DebugReplayCam : TargetCameraBase
{
    private const float moveAccelerationChange = 0.5f;
    private const float CAM_HEIGHT_MIN = 0.5f;
    private const float cameraMaxHeight = 1000f;
    private const float mouseSensitivityLook = 0.5f;

    /// <summary>
    /// Time of the previous update; deltaTime below is the gap since then, both from
    /// Global.RealtimeSeconds.
    /// </summary>
    private float currentTick;
    private float deltaTime;

    private float dzForward; //For camera world forward sliding acceleration
    private float dzBackward; //For camera world backward sliding acceleration
    private float dzLeft; //For camera world left sliding acceleration
    private float dzRight; //For camera world right sliding acceleration
    private float dzUp; //For camera world upward sliding acceleration
    private float dzDown; //For camera world downward sliding acceleration
    public bool ResetPositionEnabled;

    /// <summary>
    /// Yaw times pitch times roll, rebuilt each update and used to turn movement keys into world
    /// directions.
    /// </summary>
    private Quaternion transformRotation;

    private Quaternion yHelper2 = Quaternion.identity;
    private Vector3 flyPos;
    private Vector3 mouseStart;
    private bool moveLocked;

    private Vector3 worldPos;
    private Quaternion yHelper = Quaternion.identity, xHelper = Quaternion.identity;

    public DebugReplayCam()
    {
    }

    protected override void UpdateCamera(float deltaTime)
    {
        if (!Target || Pause)
        {
            return;
        }

        // Measured here so speeds and look rates follow real time, even when the passed deltaTime
        // differs.
        this.deltaTime = Global.RealtimeSeconds() - currentTick;
        currentTick = Global.RealtimeSeconds();

        // X and Y move up and down; S and A reuse the forward and right axes with direction -1.
        HandleMovementInput(KeyCode.W, new Vector3(0, 0, 1), 1, ref dzForward);
        HandleMovementInput(KeyCode.S, new Vector3(0, 0, 1), -1, ref dzBackward);
        HandleMovementInput(KeyCode.A, new Vector3(1, 0, 0), -1, ref dzLeft);
        HandleMovementInput(KeyCode.D, new Vector3(1, 0, 0), 1, ref dzRight);
        HandleMovementInput(KeyCode.X, new Vector3(0, 1, 0), 1, ref dzUp);
        HandleMovementInput(KeyCode.Y, new Vector3(0, 1, 0), -1, ref dzDown);

        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
        {
            mouseStart = Input.mousePosition;
        }

        // When unlocked, mouseStart follows the cursor each frame, so each dragged pixel turns 0.5
        // degrees: moving 10 pixels right adds 5 degrees of yaw. When locked, the offset from the
        // press point is scaled by frame time, which turns it into a turn rate.
        float mouseSensitivity = moveLocked ? mouseSensitivityLook * this.deltaTime : (float)mouseSensitivityLook;
        Vector3 mouseCur = Input.mousePosition;
        if (Input.GetKey(KeyCode.Mouse0))
        {
            Vector3 newMousePos = (mouseCur - mouseStart) * mouseSensitivity;
            var yHelper1 = Quaternion.AngleAxis(newMousePos.x, Vector3.up);
            var xHelper1 = Quaternion.AngleAxis(newMousePos.y, Vector3.left);
            // yHelper collects pitch about the left axis, and yHelper2 collects yaw about world
            // up.
            yHelper = yHelper * xHelper1;
            yHelper2 = yHelper2 * yHelper1;
        }
        if (Input.GetKey(KeyCode.Mouse1))
        {
            Vector3 newMousePos = (mouseCur - mouseStart) * mouseSensitivity;
            // A right drag rolls about the view axis.
            var zHelper = Quaternion.AngleAxis(newMousePos.x, Vector3.forward);
            xHelper = xHelper * zHelper;
        }
        transformRotation = yHelper2 * yHelper * xHelper;
        if (!moveLocked)
        {
            mouseStart = mouseCur;
        }
        transform.position = worldPos;
        transform.rotation = transformRotation;

        // Reset runs while R is held, or once after Start because ResetPositionEnabled starts
        // true.
        if (ResetPositionEnabled || Input.GetKey(KeyCode.R))
        {
            ResetToOriginalPosition();
        }
    }

    /// <returns>
    ///     Y position if there's ground. 0f if user's flying high. float.MaxValue if won't be able to find the ground.
    /// </returns>
    private float FindIfGround()
    {
        RaycastHit hit;
        // The cast starts 1000 units above the camera so ground above the camera is still found.
        Ray ray = new Ray(new Vector3(worldPos.x, worldPos.y + cameraMaxHeight, worldPos.z), -Vector3.up);

        if (Physics.Raycast(ray, out hit))
        {
            // With ground hit at 3.0 and the camera at y 3.2, 3.2 < 3.5, so 3.5 is returned.
            if (worldPos.y < hit.point.y + CAM_HEIGHT_MIN)
            {
                return hit.point.y + CAM_HEIGHT_MIN;
            }
        }
        else
        {
            return float.MaxValue;
        }
        return 0f;
    }

    private void JumpToTargetFlyYPosition()
    {
        worldPos = flyPos;
    }

    private void ResetToOriginalPosition()
    {
        //Reset parameters
        float rXPlusTen = Mathf.LerpAngle(transform.eulerAngles.x, Target.eulerAngles.x + 10, 5);
        // Mathf.LerpAngle clamps t to 1, so t = 5 here and on the line above yields the target
        // angle plus 10 degrees.
        float rYPlusTen = Mathf.LerpAngle(transform.eulerAngles.y, Target.eulerAngles.y + 10, 5);
        float distance = 5;

        transform.rotation = Quaternion.Euler(rXPlusTen, rYPlusTen, 0);
        // Puts the camera 5 units back along its own forward axis from the target.
        transform.position = Target.position - transform.rotation * Vector3.forward * distance;

        worldPos = transform.position;
        // The helpers are rebuilt from the reset angles so mouse input continues from the new
        // orientation.
        yHelper2 = Quaternion.Euler(0, rYPlusTen, 0);
        yHelper = Quaternion.Euler(rXPlusTen, 0, 0);
        xHelper = Quaternion.identity;
        transformRotation = yHelper2 * yHelper * xHelper;

        ResetPositionEnabled = false;
    }

    private void HandleMovementInput(KeyCode key, Vector3 unit, int dir, ref float accel)
    {
        if (Input.GetKey(key))
        {
            // Speed starts at 0, so the first held frame does not move. It then grows by 0.5 units
            // per frame for each second held, for example 2 units per frame after 4 seconds.
            unit *= accel;

            //Transform to world coordinates
            unit = transformRotation * unit;
            worldPos += unit * dir;

            float newHeightTemp = FindIfGround();
            if (FindIfGround() != 0f)
            {
                // With no ground below, the camera returns to the last position that passed the
                // check and this axis stops.
                if (newHeightTemp == float.MaxValue)
                {
                    JumpToTargetFlyYPosition();
                    accel = 0;
                }
                else
                {
                    worldPos = new Vector3(worldPos.x, newHeightTemp, worldPos.z);
                }
            }
            // Remembered as the fallback for the next move that finds no ground.
            flyPos = worldPos;
            accel += moveAccelerationChange * deltaTime;
        }
        else
        {
            accel = 0;
        }
    }

    public override void Start()
    {
        base.Start();
        // Freezing rotation keeps physics from turning the camera against the mouse-driven
        // rotation.
        if (rigidbody)
        {
            rigidbody.freezeRotation = true;
        }

        ResetPositionEnabled = true;
    }
}
