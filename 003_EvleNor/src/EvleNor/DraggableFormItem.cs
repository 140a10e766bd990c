/*
 * Lets a form item be dragged with the pointer. While dragging, a small black icon follows the
 * pointer across the canvas. On release, the icon is destroyed, and if the pointer is over another
 * IDraggableFormItem, this item's IDraggableFormItem is told to MoveTo it. The icon is a temporary
 * GameObject under the nearest parent Canvas, kept only for the length of one drag.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvleNor
{
    public class DraggableFormItem : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
    {

        /// <summary>
        /// Temporary icon object, created in OnBeginDrag and destroyed in OnEndDrag.
        /// </summary>
        GameObject m_DraggingIcon;
        /// <summary>
        /// Rectangle whose plane is used to turn screen positions into world positions for the
        /// icon.
        /// </summary>
        RectTransform m_DraggingPlane;

        public Sprite dragIcon;
        public bool dragOnSurfaces = true;
        /// <summary>
        /// Goes true on the first OnDrag and false in OnEndDrag.
        /// </summary>
        public bool isBeingDragged;

        public void OnBeginDrag(PointerEventData eventData)
        {
            var canvas = FindInParents<Canvas>(gameObject);
            if (canvas == null)
                return;

            // We have clicked something that can be dragged.
            // What we want to do is create an icon for this.
            m_DraggingIcon = new GameObject("icon");

            m_DraggingIcon.transform.SetParent(canvas.transform, false);
            m_DraggingIcon.transform.SetAsLastSibling();

            var image = m_DraggingIcon.AddComponent<Image>();
            image.sprite = dragIcon;
            // A quarter-size black copy of dragIcon.
            m_DraggingIcon.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
            image.color = Color.black;
            // Keeps the icon from catching raycasts, so the hover list under the pointer shows
            // what lies beneath it.
            image.raycastTarget = false;
            // With dragOnSurfaces, the icon follows the surface under the pointer; otherwise it
            // stays on the canvas plane.
            if (dragOnSurfaces)
                m_DraggingPlane = transform as RectTransform;
            else
                m_DraggingPlane = canvas.transform as RectTransform;

            SetDraggedPosition(eventData);
        }

        public void OnDrag(PointerEventData data)
        {
            isBeingDragged = true;
            if (m_DraggingIcon != null)
                SetDraggedPosition(data);
        }

        void SetDraggedPosition(PointerEventData data)
        {
            // Changes the plane to whatever RectTransform the pointer has just entered, so the
            // icon tilts with that surface.
            if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
                m_DraggingPlane = data.pointerEnter.transform as RectTransform;

            var rt = m_DraggingIcon.GetComponent<RectTransform>();
            Vector3 globalMousePos;
            // If the screen point doesn't hit the plane, the icon keeps its last position.
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
            {
                rt.position = globalMousePos;
                rt.rotation = m_DraggingPlane.rotation;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Destroy the "drag icon"
            if (m_DraggingIcon != null)
                Destroy(m_DraggingIcon);

            Debug.Log("Dragged to " + eventData.position.ToString());

            isBeingDragged = false;

            // A drop target is looked for only when at least two objects are hovered. The
            // second-to-last entry is used: with three hovered objects, index 1.
            if (eventData.hovered.Count > 1)
            {
                GameObject overlappingGameObject = eventData.hovered[eventData.hovered.Count - 2].gameObject;
                IDraggableFormItem draggableFormItem = overlappingGameObject.GetComponentInParent<IDraggableFormItem>();
                if (draggableFormItem != null)
                {
                    GetComponent<IDraggableFormItem>().MoveTo(draggableFormItem);
                }
                else
                    Debug.Log("Dragged onto " + overlappingGameObject.name);
            }
        }

        public void OnDragEnter()
        {
            Debug.Log("Dragging on " + gameObject.name);
        }

        /// <summary>
        /// Searches the object itself first, then each parent up to the root, and returns the first
        /// match. The result is null for a null object or when no match exists.
        /// </summary>
        public static T FindInParents<T>(GameObject go) where T : Component
        {
            if (go == null)
                return null;

            var comp = go.GetComponent<T>();

            if (comp != null)
                return comp;

            Transform t = go.transform.parent;
            while (t != null && comp == null)
            {
                comp = t.gameObject.GetComponent<T>();
                t = t.parent;
            }

            return comp;
        }
    }
}
