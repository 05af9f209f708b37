using System;
using System.Collections.Generic;

/// <summary>
/// A skill in the save; levels[i] holds the cost of going from level i to the next.
/// </summary>
[Serializable]
public class Skill
{
    public string name;
    public SkillLevel currentLevel;
    public List<SkillLevelUnlock> levels = new List<SkillLevelUnlock>();
}
