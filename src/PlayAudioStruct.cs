/// <summary>
/// Names a sound to play; GameplayController dispatches one named Gameplay.
/// </summary>
public struct PlayAudioStruct
{
    public string soundName;
}
