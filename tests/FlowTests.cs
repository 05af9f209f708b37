/*
 * Follows the scene flow from the comic through PressToStart and gameplay to game over, restart
 * and quit, checking which scenes are loaded after key presses and timed waits. The comic tests
 * also watch dispatched StopAudio events and error logs. The hub test covers seating, confirming,
 * cancelling and closing. ToGameOver is shared by the last two tests: it reaches gameplay, drops
 * hp to 0.1 and waits for GameOver.
 */
using System.Collections.Generic;
using System.Linq;
using EntityCreator;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class FlowTests
{
    [Fact]
    public void ComicEndsIntoPressToStart()
    {
        var game = new Game();
        // After 7.5 s the comic is still loaded, before its clip's own transition begins.
        game.Wait(7.5f);
        Assert.True(Play.Loaded(CommicController.SCENE_NAME));

        // Space while the clip's own transition runs opens no second PressToStart.
        Play.Until(game, () => Play.Loaded(ControllerTools.TRANSITION_SCENE), 1f);
        game.Press("space");
        game.Wait(1.2f);
        // Exactly one PressToStart scene must be loaded, and both the comic and the transition
        // scene must be gone.
        Assert.Single(SceneManager.loadedSceneNames, PressToStartController.SCENE_NAME);
        Assert.False(Play.Loaded(CommicController.SCENE_NAME));
        Assert.False(Play.Loaded(ControllerTools.TRANSITION_SCENE));
    }

    [Fact]
    public void SpaceSkipsTheComic()
    {
        var game = new Game();
        game.Wait(1f);
        game.Press("space");
        game.Wait(0.6f);
        Assert.True(Play.Loaded(PressToStartController.SCENE_NAME));
        Assert.False(Play.Loaded(CommicController.SCENE_NAME));
    }

    [Fact]
    public void SecondComicStopsTheSplashSoundAndAnUnknownClipStays()
    {
        var stops = new List<string>();
        var errors = new List<string>();
        System.Action<StopAudioStruct> onStop = s => stops.Add(s.soundName);
        Application.LogCallback onLog = (message, trace, type) => { if (type == LogType.Error) errors.Add(message); };
        // The observer and log hook are static registrations, so they are removed in finally to
        // keep them from reaching later tests.
        EventDispatcher.RegisterObserver(onStop);
        Application.logMessageReceived += onLog;
        try
        {
            var game = new Game();
            // Commic2 plays to PressToStart within 8.7 s, and exactly one StopAudio event is seen
            // on the way.
            SceneDataOperator<CommicStruct>.OpenScene(new CommicStruct { videoClip = "Commic2" }, CommicController.SCENE_NAME, LoadSceneMode.Single);
            game.Wait(8.7f);
            Assert.True(Play.Loaded(PressToStartController.SCENE_NAME));
            Assert.Single(stops);

            // A clip name that does not resolve logs an error naming it, and the comic scene is
            // still loaded 10 s later with no PressToStart.
            SceneDataOperator<CommicStruct>.OpenScene(new CommicStruct { videoClip = "Missing" }, CommicController.SCENE_NAME, LoadSceneMode.Single);
            game.Wait(10f);
            Assert.True(Play.Loaded(CommicController.SCENE_NAME));
            Assert.False(Play.Loaded(PressToStartController.SCENE_NAME));
            Assert.Contains(errors, e => e.Contains("Missing"));
        }
        finally
        {
            EventDispatcher.UnregisterObserver(onStop);
            Application.logMessageReceived -= onLog;
        }
    }

    [Fact]
    public void HubSeatsConfirmsCancelsAndCloses()
    {
        var game = new Game();
        var hub = DevicesHub.instance;
        game.Wait(0.5f);
        var marker = Play.Find<HubDevice>();

        // D moves the marker onto the P1 slot, which becomes its transform parent.
        game.Press("d");
        game.Wait(0.3f);
        Assert.Equal("P1", marker.transform.parent.name);

        // Space toggles the seat. The first confirms it and shows Ready, the second cancels back
        // to Keyboard and empties players, and the third seats P1 again.
        game.Press("space");
        Assert.Equal("Ready", marker.deviceName.text);
        Assert.True(hub.players.ContainsKey("P1"));
        game.Press("space");
        Assert.Equal("Keyboard", marker.deviceName.text);
        Assert.Empty(hub.players);
        game.Press("space");
        Assert.True(hub.players.ContainsKey("P1"));

        game.Press("p");
        game.Wait(0.5f);
        Assert.Equal(0f, hub.canvasGroup.alpha);
        var handler = Play.Find<PressToStartController>().GetComponentInChildren<InputHandler>();
        // After the hub closes, the PressToStart input handler is bound to the first keyboard.
        Assert.Same(Game.Keyboards[0], handler.inputDevice);
    }

    [Fact]
    public void PressToStartOpensGameplayAndSkills()
    {
        var game = Play.ToPressToStart();
        game.Press("space");
        game.Wait(0.6f);
        Assert.True(Play.Loaded(GameplayController.SCENE_NAME));
        // Gameplay and Skills load together, and PressToStart is unloaded.
        Assert.True(Play.Loaded(SkillsController.SCENE_NAME));
        Assert.False(Play.Loaded(PressToStartController.SCENE_NAME));
    }

    static Game ToGameOver()
    {
        var game = Play.ToGameplay();
        // A hp of 0.1 is low enough for the death to come within the 5 s polling limit, and the
        // Skills scene unloads along with it.
        Entity.instance.hp = 0.1f;
        Play.Until(game, () => Play.Loaded(GameOverController.SCENE_NAME), 5f);
        Assert.True(Entity.instance.died);
        Assert.False(Play.Loaded(SkillsController.SCENE_NAME));
        return game;
    }

    [Fact]
    public void DeathOpensGameOverAndSouthRestarts()
    {
        var game = ToGameOver();
        var dead = Entity.instance;
        game.Wait(0.5f);
        // Space restarts with a new Entity instance at the full 100 hp, and Skills is loaded
        // again.
        game.Press("space");
        game.Wait(1f);
        Assert.False(Play.Loaded(GameOverController.SCENE_NAME));
        Assert.True(Play.Loaded(SkillsController.SCENE_NAME));
        Assert.NotSame(dead, Entity.instance);
        Assert.False(Entity.instance.died);
        Assert.Equal(100f, Entity.instance.hp);
    }

    [Fact]
    public void EscapeOnGameOverQuits()
    {
        var game = ToGameOver();
        game.Wait(0.5f);
        // Escape on game over sets game.quit.
        game.Press("escape");
        game.Wait(1f);
        Assert.True(game.quit);
    }
}
