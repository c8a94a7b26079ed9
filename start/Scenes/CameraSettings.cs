using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The camera pose menu: the main camera (the object the pose is set on), the step
    /// buttons (each repeating while the mouse is held on it), restore and back to the menu.</summary>
    static void CameraSettings()
    {
        Camera camera = Ui.MainCamera(Vector3.zero, Vector3.zero);
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();
        Music();
        Transform canvas = Ui.Canvas();

        CameraSettings settings = Ui.Obj<CameraSettings>("CameraSettings");
        settings.cameraObject = camera.gameObject;
        settings.restoreButton = Ui.Button("RestoreButton", canvas, "Restore defaults");
        settings.posUp = StepButton(canvas, "PosUpButton", "Up");
        settings.posDown = StepButton(canvas, "PosDownButton", "Down");
        settings.posFront = StepButton(canvas, "PosFrontButton", "Front");
        settings.posBack = StepButton(canvas, "PosBackButton", "Back");
        settings.rotUp = StepButton(canvas, "RotUpButton", "Tilt up");
        settings.rotDown = StepButton(canvas, "RotDownButton", "Tilt down");
        LoadButton(canvas, "BackToMenuButton", "Back to menu", "MainMenu");
    }

    static Button StepButton(Transform parent, string name, string label)
    {
        Button b = Ui.Button(name, parent, label);
        b.gameObject.AddComponent<CameraSettingsButton>();
        return b;
    }
}
