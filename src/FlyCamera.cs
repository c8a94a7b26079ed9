using UnityEngine;

/// <summary>
/// Free camera for the battle editor and for spectating: the movement axes fly it along its view,
/// the mouse axes turn it. It counts unscaled time, so it still flies while the battle is paused
/// or being prepared. Nothing moves while AsyncLoadingProcess is set.
/// </summary>
public class FlyCamera : MonoBehaviour
{
    /// <summary>
    /// Yaw in degrees (the y euler angle).
    /// </summary>
    public float rotX;

    /// <summary>
    /// Pitch in degrees, positive looking up (the negative x euler angle).
    /// </summary>
    public float rotY;

    /// <summary>
    /// Set while a loading panel is shown; the camera then stays where it is.
    /// </summary>
    public bool AsyncLoadingProcess;

    public float moveSpeed = 25f;
    public float sprintMultiplier = 3f;

    private const float maxPitch = 89f;

    void Awake()
    {
        // Starts from the pose the camera already has, so adding the component does not turn it.
        Vector3 euler = transform.rotation.eulerAngles;
        rotX = euler.y;
        rotY = -(euler.x > 180 ? euler.x - 360 : euler.x);
    }

    void Update()
    {
        if (AsyncLoadingProcess)
        {
            return;
        }

        float deltaTime = Time.unscaledDeltaTime;

        // With a locked cursor (in a battle) the mouse always looks around. With a free cursor
        // (the editor) it looks only while the right mouse button is held, so pointing and
        // dragging over the battlefield does not turn the view.
        if (Cursor.lockState == CursorLockMode.Locked || Input.GetKey(KeyCode.Mouse1))
        {
            float lookSpeed = Settings.mouseSensitivity * 10;
            rotX += Input.GetAxis("Mouse X") * lookSpeed * deltaTime;
            rotY += Input.GetAxis("Mouse Y") * lookSpeed * deltaTime;
        }

        // Pitch may be handed over as a raw euler angle (0 to 360, CustomBattleStartCanvas), so it
        // is brought into -180 to 180 before the clamp.
        while (rotY > 180)
        {
            rotY -= 360;
        }
        while (rotY < -180)
        {
            rotY += 360;
        }

        if (rotY > maxPitch)
        {
            rotY = maxPitch;
        }
        else if (rotY < -maxPitch)
        {
            rotY = -maxPitch;
        }

        transform.rotation = Quaternion.Euler(-rotY, rotX, 0);

        float speed = moveSpeed;
        if (Input.GetKey(Controls.sprintKey))
        {
            speed *= sprintMultiplier;
        }

        Vector3 movement = transform.forward * Input.GetAxis("Vertical") + transform.right * Input.GetAxis("Horizontal");
        transform.position = transform.position + movement * speed * deltaTime;
    }
}
