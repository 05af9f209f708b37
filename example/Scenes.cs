// The scenes as Unity would load them from scene files: every object with the field values its
// scripts read. Registered with the stand-in SceneManager; loading one runs its builder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using EntityCreator;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    /// <summary>
    /// BuildSkills makes one slot and one button per name in this order, stacked from y 0 down to y
    /// -6.
    /// </summary>
    public static readonly string[] SkillNames = { "Speed", "Agility", "Strength", "Defense", "Attack", "Discipline", "Morale" };

    /// <summary>
    /// Copied into DevicesHub each time the Commic scene is built, so a change takes effect only on
    /// the next build of that scene.
    /// </summary>
    public static bool openHubOnStart = true;

    /// <summary>
    /// Maps each scene name to the builder that creates its objects. The Transition scene is a
    /// single rect object with a CanvasGroup.
    /// </summary>
    public static void Register()
    {
        SceneManager.RegisterScene(CommicController.SCENE_NAME, BuildCommic);
        SceneManager.RegisterScene(ControllerTools.TRANSITION_SCENE, () => Add<CanvasGroup>(Make("Transition", rect: true)));
        SceneManager.RegisterScene(PressToStartController.SCENE_NAME, BuildPressToStart);
        SceneManager.RegisterScene(GameplayController.SCENE_NAME, BuildGameplay);
        SceneManager.RegisterScene(SkillsController.SCENE_NAME, BuildSkills);
        SceneManager.RegisterScene(GameOverController.SCENE_NAME, BuildGameOver);
    }

    /// <summary>
    /// Parenting happens before the position is set, so x and y are local to the parent. With rect
    /// set, the object is created with a RectTransform.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0, bool rect = false)
    {
        var gameObject = new GameObject(name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
        if (parent != null) gameObject.transform.SetParent(parent);
        gameObject.transform.localPosition = new Vector3(x, y, 0);
        return gameObject;
    }

    /// <summary>
    /// The fields callback runs on the new component before it is returned. Because the component
    /// is returned, Add calls can nest inside one another's callbacks.
    /// </summary>
    static T Add<T>(GameObject gameObject, Action<T> fields = null) where T : Component
    {
        T component = gameObject.AddComponent<T>();
        fields?.Invoke(component);
        return component;
    }

    /// <summary>A [SerializeField] private field, as the scene file sets it.</summary>
    static void Set(object target, string field, object value)
    {
        // Walks up the base types with DeclaredOnly, because a private field declared in a base
        // class is not found through the derived type. The first class that declares the name gets
        // the value.
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info == null) continue;
            info.SetValue(target, value);
            return;
        }

        // Thrown with the field name when no class in the chain declares it, so a misspelt name
        // fails while the scene is being built.
        throw new ArgumentException(field);
    }

    static TMP_Text Text(string name, Transform parent, string text = "")
    {
        return Add<TMP_Text>(Make(name, parent, rect: true), t => t.text = text);
    }

    /// <summary>
    /// Both components share one Input object, and the devices handler's list holds only that one
    /// handler. Most callers keep only Item1.
    /// </summary>
    static (InputDevicesHandler, InputHandler) Input(Transform parent, ActionMapType mapType)
    {
        var gameObject = Make("Input", parent);
        var handler = Add<InputHandler>(gameObject);
        var devicesHandler = Add<InputDevicesHandler>(gameObject, d =>
        {
            d.actionMapType = mapType;
            d.inputHandlers = new List<InputHandler> { handler };
        });
        return (devicesHandler, handler);
    }

    /// <summary>
    /// These sprites carry only a name. Status and Screen report mood stages by that name.
    /// </summary>
    static List<Sprite> Sprites(params string[] names) => names.Select(n => new Sprite { name = n }).ToList();

    static void BuildCommic()
    {
        Add<SaveController>(Make("SaveController"));

        var commic = Make("CommicController");
        var controller = Add<CommicController>(commic);
        // These are private serialized fields, so they are filled through Set.
        Set(controller, "videoPlayer", Add<VideoPlayer>(commic));
        Set(controller, "uiSplash", Add<UICommic>(commic));

        var hub = Make("DevicesHub");
        var canvas = Make("HubCanvas", hub.transform, rect: true);
        var stack = Make("Stack", canvas.transform, -6, 0, true);
        var slots = Make("Slots", canvas.transform, 0, 0, true);
        // Stack1 to Stack6 sit at local y 2, 1, 0, -1, -2 and -3 (3 - i), and P1 to P4 sit at x 3,
        // 6, 9 and 12.
        var stackButtons = Enumerable.Range(1, 6).Select(i => Add<UIButton>(Make("Stack" + i, stack.transform, 0, 3 - i, true))).ToList();
        var slotButtons = Enumerable.Range(1, 4).Select(i => Add<UIButton>(Make("P" + i, slots.transform, 3 * i, 0, true))).ToList();
        // Links the stack buttons into a vertical chain. The top button has no up link and the
        // bottom one no down link.
        for (int i = 0; i < stackButtons.Count; i++)
        {
            stackButtons[i].up = i > 0 ? stackButtons[i - 1].gameObject : null;
            stackButtons[i].down = i < stackButtons.Count - 1 ? stackButtons[i + 1].gameObject : null;
        }

        // Only Stack1 to Stack4 get a right link, to the slot with the same index. Moving left
        // from P1 always goes to Stack1, whichever row was left.
        for (int i = 0; i < slotButtons.Count; i++)
        {
            // Each slot is tagged with its own name: P1, P2, P3 or P4.
            Add<ComponentTag>(slotButtons[i].gameObject, t => t.componentTag = slotButtons[i].name);
            stackButtons[i].right = slotButtons[i].gameObject;
            slotButtons[i].left = i > 0 ? slotButtons[i - 1].gameObject : stackButtons[0].gameObject;
            slotButtons[i].right = i < slotButtons.Count - 1 ? slotButtons[i + 1].gameObject : null;
        }

        // Template for hub markers: an InputHandler, a HubDevice and a DeviceName text. It goes
        // through Engine.MakePrefab and becomes hubDevicePrefab.
        var marker = Make("HubDevice", rect: true);
        Add<InputHandler>(marker);
        Add<HubDevice>(marker, h =>
        {
            h.deviceName = Text("DeviceName", marker.transform);
            h.navigationSpeed = 0.2f;
        });
        Engine.MakePrefab(marker);

        Add<DevicesHub>(hub, h =>
        {
            h.openHubOnStart = openHubOnStart;
            h.hubDevicePrefab = marker;
            // The hub canvas starts at alpha 0, so Screen lists no hub devices until something
            // raises it above 0.5.
            h.canvasGroup = Add<CanvasGroup>(canvas, c => c.alpha = 0);
            h.stackUIButtons = stackButtons;
            h.hubSlotUIButtons = slotButtons;
        });

        // Template for number pop-ups: a Pin with a child Text. Its name is the Number prefix that
        // Screen filters on.
        var number = Make("Number");
        Add<Pin>(number);
        Text("Text", number.transform);
        Engine.MakePrefab(number);
        Set(Add<NumberManager>(Make("NumberManager")), "numberPrefab", number);

        var impact = Make("Ballimpact");
        Add<ParticleSystem>(impact);
        Engine.MakePrefab(impact);
        // A pool of five copies of the impact effect under the name Ballimpact.
        Add<VFXManager>(Make("VFXManager"), v => v.vfxPools = new List<VFXManager.VFXPool>
        {
            new VFXManager.VFXPool { vfxName = "Ballimpact", prefab = impact, poolSize = 5 }
        });
    }

    static void BuildPressToStart()
    {
        var root = Make("PressToStart");
        var controller = Add<PressToStartController>(root);
        // The controller reads only the devices handler, on the UI action map.
        Set(controller, "inputDevicesHandler", Input(root.transform, ActionMapType.UI).Item1);
        Text("Title", root.transform, "Press South to start");
    }

    static void BuildGameOver()
    {
        var root = Make("GameOver", rect: true);
        // The hidden CanvasGroup sits on the same root and is assigned to cv.
        var controller = Add<GameOverController>(root, c => c.cv = Add<CanvasGroup>(root, g => g.alpha = 0));
        Set(controller, "uiGameOver", Add<UIGameOver>(root));
        Set(controller, "inputDevicesHandler", Input(root.transform, ActionMapType.UI).Item1);
    }

    static void BuildGameplay()
    {
        var root = Make("GameplayController");
        Set(Add<GameplayController>(root), "uiGameplay", Add<UIGameplay>(root));

        var camera = Make("Main Camera");
        // Tagged MainCamera so Camera.main finds it, which ParallaxEffect relies on. It sits at z
        // -10.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        Add<Camera>(camera);

        var cameras = Make("CameraManager");
        // Each virtual camera is a child of CameraManager and carries a CameraShake, which
        // registers with CameraManager.Instance in its Start.
        CinemachineVirtualCamera VirtualCamera(string name, int priority)
        {
            var virtualCamera = Make(name, cameras.transform);
            Add<CameraShake>(virtualCamera);
            return Add<CinemachineVirtualCamera>(virtualCamera, c => c.Priority = priority);
        }

        var background = Make("Background");
        // The background starts inactive. ParallaxEffect's OnEnable, which records the camera
        // position, runs only once it is activated.
        background.SetActive(false);
        Add<CameraManager>(cameras, m =>
        {
            m.initialCutscene = VirtualCamera("InitialCutsceneCamera", 0);
            // At priority 10, the base movement camera outranks the two cameras set to 0.
            m.baseMovementCamera = VirtualCamera("BaseMovementCamera", 10);
            m.jumpMovementCamera = VirtualCamera("JumpMovementCamera", 0);
            m.parallaxEffect = Add<ParallaxEffect>(background);
            // Four entries, for i = 0 to 3. For example, i = 2 gives intensity 3, amplitude 1.5
            // and duration 0.2 + 0.1 * 2 = 0.4.
            m.shakeLevels = Enumerable.Range(0, 4).Select(i => new ShakeData
            {
                shakeLevel = (ShakeLevel)i,
                shakeIntensity = 1 + i,
                shakeAmplitude = 0.5f * (i + 1),
                shakeDuration = 0.2f + 0.1f * i,
            }).ToList();
        });

        var life = Make("LifeCanvas", rect: true);
        var lifeCanvas = Add<CanvasGroup>(life, c => c.alpha = 0);
        var radial = Add<Image>(Make("Radial", life.transform, rect: true));

        // The ground is 460 wide centred at x 200, so it spans x -30 to 430 with its top at y 0.
        // The wall spans x 400 to 401 and y 0 to 10.
        var ground = Make("Ground", null, 200, -0.5f);
        ground.layer = LayerMask.NameToLayer("Colliders");
        Add<BoxCollider2D>(ground, c => c.size = new Vector2(460, 1));
        var wall = Make("Wall", null, 400.5f, 5);
        wall.layer = LayerMask.NameToLayer("Colliders");
        Add<BoxCollider2D>(wall, c => c.size = new Vector2(1, 10));

        // Checkpoint 0 is at the ball's start point (0, 3) and checkpoint 1 is at x 370.
        var checkPoints = new List<CheckPoint>
        {
            Add<CheckPoint>(Make("CheckPoint0", null, 0, 3), c => c.checkPointId = 0),
            Add<CheckPoint>(Make("CheckPoint1", null, 370, 0), c => c.checkPointId = 1),
        };

        var skillsData = ScriptableObject.CreateInstance<SkillsData>();
        // The JSON text asset SkillsData is loaded from Resources and written over a fresh
        // SkillsData instance.
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("SkillsData").text, skillsData);

        var ball = Make("Ball", null, 0, 3);
        ball.tag = "Player";
        var body = Add<Rigidbody2D>(ball);
        Add<BoxCollider2D>(ball, c => c.offset = new Vector2(0, 0.5f));
        var sprite = Add<SpriteRenderer>(ball);
        var particles = Add<ParticleSystem>(ball);
        var arrow = Make("Arrow", ball.transform, 0, 1.5f);
        arrow.SetActive(false);
        // A trigger child, 2 by 1.5, that starts inactive and is also tagged Player.
        var impactCollider = Make("ImpactCollider", ball.transform, 0, 0);
        impactCollider.tag = "Player";
        Add<BoxCollider2D>(impactCollider, c =>
        {
            c.isTrigger = true;
            c.size = new Vector2(2, 1.5f);
        });
        impactCollider.SetActive(false);
        var enabler = Make("Enabler", ball.transform);
        enabler.tag = "Enabler";
        // The trigger reaches 9 to 15 units ahead of the ball on x and from -9.5 to 10.5 on y,
        // relative to the ball.
        Add<BoxCollider2D>(enabler, c =>
        {
            c.isTrigger = true;
            c.offset = new Vector2(12, 0.5f);
            c.size = new Vector2(6, 20);
        });

        // The follower starts 1.5 units above the ball, and Pin keeps that offset.
        var follower = Make("Follower", null, 0, 4.5f);
        var pin = Add<Pin>(follower, p => p.target = ball.transform);

        var entity = Add<Entity>(ball, e =>
        {
            e.arrow = arrow;
            e.particleSystemCircle = particles;
            e.impactCollider = impactCollider;
            e.structuresLayer = LayerMask.GetMask("Structure");
            e.skillProgressionData = skillsData;
            e.stages = Sprites("Happy", "Calm", "Worried", "Scared");
            e.checkPoints = checkPoints;
            e.body = body;
            e.deathJumpForce = 8;
            e.deathScale = new Vector3(0.3f, 0.3f, 1);
            e.deathPopScale = new Vector3(1.5f, 1.5f, 1);
            e.radial = radial;
            e.hp = 100;
            e.maxHP = 100;
            e.lifeCanvas = lifeCanvas;
            e.spriteRenderer = sprite;
            e.minSpeed = 5;
            e.jumpForce = 9;
            e.jumpDirection = Vector2.up;
            e.follower = pin;
            e.startForce = 6;
            e.startTorque = 2;
            e.forceDirection = new Vector2(1, 1);
            e.startPlayerDelay = 1;
            e.decreaseSpeed = 4;
        });
        (entity.inputDevicesHandler, entity.inputHandler) = Input(ball.transform, ActionMapType.Gameplay);

        // A 2 by 4 trigger centred at x 12, reached early in the run to the right.
        Add<TutorialTrigger>(Make("TutorialTrigger", null, 12, 2), t =>
        {
            t.title = "Jump";
            t.description = "South jumps; South again while falling slams down.";
            t.duration = 3;
            Add<BoxCollider2D>(t.gameObject, c => { c.isTrigger = true; c.size = new Vector2(2, 4); });
        });

        // Structures stand at x 40, 70 and 100. Their quantities are 200, 20 and 15.
        BuildStructure("XPStructure", 40, ObstacleType.None, StructureMaterial.wood, 200);
        BuildStructure("DamageStructure", 70, ObstacleType.Damage, StructureMaterial.stone, 20);
        BuildStructure("HealStructure", 100, ObstacleType.Heal, StructureMaterial.wood, 15);

        // Spans x 390 to 400, which ends where the wall begins.
        var reseter = Make("Reseter", null, 395, 2);
        Add<BoxCollider2D>(reseter, c => { c.isTrigger = true; c.size = new Vector2(10, 4); });
        Add<Reseter>(reseter);

        var square = Make("Square");
        Add<SpriteRenderer>(square);
        Engine.MakePrefab(square);
        // HouseBuilder at x 150 gets the Square template as its square prefab.
        Add<HouseBuilder>(Make("HouseBuilder", null, 150, 0.5f), h => h.squarePrefab = square);
    }

    static void BuildStructure(string name, float x, ObstacleType type, StructureMaterial material, float quantity)
    {
        var root = Make(name, null, x, 0);
        // This is the Structure layer that Game's constructor sets to ignore collisions with
        // Default.
        root.layer = LayerMask.NameToLayer("Structure");
        Add<BoxCollider2D>(root, c =>
        {
            c.isTrigger = true;
            c.offset = new Vector2(0, 2);
            c.size = new Vector2(2, 4);
        });
        var pieces = new List<StructurePiece>();
        for (int i = 0; i < 4; i++)
        {
            // Builds a 2 by 2 stack. i % 2 - 0.5 gives x -0.5 or 0.5, and integer i / 2 gives y
            // 0.5 for pieces 0 and 1 and 1.5 for pieces 2 and 3.
            var piece = Make("Piece" + i, root.transform, i % 2 - 0.5f, 0.5f + i / 2);
            piece.layer = root.layer;
            pieces.Add(Add<StructurePiece>(piece, p =>
            {
                p.rb = Add<Rigidbody2D>(piece);
                p.col = Add<BoxCollider2D>(piece);
                p.spriteRenderer = Add<SpriteRenderer>(piece);
                // Only the top two pieces (i = 2 and 3) fade on touch.
                p.fadeOnTouch = i >= 2;
            }));
        }

        Add<Structure>(root, s =>
        {
            s.pieces = pieces.ToArray();
            s.obstacleType = type;
            s.structureMaterial = material;
            s.shakeLevel = ShakeLevel.two;
            s.quantity = quantity;
        });
    }

    static void BuildSkills()
    {
        var root = Make("SkillsController");
        // Uses the UI action map, and only the devices handler is kept.
        var (devicesHandler, _) = Input(root.transform, ActionMapType.UI);
        var controller = Add<SkillsController>(root, c =>
        {
            c.skillTitle = Text("SkillTitle", root.transform);
            c.skillDescription = Text("SkillDescription", root.transform);
        });
        Set(controller, "inputDevicesHandler", devicesHandler);

        var panel = Make("UISkills", rect: true);
        var modal = Make("SkillsModal", panel.transform, rect: true);
        var tutorial = Make("TutorialModal", panel.transform, 0, 246, true);
        var slots = new List<SkillSlot>();
        var buttons = new List<UIButton>();
        for (int i = 0; i < SkillNames.Length; i++)
        {
            // Slots go from y 0 down to -6 inside the modal, in SkillNames order.
            var slotObject = Make(SkillNames[i], modal.transform, 0, -i, true);
            slots.Add(Add<SkillSlot>(slotObject, s =>
            {
                s.skillName = Text("Name", slotObject.transform);
                s.skillNextLevel = Text("NextLevel", slotObject.transform);
                s.skillCurrentLevel = Text("CurrentLevel", slotObject.transform);
                s.skillLocked = Add<Image>(Make("Locked", slotObject.transform, rect: true));
                s.skillUnlocked = Add<Image>(Make("Unlocked", slotObject.transform, rect: true));
                s.skillDescription = "Raises " + SkillNames[i] + ".";
            }));
            // Each button gets a Reference child one unit to its left.
            buttons.Add(Add<UIButton>(slotObject, b => b.reference = Make("Reference", slotObject.transform, -1, 0, true).transform));
        }

        // The buttons are linked up and down only, with no left or right links.
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].up = i > 0 ? buttons[i - 1].gameObject : null;
            buttons[i].down = i < buttons.Count - 1 ? buttons[i + 1].gameObject : null;
        }

        var cursor = Make("Cursor", modal.transform, rect: true);
        var cursorImage = Add<Image>(cursor);
        Add<UISkills>(panel, u =>
        {
            u.openNavigation = Make("OpenNavigation", panel.transform);
            u.closedNavigation = Make("ClosedNavigation", panel.transform);
            // Closed navigation starts inactive and open navigation starts active.
            u.closedNavigation.SetActive(false);
            // The panel's parent group starts at alpha 0, so the panel begins hidden.
            u.parentCanvasGroup = Add<CanvasGroup>(panel, c => c.alpha = 0);
            u.progressionCanvasGroup = Add<CanvasGroup>(Make("Progression", panel.transform, rect: true));
            u.title = Text("TutorialTitle", tutorial.transform);
            u.description = Text("TutorialDescription", tutorial.transform);
            u.tutorialModalParent = (RectTransform)tutorial.transform;
            u.skillSlots = slots;
            u.skillButtons = buttons;
            // The tooltip rests at y -361, and the tutorial modal was placed at y 246.
            u.tooltipModalParent = (RectTransform)Make("Tooltip", panel.transform, 0, -361, true).transform;
            u.skillsModalParent = (RectTransform)modal.transform;
            u.xp = Text("XP", panel.transform);
            u.levelUp = Add<CanvasGroup>(Make("LevelUp", panel.transform, rect: true));
            u.bg = Add<CanvasGroup>(Make("Background", panel.transform, rect: true), c => c.alpha = 0);
            // Five stages, one more than the Entity's list: the extra is Dead.
            u.stages = Sprites("Happy", "Calm", "Worried", "Scared", "Dead");
            u.spriteRenderer = Add<Image>(Make("Mood", panel.transform, rect: true));
            u.radial = Add<Image>(Make("Radial", panel.transform, rect: true));
            // Runs inside UISkills' own fields callback, so the navigator's back reference points
            // to a UISkills whose earlier fields are already set.
            u.UIBaseNavigator = Add<UIBaseNavigator>(cursor, n =>
            {
                n.uISkills = u;
                n.skillsslot = slots;
                n.image = cursorImage;
                n.unlocked = new Sprite { name = "CursorUnlocked" };
                n.locked = new Sprite { name = "CursorLocked" };
                n.navigationSpeed = 0.05f;
            });
        });
        // Fetched with GetComponent because Add's return value was not kept.
        Set(controller, "uiSkills", panel.GetComponent<UISkills>());
    }
}
