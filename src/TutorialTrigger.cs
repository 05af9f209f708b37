/*
 * Sends its title, description and duration as an OnTutorialTriggered event each time a
 * Player-tagged collider enters; repeated entries send it again.
 */
using EntityCreator;
using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    public string title;

    public string description;

    public float duration;

    public void OnTriggerEnter2D(Collider2D collider2D)
    {
        if (collider2D.gameObject.tag.Equals("Player"))
        {
            EventDispatcher.Dispatch<OnTutorialTriggered>(new OnTutorialTriggered()
            {
                title = this.title,
                description = this.description,
                duration = this.duration
            });
        }
    }
}
