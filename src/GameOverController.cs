/*
 * Controls the GameOver scene opened with a GameOverStruct. On Awake it starts the scene's music,
 * clears the shared scene lock and fades its canvas in. Whenever the player set changes, it
 * rebinds the UI South and Quit buttons on every input handler. South restarts by reopening
 * Gameplay and hiding this scene, and Quit closes the application. Both go through an outgoing
 * transition and the shared SceneOperator.lockScene flag, so only the first press of either acts.
 */
using System.Collections;
using DG.Tweening;
using EntityCreator;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverController : SceneDataOperator<GameOverStruct>
{
    public CanvasGroup cv;

    public const string SCENE_NAME = "GameOver";

    [SerializeField] private UIGameOver uiGameOver;
    [SerializeField] private bool liberate = false;
    [SerializeField] private InputDevicesHandler inputDevicesHandler;

    private void Awake()
    {
        inputDevicesHandler.onPlayersChanged.AddListener(OnPlayersChanged);
        EventDispatcher.Dispatch(new PlayAudioStruct() { soundName = SCENE_NAME });
        // Clearing the lock here lets the first button press in this scene start a transition.
        SceneOperator.lockScene = false;
        cv.DOFade(1, 0.35f);
    }

    private void OnDestroy()
    {
        inputDevicesHandler.onPlayersChanged.RemoveListener(OnPlayersChanged);

        UnregisterActions();
    }

    /// <summary>
    /// The passed data is ignored; only the UI is initialized.
    /// </summary>
    public override void Initialize(GameOverStruct data)
    {
        uiGameOver.Initialize();
    }

    private void OnPlayersChanged()
    {
        UnregisterActions();
        RegisterActions();
    }

    void RegisterActions()
    {
        foreach (InputHandler inputHandler in inputDevicesHandler.inputHandlers)
        {
            inputHandler.RegisterUIButtonSouthAction(OnButtonSouthPressed);
            inputHandler.RegisterUIButtonQuitAction(OnButtonQuitPressed);
        }
    }

    void UnregisterActions()
    {
        foreach (InputHandler inputHandler in inputDevicesHandler.inputHandlers)
        {
            inputHandler.UnregisterUIButtonSouthAction(OnButtonSouthPressed);
            inputHandler.UnregisterUIButtonQuitAction(OnButtonQuitPressed);
        }
    }

    void OnButtonSouthPressed()
    {
        End();
    }


    void OnButtonQuitPressed()
    {
        // Shares the lock with End, so quitting and restarting exclude each other.
        if (SceneOperator.lockScene)
        {
            return;
        }

        SceneOperator.lockScene = true;
        ControllerTools.SetTransitionOut(() =>
        {
            Application.Quit();
        });
    }
    

    void End()
    {
        if (SceneOperator.lockScene)
        {
            return;
        }

        SceneOperator.lockScene = true;

        StartCoroutine(SetTransition());
    }
    
    IEnumerator SetTransition()
    {
        // Waits one frame before starting the transition.
        yield return null;

        ControllerTools.SetTransitionOut(() =>
        {
            EventDispatcher.Dispatch(new StopAudioStruct() { soundName = SCENE_NAME});
            // Gameplay is hidden before being reopened, then this scene and the transition scene
            // are hidden.
            SceneOperator.HideScene("Gameplay");
            SceneDataOperator<GameplayStruct>.OpenScene(default, "Gameplay", LoadSceneMode.Additive);
            SceneOperator.HideScene("GameOver");
            SceneOperator.HideScene("Transition");
        });
    }
    
}
