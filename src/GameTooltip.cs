/*
 * Shows a tooltip near a target. The public init methods set the text, then shared setup places
 * the object above or below the target and sizes the arrow while alpha stays zero. A coroutine
 * waits for layout, moves the bubble back inside the camera's orthographic bounds, re-aims the
 * arrow at the target and then reveals it.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using SoltaVex.Core;

public class GameTooltip : MonoBehaviour
{
    [SerializeField] CanvasGroup _canvasGroup;
    [SerializeField] RectTransform _bubble;
    [SerializeField] TextMeshProUGUI _text;
    [SerializeField] RectTransform _arrow;

    /// <summary>
    /// 
    /// ASSIGNS THE TEXT...
    /// 
    /// </summary>
    public void InitializeMechanicTip(Transform target, MechanicType type, MechanicTooltipSetting setting)
	{
        _text.text = setting.GetTextForMechanic(type);
        SharedInitialization(target, setting);
    }

    /// <summary>
    /// 
    /// ASSIGNS THE TEXT...
    /// 
    /// </summary>
    public void InitializePowerupTip(Transform target, PowerupType type, PowerupTooltipSetting setting)
    {
        _text.text = setting.GetTextForPowerup(type);
        SharedInitialization(target, setting);
    }

    void SharedInitialization(Transform target, TooltipSetting setting)
    {
        // Activation must come first, because StartCoroutine fails on an inactive object.
        gameObject.SetActive(true);

        _canvasGroup.alpha = 0f;

        // Example: with a target y scale of 2 and a yOffset of 0.5, the tooltip sits 1 unit from
        // the target.
        float scale = setting.inheritTargetYScale ? target.lossyScale.y : 1f;

        float yOffset = setting.yOffset * scale;
        if (setting.showAbove == false)
            yOffset = -yOffset;

        transform.position = target.position + new Vector3(0f, yOffset, 0f);

        _arrow.sizeDelta = new Vector2(_arrow.sizeDelta.x, setting.arrowHeight * scale);

        StartCoroutine(ShowTooltipRoutine(target.position));
    }

    /// <summary>
    /// HIDE SETS THIS OBJECT TO INACTIVE
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);//HIDING
    }

    IEnumerator ShowTooltipRoutine(Vector3 targetPos)
    {
        // Waiting a frame lets the new text resize the bubble before its rect is measured.
        yield return null;

        Bounds screenBounds = Camera.main.OrthographicBounds();
        Rect bubbleRect = _bubble.GetWorldRect();

        if (bubbleRect.xMin < screenBounds.min.x)
        {
            transform.Translate(screenBounds.min.x - bubbleRect.xMin, 0f, 0f);
        }
        else if(bubbleRect.xMax > screenBounds.max.x)
		{
            transform.Translate(screenBounds.max.x - bubbleRect.xMax, 0f, 0f);
        }

        yield return null;

        // Only x moves, so the arrow points back at the target after any shift.
        _arrow.position = _arrow.position + new Vector3(targetPos.x - _arrow.position.x, 0f, 0f);

        _canvasGroup.alpha = 1f;
    }
}
