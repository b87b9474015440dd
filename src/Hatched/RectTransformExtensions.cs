/*
 * Nudges a RectTransform so its world rect lies within the main camera's orthographic view,
 * correcting one edge per axis.
 */
using UnityEngine;
using SoltaVex.Core;

namespace Hatched
{
	public static class RectTransformExtensions 
	{
        public static void ClampToScreen( this RectTransform rectTransform )
        {
            var screenBounds = Camera.main.OrthographicBounds();
            var rect = rectTransform.GetWorldRect();

            // Each axis checks the low edge first; for a rect wider than the view, the left edge
            // is aligned. For example, view min x of -5 and rect xMin of -6 move it by +1.
            if( rect.xMin < screenBounds.min.x )
            {
                rectTransform.transform.Translate( screenBounds.min.x - rect.xMin, 0, 0 );
            }
            else if( rect.xMax > screenBounds.max.x )
            {
                rectTransform.transform.Translate( screenBounds.max.x - rect.xMax, 0, 0 );
            }

            if( rect.yMin < screenBounds.min.y )
            {
                rectTransform.transform.Translate( 0, screenBounds.min.y - rect.yMin, 0 );
            }
            else if( rect.yMax > screenBounds.max.y )
            {
                rectTransform.transform.Translate( 0, screenBounds.max.y - rect.yMax, 0 );
            }
        }
	}
}
