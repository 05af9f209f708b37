using System;
using System.Linq;
using EntityCreator;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's scenes, as a player would.</summary>
static class Play
{
    public static SaveData Save => SaveController.saveController.gameSaveData;

    public static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

    /// <summary>Seats the keyboard as P1 (the first space also skips the comic) and closes the hub.</summary>
    public static Game ToPressToStart()
    {
        var game = new Game();
        game.Press("d");
        game.Wait(0.3f);
        game.Press("space");
        game.Press("p");
        game.Wait(1f);
        Assert.True(Loaded(PressToStartController.SCENE_NAME));
        return game;
    }

    /// <summary>Into Gameplay from the given checkpoint; at 0 it waits for the intro to end.</summary>
    public static Game ToGameplay(int checkPoint = 0)
    {
        var game = ToPressToStart();
        Save.currentCheckPoint = checkPoint;
        game.Press("space");
        game.Wait(checkPoint == 0 ? 2.5f : 0.6f);
        return game;
    }

    public static void Until(Game game, Func<bool> condition, float seconds)
    {
        for (float waited = 0; !condition(); waited += Game.FrameTime)
        {
            Assert.True(waited < seconds, "timed out");
            game.Wait(Game.FrameTime);
        }
    }

    public static T Find<T>(string name = null) where T : Component => Engine.Live<T>().First(c => name == null || c.name == name);
}
