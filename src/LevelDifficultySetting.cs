/*
 * Serializable pair of a limit and a score; Level starts with three of them.
 */
using UnityEngine;

[System.Serializable]
public class LevelDifficultySetting
{
    public int limit;
    public int score;
    
    public LevelDifficultySetting() {
    }
}
