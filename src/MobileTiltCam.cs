using UnityEngine;

[AddComponentMenu("Camera-Control/Tilt Cam")] //put in the Menu

[ObfuscatorSkipMonoBehaviour]
public class MobileTiltCam : MonoBehaviour
{
    public float Angle = 0.0f;

    //damping is how much of the rotation is done at first
    // for instance if damping = 0.1 then only 10% of the rotation is done the first frame, then
    // 10% of the REMAINING rotation is done in the next frame
    //this is to smooth out the jerky rotation at low dampings
    public float Damping = 1;

    private bool _enabled;
    private bool isMobile = false;

    private Transform t;

    /// <summary>
    /// The setter is ignored off mobile and before Start sets isMobile, so the camera never tilts
    /// on other platforms.
    /// </summary>
    public bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            if (!isMobile)
            {
                return;
            }
            _enabled = value;
            if (!_enabled && t != null)
            {
                // Disabling snaps the roll back to level.
                t.localRotation = Quaternion.identity;
                Angle = 0.0f;
            }
        }
    }

    public void LateUpdate()
    {
        if (!Enabled)
        {
            return;
        }

        if (isMobile)
        {
            float angle = -Input.acceleration.x;
            if (Damping > 0)
            {
                // Lerp clamps t to 1, so with Damping 1 at 60 fps about 1.7% of the remaining gap
                // closes each frame.
                Angle = Mathf.Lerp(Angle, angle, Damping * Time.deltaTime);
            }
            else
            {
                Angle = angle;
            }
        }

        var rot = new Quaternion();
        // Angle maps to a roll of up to 90 degrees: an acceleration x of 0.5 gives an Angle of
        // -0.5, which is -45 degrees.
        rot.eulerAngles = new Vector3(0, 0, Angle * 90);

        t.localRotation = rot;
    }

    public void Start()
    {
        t = transform;
        isMobile = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
    }
}
