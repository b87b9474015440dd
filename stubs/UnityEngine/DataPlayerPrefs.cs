// Stand-in for the Unity engine (UnityEngine): PlayerPrefs. The game keeps no preference in it (SecureSaveManager only commits
// them, and no saved field of its is written in this code), so there is nothing to store and Save has nothing to write.
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        public static void Save() { }
    }
}
