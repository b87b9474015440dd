/*
 * Computes the world-space box an orthographic camera sees, centred on its position; for example,
 * size 5 on a 1920x1080 screen gives 17.78 by 10, with zero depth.
 */
using UnityEngine;

public static class CameraExtensions 
{
    public static Bounds OrthographicBounds( this Camera camera )
    {
        float screenAspect = (float)Screen.width / (float)Screen.height;
        float cameraHeight = camera.orthographicSize * 2f;
        Bounds bounds = new Bounds(
            camera.transform.position,
            new Vector3( cameraHeight * screenAspect, cameraHeight, 0 ) );
        return bounds;
    }
}
