/*
 * Orbit camera that circles the target at a set distance, steered by mouse drags. Holding the left
 * button sets yaw and pitch in degrees from the drag, holding the right button sets the distance,
 * and each update eases the camera rotation toward those angles. The pitch is kept high enough to
 * look down on the target from the ground height below the camera, found by raycasts against the
 * colliders under GroundColliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class HelicopterCam : TargetCameraBase
{
    private const float MarginHeight = 0.3f;
    private const float MaxAngle = 10f;
    private const float MaxPitch = 80f;
    private const float MaxZoom = 10f;
    private const float MaxZoomHeight = 10f;
    private const float MinZoom = 2f;
    private const float MinZoomHeight = 3f;
    private const float RayDistance = 1000f;
    private const float Smooth = 6f;

    private bool isLeftButtonClicked;
    private bool isRightButtonClicked;
    private Vector2 previousMouseLoc;
    private Vector2 mouseLoc;
    /// <summary>
    /// Current drag result, one degree per pixel: x is used as yaw and y as pitch.
    /// </summary>
    private Vector2 mouseLocRaw;
    private Vector2 mouseLocZoom;

    /// <summary>
    /// Only y is used; divided by 10 it gives the distance.
    /// </summary>
    private Vector2 mouseLocZoomRaw;

    private float zoom;

    public List<GameObject> GroundColliders = new List<GameObject>();

    private List<Collider> groundColliders = new List<Collider>();

    public HelicopterCam()
    {
    }

    protected override void UpdateCamera(float deltaTime)
    {
        if (Pause || Target == null)
        {
            return;
        }
        // Saved before input changes mouseLocRaw, so HandlePosition can cap the pitch change per
        // update.
        previousMouseLoc = mouseLocRaw;
        HandleInput();
        HandlePosition(deltaTime);
    }

    public override void Start()
    {
        base.Start();
        // Starts the distance at 60 / 10 = 6.
        mouseLocZoomRaw.y = 60f;
        foreach (GameObject go in GroundColliders)
        {
            groundColliders.AddRange(go.GetComponentsInChildren<Collider>());
        }
    }

    private void HandlePosition(float deltaTime)
    {

        // Pitch moves at most 10 degrees per update: a drag from 20 to 45 is cut to 30.
        if (mouseLocRaw.y - previousMouseLoc.y > MaxAngle)
        {
            mouseLocRaw = new Vector2(mouseLocRaw.x, previousMouseLoc.y + MaxAngle);
        }
        if (mouseLocRaw.y - previousMouseLoc.y < -MaxAngle)
        {
            mouseLocRaw = new Vector2(mouseLocRaw.x, previousMouseLoc.y - MaxAngle);
        }

        if (mouseLocRaw.y > MaxPitch)
        {
            mouseLocRaw.y = MaxPitch;
        }

        // Without colliders or hits this stays far below, giving a pitch floor of 0.
        float lowestY = -10000f;

        if (groundColliders.Count > 0)
        {
            RaycastHit hit;
            Ray ray = new Ray(new Vector3(cachedTransform.position.x, cachedTransform.position.y + RayDistance, cachedTransform.position.z),
                               Vector3.down);

            foreach (Collider groundCollider in groundColliders)
            {
                if (groundCollider.Raycast(ray, out hit, Mathf.Infinity))
                {
                    // The highest hit plus 0.3 is used as the ground under the camera.
                    lowestY = Mathf.Max(hit.point.y + MarginHeight, lowestY);
                }
            }
        }

        Vector3 direction = Target.position - new Vector3(cachedTransform.position.x, lowestY, cachedTransform.position.z);
        direction.Normalize();

        // Angle below horizontal from that ground point to the target: a target 5 lower and 5 away
        // gives asin(0.707) = 45 degrees. Negative angles become 0.
        float checkPitch = Mathf.Asin(Vector3.Dot(Vector3.down, direction)) / Mathf.PI * 180f;
        checkPitch = Mathf.Max(checkPitch, 0);

        // A factor of 3 * deltaTime moves part of the way each update instead of snapping.
        float newX = Mathf.LerpAngle(cachedTransform.eulerAngles.x, mouseLocRaw.y, 3 * deltaTime);
        float newY = Mathf.LerpAngle(cachedTransform.eulerAngles.y, mouseLocRaw.x, 3 * deltaTime);
        newX = Mathf.Max(newX, checkPitch);
        mouseLocRaw.y = Mathf.Max(mouseLocRaw.y, checkPitch);


        zoom = mouseLocZoomRaw.y / 10;
        cachedTransform.rotation = Quaternion.Euler(newX, newY, 0);
        // Zoom is clamped to 2 through 10: a raw value of 150 gives 15 and then 10.
        if (zoom < MinZoom)
        {
            zoom = MinZoom;
        }
        else if (zoom > MaxZoom)
        {
            zoom = MaxZoom;
        }
        cachedTransform.position = Target.position - cachedTransform.rotation * Vector3.forward * zoom;
    }

    private void HandleInput()
    {
        //Rotation
        if (!isLeftButtonClicked)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Adding the current angles makes the drag continue from them, so the result is
                // the old angles minus the cursor's movement since the press.
                mouseLoc = new Vector2(Input.mousePosition.x, Input.mousePosition.y) + mouseLocRaw;
                isLeftButtonClicked = true;
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(0))
            {
                isLeftButtonClicked = false;
            }
            else
            {
                mouseLocRaw = new Vector2(mouseLoc.x - Input.mousePosition.x, mouseLoc.y - Input.mousePosition.y);
            }
        }

        //Zoom
        if (!isRightButtonClicked)
        {
            if (Input.GetMouseButtonDown(1))
            {
                mouseLocZoom = new Vector2(Input.mousePosition.x, Input.mousePosition.y) + mouseLocZoomRaw;
                isRightButtonClicked = true;
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(1))
            {
                isRightButtonClicked = false;
            }
            else
            {
                mouseLocZoomRaw = new Vector2(mouseLocZoom.x - Input.mousePosition.x, mouseLocZoom.y - Input.mousePosition.y);
            }
        }
    }
}
