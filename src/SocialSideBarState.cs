/// <summary>
/// Sidebar state that outlives the sidebar object, so the chosen tab is still selected when the
/// sidebar is created again.
/// </summary>
public class SocialSideBarState
{
	private static SocialSideBarState _instance;

	public static SocialSideBarState instance { get { return _instance ?? (_instance = new SocialSideBarState()); } }

	public SocialSideBar.SocialSideBarTab selectedTab = SocialSideBar.SocialSideBarTab.None;
}
