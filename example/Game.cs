// Unity's part at the start: loads the first scene with one keyboard connected, runs frames at 60
// per second and feeds key presses to the stand-in keyboards. Program (standard input) and the
// tests drive the game through this class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EntityCreator;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class Game
{
    /// <summary>
    /// Fixed step of one sixtieth of a second. Wait turns seconds into a whole number of these
    /// steps, and Press waits exactly one step after pressing and one after releasing.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    /// <summary>
    /// Set by the Application.quitting handler registered in the constructor. Wait stops stepping
    /// frames once it is true, and Program's read loop ends on it.
    /// </summary>
    public bool quit;
    /// <summary>
    /// Simulated seconds so far. It grows by FrameTime for each frame Wait steps and is reported as
    /// t= in Status.
    /// </summary>
    public float time;

    /// <param name="openHubOnStart">DevicesHub's field as the scene sets it; the code default opens the hub.</param>
    public Game(bool openHubOnStart = true)
    {
        // Set before Scenes.Register and the scene load, so BuildCommic copies this value into
        // DevicesHub when the Commic scene is built.
        Scenes.openHubOnStart = openHubOnStart;
        Engine.Reset();
        // Shared static state is set before any scene loads. The CommicStruct entry is the default
        // value, with a null videoClip, and lockScene starts cleared.
        DataManager.SetData(default(CommicStruct));
        SceneOperator.lockScene = false;
        Application.quitting += () => quit = true;
        // Project settings: the ball passes through the broken pieces of a structure.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("Structure"));
        // Scenes are registered and keyboard 1 exists before the first LoadScene, so the first
        // scene's scripts find both.
        Scenes.Register();
        InputSystem.AddDevice<Keyboard>();
        SceneManager.LoadScene(CommicController.SCENE_NAME);
    }

    /// <summary>
    /// Builds a new list on each access, in InputSystem.devices order. Callers index it with
    /// keyboard - 1, so keyboard numbers start at 1 and an out-of-range number throws.
    /// </summary>
    public static List<Keyboard> Keyboards => InputSystem.devices.OfType<Keyboard>().ToList();

    public void Wait(float seconds)
    {
        // Rounds to whole frames. For example, 0.5 s gives 30 frames and 0.01 s gives round(0.6) =
        // 1 frame, while 0.005 s gives round(0.3) = 0, so no frame runs.
        for (int frames = (int)Math.Round(seconds / FrameTime); frames > 0 && !quit; frames--)
        {
            Engine.Frame(FrameTime);
            time += FrameTime;
        }
    }

    /// <summary>Pressed, then released a frame later.</summary>
    public void Press(string key, int keyboard = 1)
    {
        Keyboards[keyboard - 1].Press(key);
        // The key stays down for exactly one frame. The second wait gives the release a frame of
        // its own before the next command.
        Wait(FrameTime);
        Keyboards[keyboard - 1].Release(key);
        Wait(FrameTime);
    }

    /// <summary>
    /// The new keyboard goes to the end of Keyboards, so its number is the new count.
    /// </summary>
    public void Plug() => InputSystem.AddDevice<Keyboard>();

    /// <summary>
    /// Removes whichever keyboard is last in the list. With no keyboards left, Last throws.
    /// </summary>
    public void Unplug() => InputSystem.RemoveDevice(Keyboards.Last());

    /// <summary>
    /// Writes at most two decimals with a dot separator. For example, 3f gives "3", 2.5f gives
    /// "2.5" and 0.123f gives "0.12".
    /// </summary>
    public static string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    public string Status()
    {
        var line = $"t={F(time)} scenes=[{string.Join(", ", SceneManager.loadedSceneNames)}]";
        Entity player = Entity.instance;
        // The player fields appear only while Entity.instance exists, and the save fields only
        // while a SaveController with save data exists.
        if (player != null)
        {
            var position = player.transform.position;
            line += $" player=({F(position.x)}, {F(position.y)}) vel=({F(player.body.velocity.x)}, {F(player.body.velocity.y)}) hp={F(player.hp)}"
                + (player.isGrounded ? " grounded" : " airborne") + (player.died ? " died" : "");
        }

        SaveData save = SaveController.saveController?.gameSaveData;
        if (save != null)
        {
            // Each skill is printed as name:level, with its level cast to int.
            line += $" xp={F(save.xp)} skills=" + string.Join(",", save.skills.Select(s => s.name + ":" + (int)s.currentLevel));
        }

        return line + $" timeScale={F(Time.timeScale)}";
    }

    /// <summary>What the screen shows besides the playfield: hub markers, the skills panel, hints and pop-ups.</summary>
    public string Screen()
    {
        var parts = new List<string>();
        var hub = DevicesHub.instance;
        // Hub devices are listed only while the hub canvas is more than half visible. Each entry
        // is the device text, then @, then the name of its parent object.
        if (hub != null && hub.canvasGroup.alpha > 0.5f)
        {
            parts.Add("hub: " + string.Join(", ", Engine.Live<HubDevice>().Select(h => h.deviceName.text + "@" + h.transform.parent.name)));
        }

        var skills = Engine.Live<UISkills>().FirstOrDefault();
        if (skills != null)
        {
            var slot = skills.UIBaseNavigator.currentSkill;
            var controller = Engine.Live<SkillsController>().First();
            // The colour tags are stripped from the XP text so the line stays readable.
            parts.Add((skills.isSkillModalOpened ? "skills open" : "skills closed") + $": {skills.xp.text.Replace("<color=white>", "").Replace("</color>", "")}"
                + $" mood={skills.spriteRenderer.sprite?.name}"
                + $" cursor={slot?.name} [{controller.skillTitle.text}: {controller.skillDescription.text}] level={slot?.skillCurrentLevel.text} next={slot?.skillNextLevel.text}"
                + " unlocked=" + string.Join(",", skills.skillSlots.Where(s => !s.isLocked).Select(s => s.name)));
            // The tutorial hint counts as shown only while the tutorial modal's anchored y is
            // below 100.
            if (skills.tutorialModalParent.anchoredPosition.y < 100)
            {
                parts.Add($"hint: {skills.title.text} - {skills.description.text}");
            }
        }

        // Pop-ups are the live Pins whose names start with Number, such as copies of the Number
        // template built in Scenes. The text of each comes from its child TMP_Text.
        var popups = Engine.Live<Pin>().Where(p => p.name.StartsWith("Number")).Select(p => p.GetComponentInChildren<TMP_Text>().text).ToList();
        if (popups.Count > 0) parts.Add("popups: " + string.Join(", ", popups));
        // When no VFXManager exists, the effects list is empty and no effects part is added.
        var effects = VFXManager.Instance != null ? VFXManager.Instance.GetComponentsInChildren<ParticleSystem>().Select(p => p.name).ToList() : new List<string>();
        if (effects.Count > 0) parts.Add("effects: " + string.Join(", ", effects));
        // Returns an empty string when nothing is on screen. Program checks for that and skips the
        // screen line.
        return string.Join(" | ", parts);
    }
}
