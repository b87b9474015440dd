/*
 * Reports which known scene is loaded by checking scene names.
 */
using UnityEngine.SceneManagement;

public static class HatchedSceneExtensions
{
    public static HatchedScene GetCurrentHatchedScene()
    {
        int countLoaded = SceneManager.sceneCount;
        // Returns the first loaded scene, in SceneManager order, whose name matches a case, and
        // None when no name matches.
        for (int i = 0; i < countLoaded; i++)
        {
            switch (SceneManager.GetSceneAt(i).name)
            {
                case "Home":
                    return HatchedScene.Home;
                case "World":
                    return HatchedScene.World;
                case "Game":
                    return HatchedScene.Game;
            }
        }

        return HatchedScene.None;
    }
}
