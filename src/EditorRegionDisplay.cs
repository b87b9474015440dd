/*
 * Acts as one region's row in the level editor: it shows the region's index, colour swatch, type
 * dropdown and visibility toggle, and turns UI input into the onSelect, onColorChange and
 * onVisibilityChange callbacks plus DataChange calls. Property setters keep the stored state and
 * its widget in step. Colour picks come back through OnColorValueChanged, and type choices through
 * OnTypeSelected. Start fills the dropdown with its type entries.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EditorRegionDisplay : LevelEditorComponent
{
    public bool isVisible
    {
        get
        {
            // Visibility has no backing field; the toggle's state is the only record of it.
            return _visibilityToggle.isOn;
        }
        set
        {
            _visibilityToggle.isOn = value;
        }
    }

    public int index
    {
        get
        {
            return _index;
        }
        set
        {
            _index = value;

            _indexText.text = _index.ToString();
        }
    }

    public Color color
    {
        get
        {
            return _color;
        }
        set
        {
            _color = value;

            _colorImage.color = _color;
        }
    }

    public RegionType type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;

            // Only the label changes here; no callback or DataChange fires, unlike a choice made
            // in the dropdown.
            _typeDropDown.SetLabel(_type.ToString());
        }
    }

    public EventHandler<EditorRegionDisplay, EventArgs> onColorChange;
    public EventHandler<EditorRegionDisplay, EventArgs> onSelect;
    public EventHandler<EditorRegionDisplay, EventArgs> onVisibilityChange;

    [SerializeField, Header("UI References")] private Image _colorImage;
    [SerializeField] private ColorPicker _colorPicker;
    [SerializeField] private Text _indexText;
    [SerializeField] private DropDownSelector _typeDropDown;
    [SerializeField] private Toggle _visibilityToggle;
    [SerializeField] private GameObject _selectionOutline;

    [SerializeField, Header("State"), ReadOnly] private int _index = 0;
    [SerializeField, ReadOnly] private Color _color;
    [SerializeField, ReadOnly] private RegionType _type = RegionType.None;

    private void Start()
    {
        // The starting colour is read from the swatch's own colour.
        _color = _colorImage.color;

        _typeDropDown.onSelect += OnTypeSelected;

        AddTypeElement(RegionType.None);
        AddTypeElement(RegionType.FTUE_Mask);
        AddTypeElement(RegionType.FTUE_Click);
        AddTypeElement(RegionType.Flowing);
    }

    private void AddTypeElement(RegionType type)
    {
        _typeDropDown.AddElement<RegionTypeElement>(element =>
        {
            element.Initialize(type);
        });
    }

    public void Deselect()
    {
        _selectionOutline.SetActive(false);
    }

    public void OnBaseSelect()
    {
        if (onSelect != null) onSelect(this, null);

        _selectionOutline.SetActive(true);
    }

    public void OnColorPressed()
    {
        // Earlier listeners are removed, so later picks reach only this display.
        _colorPicker.onValueChanged.RemoveAllListeners();

        _colorPicker.transform.parent.gameObject.SetActive(true);
        _colorPicker.CurrentColor = _color;
        _colorPicker.onValueChanged.AddListener(OnColorValueChanged);

        OnBaseSelect();
    }

    private void OnColorValueChanged(Color color)
    {
        _color = color;
        _colorImage.color = _color;

        if (onColorChange != null) onColorChange(this, null);

        DataChange();
    }

    private void OnTypeSelected(DropDownSelector sender, DropDownArgs e)
    {
        // The cast holds for the entries added by AddTypeElement, which are all RegionTypeElement.
        type = (e.element as RegionTypeElement).regionType;

        _typeDropDown.Close();

        DataChange();

        OnBaseSelect();
    }

    public void OnVisibilityToggled()
    {
        if (onVisibilityChange != null) onVisibilityChange(this, null);
    }

    /// <summary>
    /// Index and colour are left unchanged.
    /// </summary>
    public void Reset()
    {
        type = RegionType.None;
        isVisible = false;
    }
}
