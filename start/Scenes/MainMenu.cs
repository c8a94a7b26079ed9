using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    /// <summary>The first scene: a SceneLoadButton per scene, the music and the helpers kept across scenes.</summary>
    static void MainMenu()
    {
        Ui.MainCamera(new Vector3(0, 2, -10), Vector3.zero);
        Ui.DirectionalLight();
        Ui.EventSystem();
        Common();
        Music();
        Transform canvas = Ui.Canvas();
        Ui.Text("Title", canvas, "Main Menu");
        LoadButton(canvas, "CustomBattleButton", "Custom Battle", "CustomBattleEditor");
        LoadButton(canvas, "CampaignButton", "Campaign", "CampaignLevelSelection");
        LoadButton(canvas, "GladiatorArenaButton", "Gladiator Arena", "GladiatorArena");
        LoadButton(canvas, "KeySettingsButton", "Key Settings", "KeySettings");
        LoadButton(canvas, "CameraSettingsButton", "Camera Settings", "CameraSettings");
    }

    static SceneLoadButton LoadButton(Transform parent, string name, string label, string scene)
    {
        SceneLoadButton b = Ui.Button(name, parent, label).gameObject.AddComponent<SceneLoadButton>();
        b.sceneName = scene;
        return b;
    }

    /// <summary>The music player, kept across scenes; made by the first scene that finds none.</summary>
    static void Music()
    {
        if (Object.FindObjectOfType<AmbientMusic>() != null) return;
        AmbientMusic music = Ui.Obj<AmbientMusic>("AmbientMusic");
        music.audioClips = new[] { Resources.Load<AudioClip>("Music/Ambient_1"), Resources.Load<AudioClip>("Music/Ambient_2") };
        music.fixedSceneMusic = new[] { new AmbientMusic.FixedSceneMusic { sceneName = "GladiatorArena", clip = Resources.Load<AudioClip>("Music/Arena") } };
    }

    /// <summary>The objects every scene brings: the time fix, the screenshot taker, the sound effects
    /// (the first copies are kept across scenes, later ones drop themselves).</summary>
    static void Common()
    {
        Ui.Obj<SceneTimeFix>("SceneTimeFix");
        Ui.Obj<ScreenshotController>("ScreenshotController");
        SoundEffectController effects = Ui.Obj<SoundEffectController>("SoundEffectController");
        List<SoundEffectController.SoundEffect> clips = new List<SoundEffectController.SoundEffect>();
        foreach (SoundEffectController.EffectType t in Enum.GetValues(typeof(SoundEffectController.EffectType)))
            clips.Add(new SoundEffectController.SoundEffect { type = t, clip = Resources.Load<AudioClip>("Sounds/Effects/" + t) });
        effects.soundEffects = clips.ToArray();
    }
}
