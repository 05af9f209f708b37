/*
 * Serializable entry pairing one SkillLevel with two float values.
 */
using System;

[Serializable]
public class SkillLevelProgression
{
    public SkillLevel level;
    public float skillPropertie;
    public float secondSkillPropertie;
}
