/*
 * Drives the game through Play helpers and a game handle, pressing keys, advancing time with Wait
 * and asserting on the skills panel UISkills, the save data in Play.Save and the player Entity.
 * Each test writes save or entity fields directly before acting, so every assertion depends on the
 * state set just before the key press or wait.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SkillsTests
{
    [Fact]
    public void PanelOpensMovesBuysAndCloses()
    {
        var game = Play.ToGameplay();
        var gameplayInput = Entity.instance.inputHandler.InputActions.gameplayActionMap;
        var ui = Play.Find<UISkills>();
        // The purchase below costs 100, so 300 leaves the 200 asserted after buying.
        Play.Save.xp = 300;

        game.Press("i");
        game.Wait(0.5f);
        // Opening the panel sets the time scale to 0.1 and disables the gameplay action map;
        // closing it restores both.
        Assert.Equal(0.1f, Time.timeScale);
        Assert.True(ui.isSkillModalOpened);
        Assert.False(gameplayInput.enabled);

        // Pressing "s" moves the cursor from slot 0 to slot 1, Agility, which the space press then
        // buys.
        game.Press("s");
        game.Wait(0.6f);
        Assert.Equal("Agility", ui.UIBaseNavigator.currentSkill.name);
        Assert.Equal("Agility", Play.Find<SkillsController>().skillTitle.text);

        game.Press("space");
        Assert.Equal(SkillLevel.One, Play.Save.skills[1].currentLevel);
        Assert.Equal(200f, Play.Save.xp);
        Assert.Equal("1", ui.skillSlots[1].skillCurrentLevel.text);
        Assert.Equal("XP: 200", ui.skillSlots[1].skillNextLevel.text);
        Assert.Contains("- 100XP", game.Screen());

        game.Press("i");
        game.Wait(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(ui.isSkillModalOpened);
        Assert.True(gameplayInput.enabled);
    }

    [Fact]
    public void PurchaseIsRefusedForWantOfXpAndShowsMaxAtSeven()
    {
        var game = Play.ToGameplay();
        var ui = Play.Find<UISkills>();
        var save = Play.Save;
        save.xp = 50;
        game.Press("i");
        game.Wait(0.5f);

        // With only 50 XP the purchase is refused. The level and the XP stay unchanged. The
        // appended comma makes the check fail if the screen text ends in "XP".
        game.Press("space");
        Assert.Equal(SkillLevel.Zero, save.skills[0].currentLevel);
        Assert.Equal(50f, save.xp);
        Assert.DoesNotContain("XP,", game.Screen() + ",");

        // Starting from Six with 5000 XP, one press reaches Seven and spends 1250, leaving 3750.
        // The next press at the maximum must spend nothing.
        save.skills[0].currentLevel = SkillLevel.Six;
        save.xp = 5000;
        game.Press("space");
        Assert.Equal(SkillLevel.Seven, save.skills[0].currentLevel);
        Assert.Equal("MAX", ui.skillSlots[0].skillNextLevel.text);
        var exceptions = new List<string>();
        // Only messages logged as exceptions are collected, and the handler is removed right after
        // the single press it watches.
        Application.LogCallback onLog = (message, trace, type) => { if (type == LogType.Exception) exceptions.Add(message); };
        Application.logMessageReceived += onLog;
        game.Press("space");
        Application.logMessageReceived -= onLog;
        Assert.Equal(3750f, save.xp);
        Assert.Equal(SkillLevel.Seven, save.skills[0].currentLevel);
        Assert.Empty(exceptions);
    }

    [Fact]
    public void HudCountsXpAndSlotsFollowIt()
    {
        var game = Play.ToGameplay();
        var ui = Play.Find<UISkills>();
        var save = Play.Save;
        game.Wait(Game.FrameTime);
        Assert.All(ui.skillSlots, s => Assert.True(s.isLocked));

        save.xp = 120;
        save.skills[0].currentLevel = SkillLevel.Seven;
        save.skills[1].currentLevel = SkillLevel.One;
        // Two seconds lets the HUD counter run toward 120. The range allows it not to have reached
        // the target yet.
        game.Wait(2f);
        Assert.Equal(new[] { "Strength", "Defense", "Attack", "Discipline", "Morale" }, ui.skillSlots.Where(s => !s.isLocked).Select(s => s.name));
        Assert.True(ui.skillSlots[0].skillLocked.enabled);
        Assert.InRange(int.Parse(ui.xp.text.Split(' ').Last()), 110, 120);
    }

    [Fact]
    public void MoodFollowsTheHpBandsAndDeathFadesTheHud()
    {
        var game = Play.ToGameplay();
        var entity = Entity.instance;
        var ui = Play.Find<UISkills>();
        // Zero decrease speed keeps hp at the set value across the frame. The pairs show that each
        // band includes its lower bound, and the radial fill is hp/100, so 74.9 gives 0.749.
        entity.decreaseSpeed = 0;
        foreach (var (hp, mood) in new[] { (75f, "Happy"), (74.9f, "Calm"), (50f, "Calm"), (49.9f, "Worried"), (25f, "Worried"), (24.9f, "Scared") })
        {
            entity.hp = hp;
            game.Wait(Game.FrameTime);
            Assert.Equal(mood, ui.spriteRenderer.sprite.name);
            Assert.Equal(mood, entity.spriteRenderer.sprite.name);
            Assert.Equal(hp / 100f, ui.radial.fillAmount, 3);
        }

        // At zero hp, 0.7 seconds is enough for the Dead sprite and a fully faded HUD.
        entity.hp = 0;
        game.Wait(0.7f);
        Assert.Equal("Dead", ui.spriteRenderer.sprite.name);
        Assert.Equal(0f, ui.parentCanvasGroup.alpha);
    }

    [Fact]
    public void TutorialHintOpensAndClosesAfterItsDuration()
    {
        var game = Play.ToPressToStart();
        game.Press("space");
        game.Wait(0.6f);
        var ui = Play.Find<UISkills>();
        // At y 246 the hint is hidden. It slides to 20 within four seconds and stays there for at
        // least 2.5 seconds. One second later it is back at 246.
        Assert.Equal(246f, ui.tutorialModalParent.anchoredPosition.y);

        Play.Until(game, () => ui.tutorialModalParent.anchoredPosition.y == 20f, 4f);
        Assert.Equal("Jump", ui.title.text);
        Assert.StartsWith("South jumps", ui.description.text);
        game.Wait(2.5f);
        Assert.Equal(20f, ui.tutorialModalParent.anchoredPosition.y);
        game.Wait(1f);
        Assert.Equal(246f, ui.tutorialModalParent.anchoredPosition.y);
    }
}
