/// <summary>
/// Struct whose only field is the soundName string.
/// </summary>
public struct StopAudioStruct
{
    public string soundName;
}
