/*
 * Drives the device hub, the devices manager, cameras, pooled effects, number pops and the house
 * builder through the shared Game and Play helpers. Most tests reach gameplay through
 * Play.ToGameplay, which seats one keyboard as P1 and closes the hub, and then plug or unplug
 * keyboards, press keys and advance time with Wait. The hub and the camera, effect and number
 * managers are read back through static instances, so each assertion sees the same objects the
 * running scenes use. Test parallelization is disabled in Play, which these shared statics rely
 * on.
 */
using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DevicesTests
{
    [Fact]
    public void PluggedKeyboardReopensTheHubAndUnpluggingFreesItsSlot()
    {
        // After this the hub is closed and P1 plays, so the next plug is what brings the hub back.
        var game = Play.ToGameplay();
        var hub = DevicesHub.instance;
        game.Plug();
        game.Wait(0.5f);
        // An alpha of 1 means the hub is visible again, and two live HubDevice markers show that
        // the new keyboard got its own marker beside P1's.
        Assert.Equal(1f, hub.canvasGroup.alpha);
        Assert.Equal(2, Engine.Live<HubDevice>().Count());
        // The gameplay action map is off while the hub is open, so hub keys do not also move the
        // player.
        Assert.False(Entity.instance.inputHandler.InputActions.gameplayActionMap.enabled);

        game.Press("s", 2);
        game.Wait(0.3f);
        game.Press("d", 2);
        game.Wait(0.3f);
        game.Press("space", 2);
        Assert.True(hub.players.ContainsKey("P2"));

        // Unplugging the second keyboard must remove both its P2 seat and its marker, leaving only
        // P1's.
        game.Unplug();
        game.Wait(0.1f);
        Assert.False(hub.players.ContainsKey("P2"));
        Assert.Single(Engine.Live<HubDevice>());
    }

    [Fact]
    public void WithFiveKeyboardsAndNobodySeatedPClosesTheHub()
    {
        var game = new Game();
        // Four plugs on top of the starting keyboard make five, which is the count DevicesManager
        // keeps connected.
        for (int i = 0; i < 4; i++) game.Plug();
        game.Wait(0.5f);
        Assert.Equal(5, Engine.Live<HubDevice>().Count());

        // P closes the hub even though nobody took a seat, and the players dictionary stays empty.
        game.Press("p");
        game.Wait(0.5f);
        Assert.Equal(0f, DevicesHub.instance.canvasGroup.alpha);
        Assert.Empty(DevicesHub.instance.players);
    }

    [Fact]
    public void DevicesManagerKeepsFiveKeyboardsAndQueuesTheRest()
    {
        Engine.Reset();
        // Six keyboards and a gamepad: the first five keyboards connect in order, the sixth is
        // queued, and the gamepad appears in neither list.
        var keyboards = Enumerable.Range(0, 6).Select(_ => InputSystem.AddDevice<Keyboard>()).ToList();
        InputSystem.AddDevice<Gamepad>();
        var manager = new DevicesManager();
        manager.StartDevicesManager();
        Assert.Equal(keyboards.Take(5), manager.connectedDevices);
        Assert.Equal(keyboards[5], Assert.Single(manager.queuedDevices));

        // Removing a connected keyboard promotes the oldest queued one, so keyboards[5] connects
        // and the late keyboard takes its place in the queue. The added gamepad is still ignored.
        var late = InputSystem.AddDevice<Keyboard>();
        InputSystem.AddDevice<Gamepad>();
        InputSystem.RemoveDevice(keyboards[0]);
        Assert.Equal(5, manager.connectedDevices.Count);
        Assert.Contains(keyboards[5], manager.connectedDevices);
        Assert.Equal(late, Assert.Single(manager.queuedDevices));
        Assert.All(manager.connectedDevices, d => Assert.IsType<Keyboard>(d));

        // A queued keyboard that is unplugged leaves the queue and is not promoted later.
        InputSystem.RemoveDevice(late);
        Assert.Empty(manager.queuedDevices);
        // With the queue empty, removing a connected keyboard leaves four and nothing is promoted
        // in its place.
        InputSystem.RemoveDevice(keyboards[1]);
        Assert.Equal(4, manager.connectedDevices.Count);
        Assert.DoesNotContain(late, manager.connectedDevices);
        manager.StopDevicesManager();
    }

    [Fact]
    public void WithTheHubSkippedTheKeyboardPlaysAtOnce()
    {
        // With the hub skipped, P1 is seated at once and the hub stays hidden.
        var game = new Game(openHubOnStart: false);
        var hub = DevicesHub.instance;
        Assert.True(hub.players.ContainsKey("P1"));
        game.Wait(1f);
        Assert.Equal(0f, hub.canvasGroup.alpha);

        // The first space skips the comic and the second starts gameplay from PressToStart.
        game.Press("space");
        game.Wait(1f);
        game.Press("space");
        game.Wait(0.6f);
        Assert.True(Play.Loaded(GameplayController.SCENE_NAME));
    }

    [Fact]
    public void TheHandlerBelowTurnsOffWhileAnotherIsCurrent()
    {
        var game = Play.ToGameplay();
        var hub = DevicesHub.instance;
        var gameplay = Entity.instance.inputDevicesHandler;
        // The gameplay handler sits on top of the hub's handler stack once play starts.
        Assert.Same(gameplay, hub.currentInputDevicesHandler);

        // Pressing i pushes another handler. The gameplay handler stays lower in the stack, and
        // its action map is switched off until it is current again.
        game.Press("i");
        game.Wait(0.5f);
        Assert.NotSame(gameplay, hub.currentInputDevicesHandler);
        Assert.Contains(gameplay, hub.inputDevicesHandlerStack);
        Assert.False(Entity.instance.inputHandler.InputActions.gameplayActionMap.enabled);

        // A second i pops back, which makes the gameplay handler current and re-enables its map.
        game.Press("i");
        game.Wait(0.5f);
        Assert.Same(gameplay, hub.currentInputDevicesHandler);
        Assert.True(Entity.instance.inputHandler.InputActions.gameplayActionMap.enabled);
    }

    [Fact]
    public void CamerasSwitchByPriorityShakeAndCentreOnThePlayer()
    {
        var game = Play.ToGameplay();
        var cameras = CameraManager.Instance;
        var all = new[] { cameras.initialCutscene, cameras.baseMovementCamera, cameras.jumpMovementCamera };
        // Priority picks the live camera: the enabled one gets 10 and the others 0, in the order
        // cutscene, base, jump.
        cameras.SetJumpMovementCameraEnabled();
        Assert.Equal(new[] { 0, 0, 10 }, all.Select(c => c.Priority));
        cameras.SetInitialCutsceneCameraEnabled();
        Assert.Equal(new[] { 10, 0, 0 }, all.Select(c => c.Priority));

        // With the player at (50, 7, 0), AdjustCameras puts both the main and the jump camera at
        // (50, 7, -10), the same x and y with a z of -10.
        Entity.instance.transform.position = new Vector3(50, 7, 0);
        cameras.AdjustCameras();
        Assert.Equal(new Vector3(50, 7, -10), Camera.main.transform.position);
        Assert.Equal(new Vector3(50, 7, -10), cameras.jumpMovementCamera.transform.position);

        // The cutscene camera is destroyed before the shake, and the test waits one frame for that
        // to take effect. The shake then checks only the base and jump cameras.
        Object.Destroy(cameras.initialCutscene.gameObject);
        game.Wait(Game.FrameTime);
        // ShakeLevel.four sets amplitude 2 and frequency 4 on each Perlin noise component. After
        // 0.6 s the amplitude is back to 0.
        cameras.ShakeAllCameras(ShakeLevel.four);
        var noise = all.Skip(1).Select(c => c.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>()).ToList();
        Assert.All(noise, n => Assert.Equal(2f, n.m_AmplitudeGain));
        Assert.All(noise, n => Assert.Equal(4f, n.m_FrequencyGain));
        game.Wait(0.6f);
        Assert.All(noise, n => Assert.Equal(0f, n.m_AmplitudeGain));
    }

    [Fact]
    public void EffectsComeFromTheirPoolAndReturnAfterTwoSeconds()
    {
        var game = Play.ToGameplay(1);
        var vfx = VFXManager.Instance;
        // The pool holds five Ballimpact effects. Each one is active at the position asked for, so
        // effects[2] sits at (2, 1, 0).
        var effects = Enumerable.Range(0, 5).Select(i => vfx.CreateVFX("Ballimpact", new Vector3(i, 1, 0))).ToList();
        Assert.All(effects, e => Assert.True(e != null && e.activeSelf));
        Assert.Equal(new Vector3(2, 1, 0), effects[2].transform.position);
        // A sixth request while all five are out returns null, and so does an unknown effect name.
        Assert.Null(vfx.CreateVFX("Ballimpact", Vector3.zero));
        Assert.Null(vfx.CreateVFX("Unknown", Vector3.zero));

        // After 2.1 s every effect is inactive again, and the next request hands back the first
        // pooled object.
        game.Wait(2.1f);
        Assert.All(effects, e => Assert.False(e.activeSelf));
        Assert.Same(effects[0], vfx.CreateVFX("Ballimpact", Vector3.zero));
    }

    [Fact]
    public void NumberPopsFollowsItsParentFadesAndIsDestroyed()
    {
        var game = new Game();
        game.Wait(Game.FrameTime);
        var parent = new GameObject("Parent").transform;
        // The (1, 2) offset is relative to the parent. Once the parent moves to (10, 0, 0), the
        // number is at (11, 2, 0).
        NumberManager.Instance.InstantiateNumber("+ 5XP", new Vector2(1, 2), Color.green, parent);
        var number = Engine.Live<Pin>().Single(p => p.name == "Number");
        var text = number.GetComponentInChildren<TMP_Text>();
        Assert.Equal("+ 5XP", text.text);

        parent.position = new Vector3(10, 0, 0);
        game.Wait(0.5f);
        Assert.Equal(new Vector3(11, 2, 0), number.transform.position);
        // Halfway through, the text alpha lies strictly between 0 and 1. By about 1.1 s the object
        // is destroyed, which Unity's overloaded == reports as null.
        Assert.InRange(text.color.a, 0.01f, 0.99f);
        game.Wait(0.6f);
        Assert.True(number == null);
    }

    [Fact]
    public void HouseBuilderBuildsOnceTogglesAndNotAfterDeath()
    {
        Play.ToGameplay();
        var house = Play.Find<HouseBuilder>();
        // The second Build adds nothing, so the default build stays at 23 squares, all of them
        // kinematic until ToggleRigidbodiesState turns them dynamic.
        house.Build();
        house.Build();
        var squares = house.GetComponentsInChildren<Rigidbody2D>();
        Assert.Equal(23, squares.Length);
        Assert.All(squares, s => Assert.Equal(RigidbodyType2D.Kinematic, s.bodyType));
        house.ToggleRigidbodiesState();
        Assert.All(squares, s => Assert.Equal(RigidbodyType2D.Dynamic, s.bodyType));

        var hut = new GameObject("Hut").AddComponent<HouseBuilder>();
        hut.buildType = BuildType.Hut;
        hut.squarePrefab = house.squarePrefab;
        hut.width = 5;
        hut.Build();
        // Squares are grouped into rows by y, top row first, with each row's x values sorted. A
        // width of 5 gives rows of 1, 3 and 5 squares centred on x = 2.
        var rows = hut.GetComponentsInChildren<Rigidbody2D>().GroupBy(s => s.transform.position.y).OrderByDescending(g => g.Key)
            .Select(g => string.Join(",", g.Select(s => s.transform.position.x).OrderBy(x => x)));
        Assert.Equal(new[] { "2", "1,2,3", "0,1,2,3,4" }, rows);

        // Once the entity has died, Build creates no squares.
        Entity.instance.died = true;
        var late = new GameObject("Late").AddComponent<HouseBuilder>();
        late.squarePrefab = house.squarePrefab;
        late.Build();
        Assert.Empty(late.GetComponentsInChildren<Rigidbody2D>());
    }
}
