/// <summary>
/// Names two kinds of building: House and Hut.
/// </summary>
public enum BuildType
{
    House,
    Hut
}
