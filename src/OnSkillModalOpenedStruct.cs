/// <summary>
/// Carries one flag, opened, for the skills modal's state.
/// </summary>
public struct OnSkillModalOpenedStruct
{
    public bool opened;
}
