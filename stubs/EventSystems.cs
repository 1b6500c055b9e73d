// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): raycasts the UI; the host delivers pointer events.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        [SerializeField] int m_DragThreshold = 10;
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }

        void OnEnable() => current = this;
        void OnDisable() { if (current == this) current = null; }

        // Every active, enabled raycast-target Graphic whose rectangle holds the point; topmost first:
        // higher sortingOrder of the nearest Canvas, then later in the hierarchy.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(Graphic g, int order, List<int> path, int index)>();
            // Graphics are found directly, with no raycaster modules: Unity's RaycastAll asks each
            // enabled BaseRaycaster, so a Graphic on a Canvas without a GraphicRaycaster gets no
            // hit there but does here, and the null camera treats every canvas as screen-space
            // overlay.
            foreach (Graphic g in Object.FindObjectsByType<Graphic>(FindObjectsInactive.Exclude))
            {
                RectTransform rt = g.rectTransform;
                if (!g.isActiveAndEnabled || !g.raycastTarget || rt == null) continue;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out Vector2 p)) continue;
                Rect r = rt.rect;
                if (p.x < r.x || p.y < r.y || p.x >= r.x + r.width || p.y >= r.y + r.height) continue;
                Canvas canvas = g.GetComponentInParent<Canvas>();
                var path = new List<int>();
                for (Transform t = g.transform; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
                hits.Add((g, canvas != null ? canvas.sortingOrder : 0, path, hits.Count));
            }
            hits.Sort((a, b) =>
            {
                if (a.order != b.order) return b.order.CompareTo(a.order);
                int c = ComparePaths(b.path, a.path);
                return c != 0 ? c : a.index.CompareTo(b.index);
            });
            foreach (var h in hits) raycastResults.Add(new RaycastResult { gameObject = h.g.gameObject });
        }

        static int ComparePaths(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++) if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }
}
