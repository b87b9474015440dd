using UnityEngine;

// Controls behavior for the Social sidebar.
public class SocialSideBar : MonoBehaviour
{
    /// <summary>
    /// Requests has the explicit value 3, so renumbering it changes the integer that any stored
    /// selectedTab maps to.
    /// </summary>
    public enum SocialSideBarTab
    {
        None,
        Requests = 3
    }

    [SerializeField] private GameObject _blocker = null;
    [SerializeField] private GameObject _empty = null;
    [SerializeField] private GameObject _requestsTab = null;
    [SerializeField] private SocialRequestListDisplay _requestsDisplay = null;
    private Animator _animator = null;

    // The sidebar is no longer in use, so it removes itself.
    void Start()
    {
        // The whole object is removed, so the handlers below stop running once the destroy takes
        // effect.
        Destroy(gameObject);
    }

    void Update()
    {
        // Show the requests tab when Facebook is available.
        if (_requestsTab.activeSelf != FacebookService.instance.isAvailable)
        {
            _requestsTab.SetActive(FacebookService.instance.isAvailable);
        }
    }

    // Refreshes the active tab, showing the fresh content for that tab.
    private void RefreshTab()
    {
        // Both panels are hidden first so that exactly one is visible after the switch.
        _requestsDisplay.gameObject.SetActive(false);
        _empty.SetActive(false);

        SocialSideBarTab selectedTab = SocialSideBarState.instance.selectedTab;
        switch (selectedTab)
        {
            case SocialSideBarTab.Requests:
                _requestsDisplay.gameObject.SetActive(true);
                break;
            // None, or any unlisted value, shows the empty panel.
            default:
                _empty.SetActive(true);
                break;
        }
    }

    // Hides and shows the sidebar depending on its current state.
    public void HandlePressLeaderboardButton()
    {
        // The animator's "Onscreen" bool is the only record of whether the sidebar is open; Open
        // and Close both set it.
        if (!_animator.GetBool("Onscreen"))
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    // Hides the sidebar when the darkened blocker screen is pressed.
    public void HandlePressOffSidebar()
    {
        Close();
    }

    // Opens the social sidebar onscreen.
    private void Open()
    {
        _animator.SetBool("Onscreen", true);
        _blocker.SetActive(true);

        // Refreshes on every open so the content matches the stored tab.
        RefreshTab();
    }

    // Closes the social sidebar.
    private void Close()
    {
        _animator.SetBool("Onscreen", false);
        _blocker.SetActive(false);
    }

    // Shows the Social Requests page.
    public void SelectRequests()
    {
        // The selection lives on the shared SocialSideBarState rather than on this component.
        SocialSideBarState.instance.selectedTab = SocialSideBarTab.Requests;

        RefreshTab();
    }
}
