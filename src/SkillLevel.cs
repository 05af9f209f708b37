/// <summary>
/// The number of each value is the level shown; Seven is the top.
/// </summary>
public enum SkillLevel
{
    Zero,
    One,
    Two,
    Three,
    Four,
    Five,
    Six,
    Seven
}
