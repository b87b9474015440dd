/*
 * Sets a scrollbar to 0 and then to 1 on two later frames, so the final assignment is a real value
 * change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static class ScrollbarExtensions 
{
	public static void ResetToTop( this Scrollbar bar )
    {
        new Task( ResetToTopRoutine( bar ) );
    }

    private static IEnumerator ResetToTopRoutine( Scrollbar bar )
    {
        yield return null;
        bar.value = 0;
        yield return null;
        bar.value = 1;
    }
}
