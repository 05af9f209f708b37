/// <summary>
/// Carries no fields; PressToStart opens Gameplay with one and Initialize receives it.
/// </summary>
public struct GameplayStruct
{
}
