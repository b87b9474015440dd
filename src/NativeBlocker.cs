/*
 * Reference-counts requests for a single blocker dialog: the first Push shows it through
 * DialogManager, and it is destroyed only when Pop brings the count back to zero; extra Pops stay
 * clamped at zero.
 */
using System;
using UnityEngine;

public class NativeBlocker : MonoBehaviour
{
    private static NativeBlocker _currentNativeBlocker = null;
    private static int _count = 0;

    public static void Push()
    {
        if (_currentNativeBlocker == null)
        {
            _currentNativeBlocker = DialogManager.ShowDialog<NativeBlocker>();
        }

        _count++;
    }

    public static void Pop()
    {
        _count--;
        _count = Math.Max(0, _count);

        if (_count == 0 && _currentNativeBlocker != null)
        {
            Destroy(_currentNativeBlocker.gameObject);
            _currentNativeBlocker = null;
        }
    }
}
