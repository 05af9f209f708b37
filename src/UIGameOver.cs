/*
 * Game-over UI component; GameOverController calls its Initialize method, whose body is empty.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class UIGameOver : MonoBehaviour
{

    public void Initialize()
    {
    }

}
