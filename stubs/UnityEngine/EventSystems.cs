// Stand-in for the Unity engine (UnityEngine.EventSystems): event data, handler interfaces, the EventSystem and raycasters.
// No input module: tests and the Player call the handlers; RaycastAll asks the enabled raycasters with plain rectangle maths.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Imitates Unity's UI event types: handler interfaces, pointer data, raycast results,
    /// EventSystem and raycasters. EventSystems and raycasters join static lists in OnEnable and
    /// leave them in OnDisable. current gives the first system, and RaycastAll sorts every active
    /// raycaster's hits front to back. The PointerEventData constructor ignores its EventSystem
    /// argument, which Unity's stores.
    /// </summary>
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) { pointerId = -1; }

        public GameObject pointerDrag { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
    }

    /// <summary>Base of the UI components; the messages are virtual so subclasses extend them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        /// <summary>The first enabled EventSystem; setting one moves it to the front.</summary>
        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set { s_Systems.Remove(value); if (value != null) s_Systems.Insert(0, value); }
        }

        protected override void OnEnable() { base.OnEnable(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        /// <summary>Asks every enabled raycaster and sorts the hits front to back.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var module in BaseRaycaster.active)
                if (module != null && module.IsActive()) module.Raycast(eventData, raycastResults);
            // Unlike Unity's comparer, this one skips the depth of the raycasters' event cameras
            // and each hit's distance, so hits that tie on the remaining keys fall back to index
            // order.
            raycastResults.Sort((a, b) =>
            {
                if (a.module != b.module)
                {
                    int c = b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                    if (c != 0) return c;
                    c = b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
                    if (c != 0) return c;
                }
                if (a.sortingLayer != b.sortingLayer)
                    return SortingLayer.GetLayerValueFromID(b.sortingLayer).CompareTo(SortingLayer.GetLayerValueFromID(a.sortingLayer));
                if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
                if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
                return a.index.CompareTo(b.index);
            });
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> active = new List<BaseRaycaster>();
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }
        protected override void OnEnable() { base.OnEnable(); if (!active.Contains(this)) active.Add(this); }
        protected override void OnDisable() { active.Remove(this); base.OnDisable(); }
    }
}
