/// <summary>
/// Opens the Commic scene; videoClip names a clip in Resources/Commics.
/// </summary>
public struct CommicStruct
{
    public string videoClip;
}
