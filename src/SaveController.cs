using System.Linq;
using UnityEngine;

namespace EntityCreator
{
    /// <summary>
    /// Persistent holder of the save: loads the default save from Resources and buys skill levels
    /// with its xp.
    /// </summary>
    public class SaveController : MonoBehaviour
    {
        public static SaveController saveController;

        public SaveData gameSaveData;

        private void Awake()
        {
            // Keeps one instance across scene loads; a later copy destroys itself.
            if (saveController != null && saveController != this)
            {
                Destroy(gameObject);
                return;
            }

            saveController = this;
            DontDestroyOnLoad(gameObject);
            gameSaveData = JsonUtility.FromJson<SaveData>(Resources.Load<TextAsset>("SaveData").text);
        }

        public float GetNextSkillLevelRequiredXP(string name)
        {
            Skill skill = gameSaveData.skills.Where(c => c.name == name).First();
            return skill.levels[(int)skill.currentLevel].xpToUnlock;
        }

        /// <summary>
        /// Returns the raised skill, or a skill named "unable" when it is at Seven or the xp does not
        /// cover the next level; then nothing changes.
        /// </summary>
        public Skill TryLevelUpSkill(string name)
        {
            Skill skill = gameSaveData.skills.Where(c => c.name == name).First();

            if (skill.currentLevel == SkillLevel.Seven || gameSaveData.xp < GetNextSkillLevelRequiredXP(name))
            {
                return new Skill { name = "unable" };
            }

            gameSaveData.xp -= GetNextSkillLevelRequiredXP(name);
            skill.currentLevel++;
            return skill;
        }
    }
}
