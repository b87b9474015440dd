/// <summary>
/// What must happen before an asset bundle can be used, as ContentManager answers it from the local
/// and remote content manifests.
/// </summary>
public enum BundleAccessRequiredAction
{
    /// <summary>The local copy is up to date (or the newest we can get while offline).</summary>
    None = 0,
    /// <summary>The server has a newer copy, or we have none: download it.</summary>
    Download = 1,
    /// <summary>A newer copy needs newer baked game data too, which only a restart loads.</summary>
    DownloadBakedContent = 2,
    /// <summary>No local copy and the backend is not reachable.</summary>
    ComeOnline = 3,
    /// <summary>The server does not list the bundle yet ("coming soon").</summary>
    WaitForUpdate = 4,
}
