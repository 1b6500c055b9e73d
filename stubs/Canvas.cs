// Stand-in for the Unity engine: Canvas, Camera and RectTransformUtility, for a screen-space overlay canvas (world = screen pixels).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public int sortingOrder { get; set; }
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main { get; set; }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored here; Unity projects through a given camera and uses only
        /// x and y when it is null.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

        // The screen point is a line along +z; it meets the rectangle's plane wherever that lies.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 n = rect.rotation * new Vector3(0f, 0f, 1f);
            if (Mathf.Abs(n.z) < 1e-6f) return false;
            Vector3 d = rect.position - new Vector3(screenPoint.x, screenPoint.y, 0f);
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, (d.x * n.x + d.y * n.y + d.z * n.z) / n.z);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
