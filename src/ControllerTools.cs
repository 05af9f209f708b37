using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace EntityCreator
{
    /// <summary>
    /// Scene changes behind the "Transition" scene. The waits run on unscaled time, so they end
    /// during slow motion too.
    /// </summary>
    public static class ControllerTools
    {
        public const string TRANSITION_SCENE = "Transition";
        public const float transitionDuration = 0.5f;

        public static void SetTransitionOut(UnityAction onCovered)
        {
            if (!SceneManager.GetSceneByName(TRANSITION_SCENE).isLoaded)
            {
                SceneManager.LoadScene(TRANSITION_SCENE, LoadSceneMode.Additive);
            }

            Wait(onCovered);
        }

        public static void SetTransitionIn(UnityAction onFinish)
        {
            Wait(onFinish);
        }

        private static void Wait(UnityAction action)
        {
            float progress = 0;
            DOTween.To(() => progress, x => progress = x, 1, transitionDuration).SetUpdate(true).OnComplete(() => action());
        }
    }
}
