using System;
using System.Collections.Generic;

/// <summary>
/// A skill in the save; levels[i] holds the cost of going from level i to the next, one entry per
/// SkillLevel: the entry at Seven is read but never paid.
/// </summary>
[Serializable]
public class Skill
{
    public string name;
    public SkillLevel currentLevel;
    public List<SkillLevelUnlock> levels = new List<SkillLevelUnlock>();
}
