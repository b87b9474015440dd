/// <summary>
/// A value kept in PlayerPrefs. Changes are held until SecureSaveManager saves the dirty fields and
/// then commits PlayerPrefs.
/// </summary>
public abstract class SecureSaveField
{
    public abstract bool isDirty { get; }

    /// <summary>
    /// Writes the value to PlayerPrefs and clears isDirty; the caller commits PlayerPrefs.
    /// </summary>
    public abstract void Save();
}
