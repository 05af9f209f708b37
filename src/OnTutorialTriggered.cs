/// <summary>
/// Carries a tutorial's title, description and duration as one event.
/// </summary>
public struct OnTutorialTriggered
{
    public string title;
    public string description;
    public float duration;
}
