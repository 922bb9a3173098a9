/*
 * Every LateUpdate, scales this rect uniformly to fit inside its parent rect, keeping its aspect
 * ratio, and zeroes its anchored position.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(RectTransform))]
public class AspectRatioScript : MonoBehaviour {
  private void LateUpdate() {
    RectTransform rect = GetComponent<RectTransform>();
    RectTransform parent = rect.parent as RectTransform;
    if (parent == null) { return; }

    Vector2 rectSize = rect.rect.size;
    Vector2 parentSize = parent.rect.size;

    float scaleX = parentSize.x / rectSize.x;
    float scaleY = parentSize.y / rectSize.y;

    // The smaller ratio fits the tighter axis, so a parent of 200×100 over a rect of 100×100 gives
    // 2 and 1, and the scale is 1.
    float uniformScale = Mathf.Min(scaleX, scaleY);

    rect.localScale = new Vector3(uniformScale, uniformScale, 1f);

    rect.anchoredPosition = Vector2.zero;
  }
}
