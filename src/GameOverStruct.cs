/// <summary>
/// Carries no fields; only its type is passed.
/// </summary>
public struct GameOverStruct
{
}
