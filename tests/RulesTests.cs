/*
 * Checks skill level-up rules, the per-level values read from SkillsData and observer dispatch by
 * event type. Level-up is driven through SaveController on the save that a new Game creates. The
 * dispatch test registers and unregisters static observers itself, leaving none behind.
 */
using System.Collections.Generic;
using EntityCreator;
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact]
    public void LevelUpTakesTheXpAndRaisesTheLevel()
    {
        new Game();
        var save = Play.Save;
        // Speed level One costs 100, so 250 XP raises Speed to One and leaves 150, and level Two
        // then costs 200.
        save.xp = 250;
        Assert.Equal(100f, SaveController.saveController.GetNextSkillLevelRequiredXP("Speed"));

        Skill raised = SaveController.saveController.TryLevelUpSkill("Speed");

        Assert.Equal("Speed", raised.name);
        Assert.Equal(SkillLevel.One, raised.currentLevel);
        Assert.Equal(150f, save.xp);
        Assert.Equal(200f, SaveController.saveController.GetNextSkillLevelRequiredXP("Speed"));
    }

    [Fact]
    public void LevelUpIsRefusedForWantOfXpAndAtSeven()
    {
        new Game();
        var save = Play.Save;
        // 99 XP is one short of 100, so the result is named unable and nothing changes. At Seven,
        // even 100000 XP is refused.
        save.xp = 99;
        Assert.Equal("unable", SaveController.saveController.TryLevelUpSkill("Agility").name);
        Assert.Equal(99f, save.xp);
        Assert.Equal(SkillLevel.Zero, save.skills[1].currentLevel);

        save.xp = 100000;
        save.skills[1].currentLevel = SkillLevel.Seven;
        Assert.Equal("unable", SaveController.saveController.TryLevelUpSkill("Agility").name);
        Assert.Equal(100000f, save.xp);
        Assert.Equal(SkillLevel.Seven, save.skills[1].currentLevel);
    }

    [Fact]
    public void SkillsDataGivesFirstAndSecondPropertyByLevel()
    {
        var data = ScriptableObject.CreateInstance<SkillsData>();
        // The asset's JSON is loaded into a fresh instance, so the values come from the resource
        // file itself.
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("SkillsData").text, data);

        Assert.Equal(16f, data.GetSkillPropertie("Speed", SkillLevel.Two));
        Assert.Equal(1.1f, data.GetSkillPropertie("Discipline", SkillLevel.Two));
        Assert.Equal(1.4f, data.GetSecondSkillPropertie("Discipline", SkillLevel.Two));
        Assert.Equal(21f, data.GetSecondSkillPropertie("Attack", SkillLevel.Three));
    }

    [Fact]
    public void DispatchReachesRegisteredObserversOnly()
    {
        var heard = new List<string>();
        System.Action<PlayAudioStruct> first = e => heard.Add("first " + e.soundName);
        System.Action<PlayAudioStruct> second = e => heard.Add("second " + e.soundName);
        EventDispatcher.RegisterObserver(first);
        EventDispatcher.RegisterObserver(second);
        // Only first stays registered. It hears "a", ignores the StopAudio dispatch because that
        // is a different type, and is removed before "c".
        EventDispatcher.UnregisterObserver(second);

        EventDispatcher.Dispatch(new PlayAudioStruct { soundName = "a" });
        EventDispatcher.Dispatch(new StopAudioStruct { soundName = "b" });
        EventDispatcher.UnregisterObserver(first);
        EventDispatcher.Dispatch(new PlayAudioStruct { soundName = "c" });

        Assert.Equal(new[] { "first a" }, heard);
    }
}
