/*
 * A drop-down option that filters either by mechanic type or by a custom key with its own label.
 * Only the fields of whichever Initialize overload is called get set; the others keep their
 * defaults.
 */
using UnityEngine;

public class FilterElement : DropDownElement 
{
    MechanicType _mechanicType;
    string _customType;
    string _customDisplayText;

    public MechanicType mechanicType
    {
        get { return _mechanicType; }
    }

    public string customType
    {
        get { return _customType; }
    }

    public string customDisplayText
    {
        get { return _customDisplayText; }
    }

    public void Initialize(MechanicType mechanicType)
    {
        _mechanicType = mechanicType;
        // Example: the Blocker type is labelled "Mechanic: Blocker".
        SetLabel("Mechanic: " + _mechanicType.ToString());
    }

    public void Initialize(string customType, string displayText)
    {
        _customType = customType;
        _customDisplayText = displayText;
        SetLabel(displayText);
    }
}
