/*
 * Plays a named UI sound through AudioManager when its object is clicked. Its static helper adds
 * this component to every Button under a root, and DialogManager calls it for each new dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PlaySoundButtonHelper : MonoBehaviour, IPointerClickHandler
{
    [Tooltip("This should match the sound name defined in the AudioManager in the Main.unity scene.")]
    [SerializeField] private string _soundTriggerName = "ui_button_tap";
	
    public static void AttachDefaultButtonSounds(GameObject root)
    {
        // Inactive buttons are included, and buttons that already have the component are skipped
        // so a click never plays twice.
        var buttons = root.GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            if(button.gameObject.GetComponent<PlaySoundButtonHelper>() == null)
            {
                button.gameObject.AddComponent<PlaySoundButtonHelper>();
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.instance.PlaySound(_soundTriggerName, -1);
    }
}
