/*
 * Plays a comic video chosen by scene data, then hands over to the PressToStart scene. Initialize
 * starts the playback coroutine, which loads the clip from Resources, waits for it to prepare and
 * finish playing, then calls the exit routine matching the clip name. Pressing Space stops that
 * coroutine and jumps straight to the same exit. The skliped flag is shared by both paths so only
 * one exit transition is started.
 */
using System.Collections;
using EntityCreator;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class CommicController : SceneDataOperator<CommicStruct>
{
    public const string SCENE_NAME = "Commic";

    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private UICommic uiSplash;
    [SerializeField] private float splashDuration = 8f;

    private VideoClip currentCommic;
    private bool skliped;
    private Coroutine playingVideo;
    private string videoName;

    // Awake is called when the script instance is being loaded
    private void Awake()
    {
        ControllerTools.SetTransitionIn(() => SceneOperator.HideScene("Transition"));
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Ignores further presses once a skip or the natural end has begun an exit.
            if (skliped)
            {
                return;
            }

            skliped = true;
            StopCoroutine(playingVideo);
            // Only the names Commic1 and Commic2 lead anywhere; any other clip name stops the
            // video and stays on this scene.
            if (videoName == "Commic1")
            {
               
                GoToPressToPlay();
            }
            else if (videoName == "Commic2")
            {
               
                GoToMenu();
            }
        }
    }

    public override void Initialize(CommicStruct data)
    {
        uiSplash.Initialize();
        playingVideo = StartCoroutine(SetSplashVideo());
    }

    public void GoToPressToPlay()
    {
        ControllerTools.SetTransitionOut(() =>
        {
            SceneDataOperator<PressToStartStruct>.OpenScene(new PressToStartStruct(), "PressToStart",
                LoadSceneMode.Additive);

            SceneOperator.HideScene(SCENE_NAME);
            SceneOperator.HideScene("Transition");
        });
    }

    public void GoToMenu()
    {
        ControllerTools.SetTransitionOut(() =>
        {
            // Unlike GoToPressToPlay, this also stops the audio named PelvitixSplash before
            // opening the same PressToStart scene.
            EventDispatcher.Dispatch(new StopAudioStruct { soundName = "PelvitixSplash" });
            SceneDataOperator<PressToStartStruct>.OpenScene(new PressToStartStruct(), "PressToStart",
                LoadSceneMode.Additive);

            SceneOperator.HideScene(SCENE_NAME);
            SceneOperator.HideScene("Transition");
        });
    }

    public IEnumerator SetSplashVideo()
    {
        videoName = DataManager.GetData<CommicStruct>().videoClip;

        // Null or empty scene data falls back to Commic1, which exits to PressToStart.
        if (videoName == string.Empty || videoName == null)
        {
            videoName = "Commic1";
        }

        currentCommic = Resources.Load<VideoClip>($"Commics/{videoName}");

        if (currentCommic == null)
        {
            Debug.LogError($"O vídeo '{videoName}' não foi encontrado em Resources/Commics.");
            yield break;
        }

        videoPlayer.clip = currentCommic;

        videoPlayer.Prepare();

        // Play is called only after preparation finishes; the loop yields one frame at a time.
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        videoPlayer.Play();

        // Waits frame by frame until isPlaying turns false.
        while (videoPlayer.isPlaying)
        {
            yield return null;
        }

        // Set as a skip sets it, so Space during the outgoing transition starts no second one.
        skliped = true;

        if (videoName == "Commic1")
        {
            
            GoToPressToPlay();
        }
        else if (videoName == "Commic2")
        {
            
            GoToMenu();
        }
    }
}
