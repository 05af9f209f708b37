/*
 * Rehooks OnButtonSouthPressed on every input handler each time its InputDevicesHandler reports a
 * player change. The first South press sets SceneOperator.lockScene and starts the transition.
 * Once the screen is covered, Gameplay opens additively and this scene and Transition are hidden.
 */
using EntityCreator;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// PressToStart scene: South opens Gameplay. lockScene lets only one transition start.
/// </summary>
public class PressToStartController : SceneDataOperator<PressToStartStruct>
{
    public const string SCENE_NAME = "PressToStart";

    [SerializeField] private InputDevicesHandler inputDevicesHandler;

    private void Awake()
    {
        inputDevicesHandler.onPlayersChanged.AddListener(OnPlayersChanged);
        // Cleared on Awake so this scene accepts a press after it is loaded again.
        SceneOperator.lockScene = false;
    }

    private void OnDestroy()
    {
        inputDevicesHandler.onPlayersChanged.RemoveListener(OnPlayersChanged);
        // Unhooked on destroy so handlers stop calling into a destroyed controller.
        UnregisterActions();
    }

    public override void Initialize(PressToStartStruct data)
    {
    }

    private void OnPlayersChanged()
    {
        // Unhooking first keeps repeated player changes from leaving duplicate callbacks.
        UnregisterActions();
        RegisterActions();
    }

    void RegisterActions()
    {
        foreach (InputHandler inputHandler in inputDevicesHandler.inputHandlers)
        {
            inputHandler.RegisterUIButtonSouthAction(OnButtonSouthPressed);
        }
    }

    void UnregisterActions()
    {
        foreach (InputHandler inputHandler in inputDevicesHandler.inputHandlers)
        {
            inputHandler.UnregisterUIButtonSouthAction(OnButtonSouthPressed);
        }
    }

    void OnButtonSouthPressed()
    {
        if (SceneOperator.lockScene)
        {
            return;
        }

        // Set before the transition starts, so presses during the 0.5 s wait return early;
        // GameplayController's Awake clears it again.
        SceneOperator.lockScene = true;
        ControllerTools.SetTransitionOut(() =>
        {
            // Gameplay opens before this scene and the transition are hidden.
            SceneDataOperator<GameplayStruct>.OpenScene(new GameplayStruct(), GameplayController.SCENE_NAME, LoadSceneMode.Additive);
            SceneOperator.HideScene(SCENE_NAME);
            SceneOperator.HideScene("Transition");
        });
    }
}
