/*
 * Tracks pointer enter and exit events and, while the pointer is over this object, requests the
 * "hand_point" cursor every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonHoverScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
  private bool pointerHovering = false;
  
  public void OnPointerEnter(PointerEventData eventData) {
    pointerHovering = true;
  }

  public void OnPointerExit(PointerEventData eventData) {
    pointerHovering = false;
  }

  private void Update() {
    if (pointerHovering) {
      CursorManager.RequestCursor("hand_point");
    }
  }
}
