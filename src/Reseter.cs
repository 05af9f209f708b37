/*
 * Sends the game to the GameOver scene when objects tagged Player stay inside this trigger long
 * enough. Trigger callbacks count the Player colliders inside. Update builds up secondsCounter
 * while the count is positive and lets it run back down while it is zero.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using EntityCreator;

public class Reseter : MonoBehaviour
{
    public float timeToReset = 3f;
    private int playerCount = 0;
    private float secondsCounter = 0f;
    private bool lockReseter = false;

    private void Update()
    {
        if (lockReseter)
        {
            return;
        }
        // Example with timeToReset 3: staying 2 s builds the counter to 2, and leaving for 1 s
        // lowers it to 1, so re-entering needs only 2 more seconds. Once the target is reached,
        // lockReseter stops all further updates.
        if (playerCount > 0)
        {
            if (secondsCounter >= timeToReset)
            {
                lockReseter = true;
                ControllerTools.SetTransitionOut(() =>
                {
                    EventDispatcher.Dispatch(new StopAudioStruct() { soundName = "Gameplay" });
                    SceneDataOperator<GameOverStruct>.OpenScene(default, "GameOver", LoadSceneMode.Additive);
                    SceneOperator.HideScene("Gameplay");
                    SceneOperator.HideScene("Transition");
                });
            }
            else
            {
                secondsCounter += Time.deltaTime;
            }
        }
        else
        {
            if (secondsCounter > 0)
            {
                secondsCounter -= Time.deltaTime;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag.Equals("Player"))
        {
            playerCount++;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag.Equals("Player"))
        {
            playerCount--;
        }
    }
}
