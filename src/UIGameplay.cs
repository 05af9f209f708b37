/*
 * Gameplay UI component exposing two public methods with empty bodies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class UIGameplay : MonoBehaviour
{
    public void Initialize()
    {
    }

    public void SetUIButtons()
    {
    }

}
