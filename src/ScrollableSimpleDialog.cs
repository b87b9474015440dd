/*
 * Adds a preamble text field to SimpleDialog; the three-argument SetMessage fills it and then lets
 * the base version set the message and title, including its title fallback.
 */
using UnityEngine;
using TMPro;

public class ScrollableSimpleDialog : SimpleDialog {
    [SerializeField] TextMeshProUGUI _preambleText;

    public void SetMessage(string message, string title, string preambleText) {
        _preambleText.text = preambleText;
        SetMessage(message, title);
    }
}
