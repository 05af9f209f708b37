using System;
using System.Collections.Generic;

/// <summary>
/// One skill's values per level, read by SkillsData.
/// </summary>
[Serializable]
public class SkillProgressionData
{
    public string skillName;
    public List<SkillLevelProgression> skillsProgression = new List<SkillLevelProgression>();
}
