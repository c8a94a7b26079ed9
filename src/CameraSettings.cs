/*
 * Restores a saved camera pose and lets UI buttons nudge it, saving after each change. Start reads
 * six PlayerPrefs floats into cameraObject's local position and rotation, then wires the buttons.
 * Each handler edits the pose and then calls saveCurrentSettings, which writes all six values back
 * under the same keys. Every frame, Update clamps the main camera's local x to the range 1 to 5
 * and its local y to 2 to 7, leaving z free.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSettings : MonoBehaviour
{

    [Header("SceneObjects")]
    public GameObject cameraObject;

    [Header("UI")]
    public Button restoreButton;

    public Button posUp;
    public Button posDown;
    public Button posFront;
    public Button posBack;

    public Button rotUp;
    public Button rotDown;

    public static readonly Vector3 defaultCameraPosition = new Vector3(4.19f, 3.91f, 0);
    public static readonly Vector3 defaultCameraRotation = new Vector3(25, 270, 0);

    void Start()
    {
        // Without saved keys the camera starts at the default pose.
        cameraObject.transform.localPosition = new Vector3(PlayerPrefs.GetFloat("cameraPosX", defaultCameraPosition.x), PlayerPrefs.GetFloat("cameraPosY", defaultCameraPosition.y), PlayerPrefs.GetFloat("cameraPosZ", defaultCameraPosition.z));
        cameraObject.transform.localRotation = Quaternion.Euler(PlayerPrefs.GetFloat("cameraRotX", defaultCameraRotation.x), PlayerPrefs.GetFloat("cameraRotY", defaultCameraRotation.y), PlayerPrefs.GetFloat("cameraRotZ", defaultCameraRotation.z));

        // Restore resets both position and rotation to the static defaults and stores them, so the
        // next Start also begins there.
        restoreButton.onClick.AddListener(() =>
        {
            cameraObject.transform.localPosition = defaultCameraPosition;
            cameraObject.transform.localRotation = Quaternion.Euler(defaultCameraRotation);
            saveCurrentSettings();
        });

        //set pos
        posUp.onClick.AddListener(() =>
        {
            // Each position press moves the camera by 0.01 units: up and down along local y, front
            // and back along local x, with front decreasing x.
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x, cameraObject.transform.localPosition.y + 0.01f, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });

        posDown.onClick.AddListener(() =>
        {
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x, cameraObject.transform.localPosition.y - 0.01f, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });

        posFront.onClick.AddListener(() =>
        {
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x - 0.01f, cameraObject.transform.localPosition.y, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });

        posBack.onClick.AddListener(() =>
        {
            cameraObject.transform.localPosition = new Vector3(cameraObject.transform.localPosition.x + 0.01f, cameraObject.transform.localPosition.y, cameraObject.transform.localPosition.z);
            saveCurrentSettings();
        });

        //set rot
        rotUp.onClick.AddListener(() =>
        {
            // Rotation presses change pitch by 0.1 degrees. eulerAngles reads back in the 0 to 360
            // range, so stepping up from a pitch of 0 stores 359.9 rather than -0.1, which
            // Quaternion.Euler treats the same.
            cameraObject.transform.localRotation = Quaternion.Euler(cameraObject.transform.localRotation.eulerAngles.x - 0.1f, cameraObject.transform.localRotation.eulerAngles.y, cameraObject.transform.localRotation.eulerAngles.z);
            saveCurrentSettings();
        });

        rotDown.onClick.AddListener(() =>
        {
            cameraObject.transform.localRotation = Quaternion.Euler(cameraObject.transform.localRotation.eulerAngles.x + 0.1f, cameraObject.transform.localRotation.eulerAngles.y, cameraObject.transform.localRotation.eulerAngles.z);
            saveCurrentSettings();
        });
    }

    void Update()
    {

        // The clamp works on Camera.main's transform rather than through the cameraObject field.
        if(Camera.main.transform.localPosition.x > 5)
        {
            Camera.main.transform.localPosition = new Vector3(5, Camera.main.transform.localPosition.y, Camera.main.transform.localPosition.z);
        }
        if (Camera.main.transform.localPosition.x < 1)
        {
            Camera.main.transform.localPosition = new Vector3(1, Camera.main.transform.localPosition.y, Camera.main.transform.localPosition.z);
        }
        if (Camera.main.transform.localPosition.y > 7)
        {
            Camera.main.transform.localPosition = new Vector3( Camera.main.transform.localPosition.x, 7, Camera.main.transform.localPosition.z);
        }
        if (Camera.main.transform.localPosition.y < 2)
        {
            Camera.main.transform.localPosition = new Vector3(Camera.main.transform.localPosition.x, 2, Camera.main.transform.localPosition.z);
        }


    }

    /// <summary>
    /// All six values are written together, so position and rotation always load back as one pose.
    /// </summary>
    private void saveCurrentSettings()
    {
        PlayerPrefs.SetFloat("cameraPosX", cameraObject.transform.localPosition.x);
        PlayerPrefs.SetFloat("cameraPosY", cameraObject.transform.localPosition.y);
        PlayerPrefs.SetFloat("cameraPosZ", cameraObject.transform.localPosition.z);

        PlayerPrefs.SetFloat("cameraRotX", cameraObject.transform.localRotation.eulerAngles.x);
        PlayerPrefs.SetFloat("cameraRotY", cameraObject.transform.localRotation.eulerAngles.y);
        PlayerPrefs.SetFloat("cameraRotZ", cameraObject.transform.localRotation.eulerAngles.z);
    }

}
