/*
 * Serializable xp cost that SaveController reads to buy a level.
 */
using System;

[Serializable]
public class SkillLevelUnlock
{
    public float xpToUnlock;
}
