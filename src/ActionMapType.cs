/// <summary>
/// Names the action map an InputDevicesHandler is set to: UI for menu scenes, Gameplay for the
/// ball.
/// </summary>
public enum ActionMapType
{
    UI,
    Gameplay
}
