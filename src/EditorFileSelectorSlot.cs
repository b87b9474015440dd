/*
 * Shows one entry in a level-load list and raises onClick with itself when clicked. Initialize
 * binds a text asset and displays its name; InitializeGeneric displays free text and clears the
 * asset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Shows the object name of a level being selected to load
/// </summary>
public class EditorFileSelectorSlot : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Text      _nameText;

    private TextAsset _fileData;

    public EventHandler<EditorFileSelectorSlot, System.EventArgs> onClick;

    public TextAsset fileData       { get { return _fileData; } }
    /// <summary>
    /// Reads the asset's name, so it needs a slot set up with Initialize; genericName reads the
    /// displayed text for either kind.
    /// </summary>
    public string    levelName      { get { return _fileData.name; } }
    public string    genericName    { get { return _nameText.text; } }

    #region Public Methods

    public void Initialize(TextAsset file)
    {
        _fileData = file;
        _nameText.text = levelName;
    }

    public void InitializeGeneric(string nameText)
    {
        _fileData = null;
        _nameText.text = nameText;
    }

    #endregion

    #region Public Callbacks

    public void OnPointerClick(PointerEventData eventData)
    {
        if (this.onClick != null) this.onClick(this, null);
    }

    #endregion
}
