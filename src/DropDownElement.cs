/*
 * Base drop-down entry that raises onSelect with itself when clicked and lets subclasses set its
 * label. DropDownArgs carries the chosen element to listeners such as OnFilterSelect in
 * CampaignEditor.
 */
using Hatched;
using UnityEngine;
using UnityEngine.UI;

public abstract class DropDownElement : MonoBehaviour
{
    internal EventHandler<DropDownElement, System.EventArgs> onSelect;

    [SerializeField]
    private Text _text;

    public void OnClick() {
        if(onSelect != null) {
            onSelect(this, null);
        }
    }

    protected void SetLabel(string text) {
        _text.text = text;
    }
}

public class DropDownArgs : System.EventArgs
{
    private DropDownElement _element;

    public DropDownArgs(DropDownElement element) {
        _element = element;
    }

    public DropDownElement element {
        get { return _element; }
    }
}
