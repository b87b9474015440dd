/*
 * Edits one item objective, which item must be made and how many, stored in a State object.
 * Clicking the image opens a single selector popup whose callback, UpdateItemObjectiveType, closes
 * it, sets the item sprite and has the LevelEditor recount and mark the data changed; a value
 * below 1 removes this entry from the editor instead. Initialize must run first, since it creates
 * the State and stores the editor that the other methods use.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorItemObjectiveEntry : MonoBehaviour
{
    public class State
    {
        public int itemObjectiveValue;
        public int itemObjectiveCount;
    }

    public State state { get; private set; }

    public void Initialize(LevelEditor levelEditor, LevelObjective objective=null)
    {
        state = new State();
        _levelEditor = levelEditor;

        // Only MakeItem objectives fill the entry; otherwise both state values stay at 0.
        if (objective != null && objective.spaceType == MechanicType.MakeItem)
        {
            UpdateItemObjectiveType(objective.detail);
            _itemObjectiveCountText.text = objective.amount.ToString();
            state.itemObjectiveValue = objective.detail;
            state.itemObjectiveCount = objective.amount;
        }
    }

    #region Public Methods



    public void OnImageClicked()
    {
        // Only one selector popup exists at a time; further clicks are ignored until a choice
        // closes it.
        if (_itemObjectiveSelection != null)
            return;

        var canvas = GetComponentInParent<Canvas>();
        _itemObjectiveSelection = GameObject.Instantiate(_itemObjectiveSelectionPrefab);
        _itemObjectiveSelection.transform.SetParent(canvas.transform, false);
        var rect = _itemObjectiveSelection.GetComponent<RectTransform>();
        // The image's rect center is taken to world space and then to viewport coordinates (0..1),
        // which become both anchors so the popup is pinned to that point; this needs Camera.main.
        Vector2 pivot = _itemObjectiveImage.rectTransform.localToWorldMatrix.MultiplyPoint3x4(_itemObjectiveImage.rectTransform.rect.center);
        Vector2 anchor = Camera.main.WorldToViewportPoint(pivot);
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        _itemObjectiveSelection.GetComponent<EditorItemObjectiveSelector>().Initialize(UpdateItemObjectiveType);
    }

    #endregion

    #region Private Methods

    private void UpdateItemObjectiveType(int value)
    {
        if (_itemObjectiveSelection != null)
        {
            Destroy(_itemObjectiveSelection.gameObject);
            _itemObjectiveSelection = null;
        }

        state.itemObjectiveValue = value;
        if (value >= 1)
        {
            // Item values start at 1, so value 3 shows itemSprites[2].
            _itemObjectiveImage.sprite = _levelEditor.itemSprites[state.itemObjectiveValue - 1].normal;
            _itemObjectiveCountText.interactable = true;
        }
        else
        {
            _itemObjectiveImage.sprite = _levelEditor.redX;
            _itemObjectiveCountText.interactable = false;
            _levelEditor.RemoveItemObjective(this);
        }

        _levelEditor.UpdateMechanicCounts();
        _levelEditor.DataChanged(this, null);
    }

    public void RefreshItemObjectiveCount()
    {
        // Zero, negative and unparsable text all store 0 and rewrite the field to "0"; positive
        // text such as "007" is stored as 7 but left as typed.
        int val; if (int.TryParse(_itemObjectiveCountText.text, out val) && val > 0)
        {
            state.itemObjectiveCount = val;
        }
        else
        {
            state.itemObjectiveCount = 0;
            _itemObjectiveCountText.text = state.itemObjectiveCount.ToString();
        }

        _levelEditor.UpdateMechanicCounts();
        _levelEditor.DataChanged(this, null);
    }

    #endregion

    #region Variables (serialized)

    [SerializeField]
    private GameObject _itemObjectiveSelectionPrefab;
    private GameObject _itemObjectiveSelection;
    [SerializeField]
    private Image _itemObjectiveImage;
    [SerializeField]
    private InputField _itemObjectiveCountText;

    #endregion

    #region Variables (private)

    private LevelEditor _levelEditor;

    #endregion
}
