using EntityCreator;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Gameplay scene: starts its music and opens the Skills scene beside it, replacing one left from
/// an earlier run.
/// </summary>
public class GameplayController : SceneDataOperator<GameplayStruct>
{
    public const string SCENE_NAME = "Gameplay";

    [SerializeField] private UIGameplay uiGameplay;

    private void Awake()
    {
        EventDispatcher.Dispatch(new PlayAudioStruct() { soundName = SCENE_NAME });
        SceneOperator.lockScene = false;
    }

    public override void Initialize(GameplayStruct data)
    {
        uiGameplay.Initialize();
        SceneOperator.HideScene(SkillsController.SCENE_NAME);
        SceneDataOperator<SkillsStruct>.OpenScene(new SkillsStruct(), SkillsController.SCENE_NAME, LoadSceneMode.Additive);
    }
}
