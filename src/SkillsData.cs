/*
 * Looks up per-level numbers for a named skill from a list of progression entries.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "SkillProgressionData", menuName = "ScriptableObjects/SkillProgressionData", order = 1)]
public class SkillsData : ScriptableObject
{
    public List<SkillProgressionData> skillProgression;

    public float GetSkillPropertie(string name, SkillLevel level)
    {
        // Both lookups take the first match; First throws InvalidOperationException when no entry
        // has the name or no step has the level.
        return skillProgression.Where(c => c.skillName == name).First().skillsProgression.Where(c => c.level == level).First().skillPropertie;
    }

    public float GetSecondSkillPropertie(string name, SkillLevel level)
    {
        return skillProgression.Where(c => c.skillName == name).First().skillsProgression.Where(c => c.level == level).First().secondSkillPropertie;
    }
}
