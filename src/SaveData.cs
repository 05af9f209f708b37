/*
 * Serializable save record that JsonUtility fills: checkpoint, xp and skill list.
 */
using System;
using System.Collections.Generic;

namespace EntityCreator
{
    [Serializable]
    public class SaveData
    {
        public int currentCheckPoint;
        public float xp;
        public List<Skill> skills = new List<Skill>();
    }
}
