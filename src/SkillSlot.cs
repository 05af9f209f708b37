/*
 * Shows one skill in the skills panel: InitializeSkillSlot writes its name, current level and the
 * XP needed for the next level, and the lock methods swap the locked and unlocked images and
 * record the state in isLocked.
 */
using EntityCreator;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SkillSlot : MonoBehaviour
{
    public bool isLocked;
    public TMP_Text skillName;
    public TMP_Text skillNextLevel;
    public TMP_Text skillCurrentLevel;
    public Image skillLocked;
    public Image skillUnlocked;
    [TextArea]
    public string skillDescription;

    public void InitializeSkillSlot(Skill skill)
    {
         skillName.text = skill.name;

        // SkillLevel.Seven is treated as the top level, so the save controller is not asked for
        // any further XP cost.
        if (skill.currentLevel == SkillLevel.Seven)
        {
            skillNextLevel.text = "MAX";
        }
        else
        {
            skillNextLevel.text = "XP: " + SaveController.saveController.GetNextSkillLevelRequiredXP(skill.name);
        }

        skillCurrentLevel.text = "" + (int)skill.currentLevel;
    }

    public void SetSkillLocked()
    {
        isLocked = true;
        skillLocked.enabled = true;
        skillUnlocked.enabled = false;
    }

    public void SetSkillUnlocked()
    {
        isLocked = false;
        skillLocked.enabled = false;
        skillUnlocked.enabled = true;
    }
}
