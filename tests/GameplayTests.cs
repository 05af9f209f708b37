/*
 * Checks player movement, jumping, the slam, structures, heal and damage limits and the reseter
 * zone in a running gameplay scene. Tests start from checkpoint 0, where an intro plays, or from
 * checkpoint 1, where the player can act at once. They poll with Play.Until rather than fixed
 * waits where timing depends on physics. Several tests set decreaseSpeed to 0 or set skill levels
 * on the save first, because the expected numbers depend on them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameplayTests
{
    [Fact]
    public void CheckpointZeroHidesThenThrowsTheBallWithInputLocked()
    {
        var game = Play.ToPressToStart();
        game.Press("space");
        game.Wait(0.6f);
        var entity = Entity.instance;
        // During the checkpoint 0 intro the body is static and scaled to zero. Pressing i then
        // leaves timeScale at 1, so input is locked.
        Assert.Equal(RigidbodyType2D.Static, entity.body.bodyType);
        Assert.Equal(Vector3.zero, entity.transform.localScale);
        game.Press("i");
        Assert.Equal(1f, Time.timeScale);

        // After 1.5 s the ball is dynamic, full size, its life canvas is visible, and it moves
        // right.
        game.Wait(1.5f);
        Assert.Equal(RigidbodyType2D.Dynamic, entity.body.bodyType);
        Assert.Equal(Vector3.one, entity.transform.localScale);
        Assert.Equal(1f, entity.lifeCanvas.alpha);
        Assert.True(entity.body.velocity.x > 0);
    }

    [Fact]
    public void CheckpointOneStartsPlayableThereAndJumpsOnlyAfterTheDelay()
    {
        var game = Play.ToGameplay(1);
        var entity = Entity.instance;
        Assert.InRange(entity.transform.position.x, 370f, 375f);
        Assert.Equal(1f, entity.lifeCanvas.alpha);
        Assert.True(entity.isGrounded);

        // A space right after arriving does not jump. Only one pressed after the 1.5 s wait gives
        // an upward velocity.
        game.Press("space");
        Assert.True(entity.isGrounded);
        game.Wait(1.5f);
        game.Press("space");
        Assert.True(entity.body.velocity.y > 0);
    }

    [Fact]
    public void RunsBetweenItsSpeedBoundsAndSkillsSetItsStats()
    {
        var game = Play.ToGameplay();
        var entity = Entity.instance;
        Play.Until(game, () => entity.isGrounded, 3f);
        game.Wait(0.1f);
        Assert.InRange(entity.body.velocity.x, entity.minSpeed, entity.maxSpeed);

        // Holding d for 0.6 s brings the speed into 11.9–12.5.
        Game.Keyboards[0].Press("d");
        game.Wait(0.6f);
        Game.Keyboards[0].Release("d");
        Assert.InRange(entity.body.velocity.x, 11.9f, 12.5f);

        // skills[0] at Two gives a maxSpeed of 16, the Speed value for level Two in SkillsData.
        // skills[1] at Three gives an acceleration of 35. Both are picked up within 0.1 s.
        Play.Save.skills[0].currentLevel = SkillLevel.Two;
        Play.Save.skills[1].currentLevel = SkillLevel.Three;
        game.Wait(0.1f);
        Assert.Equal(16f, entity.maxSpeed);
        Assert.Equal(35f, entity.acceleration);
    }

    [Fact]
    public void JumpsSlamsOnceAndLandsWithAShake()
    {
        var game = Play.ToGameplay();
        var entity = Entity.instance;
        Play.Until(game, () => entity.isGrounded && entity.canJump, 3f);
        game.Press("space");
        Assert.True(entity.body.velocity.y > 0);

        Play.Until(game, () => entity.isFalling, 2f);
        // The arrow appears two frames after falling begins. The second space slams down faster
        // than 14 and hides it.
        game.Wait(2 * Game.FrameTime);
        Assert.True(entity.arrow.activeSelf);
        game.Press("space");
        Assert.True(entity.body.velocity.y < -14f);
        Assert.True(entity.hasTriggeredDoubleJump);
        Assert.False(entity.arrow.activeSelf);

        Play.Until(game, () => entity.isGrounded, 2f);
        game.Wait(2 * Game.FrameTime);
        // Landing clears the slam and double-jump flags and shakes every virtual camera at the
        // ShakeLevel.two amplitude.
        Assert.False(entity.onImpactWay);
        Assert.False(entity.hasTriggeredDoubleJump);
        float amplitude = CameraManager.Instance.shakeLevels.First(s => s.shakeLevel == ShakeLevel.two).shakeAmplitude;
        Assert.All(CameraManager.Instance.GetComponentsInChildren<Cinemachine.CinemachineVirtualCamera>(),
            c => Assert.Equal(amplitude, c.GetCinemachineComponent<Cinemachine.CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain));
    }

    [Fact]
    public void StructuresPayXpDealDamageAndHealThenFade()
    {
        var game = Play.ToGameplay();
        var entity = Entity.instance;
        var save = Play.Save;
        // The expected 280 XP, 11 HP of damage and 15 HP of heal below are checked with these two
        // skill levels set.
        save.skills[5].currentLevel = SkillLevel.Two;
        save.skills[3].currentLevel = SkillLevel.Five;
        // With decreaseSpeed at 0, nothing else lowers the speed, so the drop to half speed, or
        // minSpeed if that is higher, can be credited to the XP structure.
        entity.decreaseSpeed = 0;
        var xpStructure = Play.Find<Structure>("XPStructure");

        Play.Until(game, () => xpStructure.pieces[0].gameObject.activeSelf, 5f);
        Assert.True(entity.transform.position.x < 36f);
        float speed = entity.body.velocity.x;
        Play.Until(game, () => save.xp > 0, 3f);
        Assert.Equal(280f, save.xp, 3);
        Assert.True(entity.body.velocity.x <= System.Math.Max(speed * 0.5f, entity.minSpeed) + 0.01f);
        Assert.Contains("+ 280XP", game.Screen());

        float hp = entity.hp;
        Play.Until(game, () => entity.hp < hp, 8f);
        Assert.Equal(hp - 11f, entity.hp, 3);
        Assert.Contains("- 11HP", game.Screen());
        entity.hp = 50;
        Play.Until(game, () => entity.hp > 50, 8f);
        Assert.Equal(65f, entity.hp);
        Assert.Contains("+ 15HP", game.Screen());

        // By the end, every piece of the XP structure has been destroyed.
        Assert.All(xpStructure.pieces, p => Assert.True(p == null));
    }

    [Fact]
    public void AStructurePaysOnceWithTheSlamBonus()
    {
        Play.ToGameplay();
        var entity = Entity.instance;
        var structure = Play.Find<Structure>("XPStructure");
        entity.onImpactWay = true;

        // With onImpactWay set, the first trigger pays 260 XP. The second call adds nothing, so
        // the structure pays only once.
        structure.OnTriggerEnter2D(entity.GetComponent<Collider2D>());
        structure.OnTriggerEnter2D(entity.GetComponent<Collider2D>());

        Assert.Equal(260f, Play.Save.xp, 3);
    }

    [Fact]
    public void HealStopsAtMaxHpAndDamageAtZero()
    {
        Play.ToGameplay();
        var entity = Entity.instance;
        entity.hp = 95;
        // 95 + 20 stops at 100, and 500 damage stops at 0.
        entity.onHeal.Invoke(20);
        Assert.Equal(100f, entity.hp);
        entity.onDamage.Invoke(500);
        Assert.Equal(0f, entity.hp);
    }

    [Fact]
    public void ThreeSecondsInTheReseterZoneOpenGameOverAndTimeOutsideDrains()
    {
        var game = Play.ToGameplay(1);
        var entity = Entity.instance;
        entity.decreaseSpeed = 0;
        // The entity spends 2 s past x 389.6 and is then moved back to 385, out of the zone. When
        // it re-enters, no transition has started 1.2 s later, so the earlier time did not carry
        // over in full. GameOver follows within 2 more seconds.
        Play.Until(game, () => entity.transform.position.x > 389.6f, 6f);
        game.Wait(2f);
        entity.transform.position = new Vector3(385f, entity.transform.position.y, 0);
        Play.Until(game, () => entity.transform.position.x > 389.6f, 3f);

        game.Wait(1.2f);
        Assert.False(Play.Loaded(EntityCreator.ControllerTools.TRANSITION_SCENE));
        Play.Until(game, () => Play.Loaded(GameOverController.SCENE_NAME), 2f);
        Assert.False(Play.Loaded(GameplayController.SCENE_NAME));
    }
}
