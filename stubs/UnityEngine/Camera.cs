// Stand-in for the Unity engine (UnityEngine): Camera with orthographic maths only. Conversions use the camera's
// position (rotation ignored), orthographicSize and the Screen size: the view is 2*size high and 2*size*aspect wide.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first active, enabled camera, preferring one on a GameObject named "Main Camera" (Unity's main camera).</summary>
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (var cam in FindObjectsOfType<Camera>())
                {
                    if (!cam.isActiveAndEnabled) continue;
                    if (cam.gameObject.name == "Main Camera") return cam;
                    if (any == null) any = cam;
                }
                return any;
            }
        }

        public float orthographicSize { get; set; } = 5f;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)Screen.width / Screen.height;

        Vector2 viewSize => new Vector2(2f * orthographicSize * aspect, 2f * orthographicSize);

        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            Vector3 pos = transform.position;
            Vector2 size = viewSize;
            return new Vector3(pos.x + (p.x - 0.5f) * size.x, pos.y + (p.y - 0.5f) * size.y, pos.z + p.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 pos = transform.position;
            Vector2 size = viewSize;
            return new Vector3((w.x - pos.x) / size.x + 0.5f, (w.y - pos.y) / size.y + 0.5f, w.z - pos.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z));

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
