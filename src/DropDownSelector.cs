/*
 * A drop-down button whose options are spawned from a prefab into a container. Showing or hiding
 * that container opens and closes the list. Each option's onSelect is passed on as this selector's
 * onSelect, carrying the chosen element in DropDownArgs, so listeners subscribe once to the
 * selector rather than to every option.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class DropDownSelector : MonoBehaviour 
{
    public EventHandler<DropDownSelector, DropDownArgs> onSelect;

    [SerializeField]
    Text _text = null;

    [SerializeField]
    Button _button = null;

    [SerializeField]
    Transform _elementContainer = null;

    [SerializeField]
    GameObject _elementPrefab = null;

    List<DropDownElement> _elements = new List<DropDownElement>();

    /// <summary>
    /// The selection handler is attached before the initializer runs, and the element is stored
    /// after it. T must be a component on the prefab, otherwise GetComponent gives null and the
    /// subscription throws.
    /// </summary>
    public void AddElement<T>(Action<T> Initializer) where T : DropDownElement
    {
        GameObject elementSlot = Instantiate(_elementPrefab);
        elementSlot.transform.SetParent(_elementContainer, false);

        T element = elementSlot.GetComponent<T>();

        element.onSelect += OnElementSelect;

        Initializer(element);

        _elements.Add(element);
    }

    public void Close()
    {
        _elementContainer.gameObject.SetActive(false);
    }

    public void Disable()
    {
        _button.interactable = false;
    }

    public void Enable()
    {
        _button.interactable = true;
    }

    /// <summary>
    /// Toggles the list, while Open and Close force a state.
    /// </summary>
    public void OnClick()
    {
        _elementContainer.gameObject.SetActive(!_elementContainer.gameObject.activeSelf);
    }

    public void Open()
    {
        _elementContainer.gameObject.SetActive(true);
    }

    void OnElementSelect(DropDownElement sender, EventArgs e)
    {
        if (onSelect != null)
            onSelect(this, new DropDownArgs(sender));
    }

    public void SetLabel(string text)
    {
        _text.text = text;
    }
}
