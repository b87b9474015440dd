using UnityEngine;

/// <summary>
/// Sets up the screen for the tools. The game itself runs in portrait; the level and campaign
/// editors lay their panels out side by side and need the wide view.
/// </summary>
public static class GameViewUtils
{
	public static void EditorView()
	{
		Screen.orientation = ScreenOrientation.LandscapeLeft;
	}
}
