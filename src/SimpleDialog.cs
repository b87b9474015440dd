/*
 * Shows a message dialog with a title and option buttons cloned from a template. The static Show
 * overloads build it through DialogManager with an OK option and an optional Cancel. Pressing any
 * option destroys the dialog and then runs that option's callback.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class SimpleDialog : MonoBehaviour {
    [SerializeField] GameObject _buttonTemplate;
    [SerializeField] TextMeshProUGUI _title;
	[SerializeField] TextMeshProUGUI _message;

    public static void Show(string message, string title, System.Action onOk = null, System.Action onCancel = null) {
        var dialog = DialogManager.ShowDialog<SimpleDialog>();
        dialog.SetMessage(message, title);
        dialog.AddOption(SystemLocalizationSettings.main.okButton, onOk);

        // The Cancel button appears only when a cancel callback is given.
        if (onCancel != null) {
            dialog.AddOption(SystemLocalizationSettings.main.cancelButton, onCancel);
        }
    }

    public static void Show(string message, System.Action onOk = null, System.Action onCancel = null) {
        var dialog = DialogManager.ShowDialog<SimpleDialog>();
        dialog.SetMessage(message);
        dialog.AddOption(SystemLocalizationSettings.main.okButton, onOk);

        if (onCancel != null) {
            dialog.AddOption(SystemLocalizationSettings.main.cancelButton, onCancel);
        }
    }

    public void SetMessage(string message, string title = null) {
		_message.text = message;
		// A null or empty title falls back to the localized general message title.
		_title.text = string.IsNullOrEmpty(title) ? SystemLocalizationSettings.main.generalMessageTitle : title;
    }

    public void AddOption(string label, System.Action onPress = null) {
        // Clones go under the template's parent, so buttons line up in the order added; the
        // template itself is left unchanged.
        GameObject buttonInstance = Instantiate(_buttonTemplate);
        buttonInstance.transform.SetParent(_buttonTemplate.transform.parent, false);     
        buttonInstance.GetComponentInChildren<TextMeshProUGUI>(true).text = label;
        buttonInstance.GetComponentInChildren<UnityEngine.UI.Button>(true).onClick.AddListener(() => HandlePressOption(onPress));
		buttonInstance.SetActive(true);
    }
		
    private void HandlePressOption(System.Action onComplete) {
        // Unity defers Destroy to the end of the frame, so the callback below still runs and may
        // open a new dialog.
        Destroy(this.gameObject);

        if (onComplete != null) {
            onComplete();
        }
    }
}
