/// <summary>
/// Four shake levels whose underlying values run from 0 to 3.
/// </summary>
public enum ShakeLevel
{
    one,
    two,
    three,
    four
}
