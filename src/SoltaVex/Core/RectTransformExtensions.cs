using UnityEngine;

namespace SoltaVex.Core
{
    public static class RectTransformExtensions
    {
        /// <summary>
        /// The rect's corners in world space, as min and max. With rotation it is the box around
        /// the bottom-left and top-right corners.
        /// </summary>
        public static Rect GetWorldRect(this RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        }

        /// <summary>
        /// The rect in screen pixels as the camera sees it, comparable with Input.mousePosition.
        /// </summary>
        public static Rect GetScreenRect(this RectTransform rectTransform, Camera camera)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Vector3 min = camera.WorldToScreenPoint(corners[0]);
            Vector3 max = camera.WorldToScreenPoint(corners[2]);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        /// <summary>
        /// The matrix, in the container's local space, that moves and scales this rect onto the
        /// container's rect. Given to the container as its local position and scale, it makes this
        /// rect fill the space the container fills when unmoved. With preserveAspect both axes
        /// take the smaller scale, so the whole rect stays in view.
        /// </summary>
        public static Matrix4x4 GetRectTransformFitMatrix(this RectTransform rectTransform, RectTransform container, bool preserveAspect)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Vector3 min = container.InverseTransformPoint(corners[0]);
            Vector3 max = container.InverseTransformPoint(corners[2]);
            Rect rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            Rect target = container.rect;

            var scale = new Vector3(target.width / rect.width, target.height / rect.height, 1f);
            if (preserveAspect)
            {
                scale.x = scale.y = Mathf.Min(scale.x, scale.y);
            }

            var translation = new Vector3(target.center.x - rect.center.x * scale.x, target.center.y - rect.center.y * scale.y, 0f);
            return Matrix4x4.TRS(translation, Quaternion.identity, scale);
        }
    }
}
