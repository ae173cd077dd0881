/*
 * Keeps the currently selected entry inside a vertical ScrollRect's viewport. Each frame, if
 * auto-scroll is on, Update checks the EventSystem selection, and when it changes to a descendant
 * of the content it starts a coroutine. The coroutine calls ScrollStep every frame to move
 * verticalNormalizedPosition part of the way toward the target. ScrollStep works in content
 * pixels: it sums anchoredPosition.y up to the content, compares that span with the visible
 * window, and converts the result back to a normalized value. The scrollId counter makes an older
 * coroutine stop when a newer one starts.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollToSelected : MonoBehaviour
{

  private enum SelectablePosition
  {
    None,
    First,
    Middle,
    Last,
    FirstAndLast
  }

  public bool autoScrollToSelected;
  public float topPadding;
  public float bottomPadding;
  [TooltipAttribute("This value can manually adjust the offset if the ScrollRect is misbehaving. Have you made all your children have a Y pivot of 1?")]
  public float offsetHack;
  [Header("Required: Children must have a Y Pivot of 1!")]
  public float scrollSpeed = 10f;

  private ScrollRect scrollRect;
  private RectTransform rectTransform;
  private RectTransform contentRectTransform;
  /// <summary>
  /// Last selection handled; cleared whenever the selection is empty or outside the content, so
  /// reselecting the same object scrolls again.
  /// </summary>
  private GameObject wasSelected;
  /// <summary>
  /// Target picked from the selection, letting its coroutine abort once the selection moves
  /// elsewhere.
  /// </summary>
  private GameObject lastAutoSelect;
  /// <summary>
  /// Bumped by every ScrollToCo; a running coroutine quits when this no longer matches its own id.
  /// </summary>
  private int scrollId;

  void Awake()
  {
    scrollRect = GetComponent<ScrollRect>();
    rectTransform = GetComponent<RectTransform>();
    contentRectTransform = scrollRect.content;
  }

  void Update()
  {
    if (autoScrollToSelected)
    {
      UpdateScrollToSelected();
    }
  }

  void UpdateScrollToSelected()
  {
    GameObject selected = EventSystem.current.currentSelectedGameObject;
    if (selected == null)
    {
      wasSelected = null;
      return;
    }

    if (!HasValidParent(selected.transform))
    {
      wasSelected = null;
      return;
    }

    if (selected != wasSelected)
    {
      lastAutoSelect = selected;
      ScrollTo(selected.GetComponent<RectTransform>());
      wasSelected = selected;
    }
  }

  public void SnapTo(RectTransform targetRectTransform)
  {
    // Only a direct child is accepted without an error; deeper descendants are logged but still
    // snapped.
    if (targetRectTransform.parent != contentRectTransform.transform)
    {
      Debug.LogError("Trying to snap to object that isn't the child of the scroll content object!");
    }

    // snapToGoal makes the lerp factor clamp to 1, so the position jumps in one call.
    ScrollStep(targetRectTransform, GetSelectablePosition(targetRectTransform), true);
  }

  public void ScrollTo(RectTransform targetRectTransform)
  {
    StartCoroutine(ScrollToCo(targetRectTransform));
  }

  IEnumerator ScrollToCo(RectTransform targetRectTransform)
  {
    scrollId++;
    int id = scrollId;
    bool wasAutoSelected = lastAutoSelect == targetRectTransform.gameObject;
    // The ScrollRect is disabled while animating and re-enabled at the end; a run superseded by a
    // newer one leaves that to the newer run.
    scrollRect.enabled = false;
    SelectablePosition selectablePosition = GetSelectablePosition(targetRectTransform);
    float dist = Mathf.Abs(ScrollStep(targetRectTransform, selectablePosition, false));

    // Duration grows with the normalized distance, with a floor: distance 0.1 gives 0.1 / 0.33 ≈
    // 0.30 s, while 0.05 gives 0.15 s, raised to 0.25 s.
    float scrollTime = Mathf.Max(dist / 0.33f, 0.25f);
    float scrollT = 0;

    while (scrollT < scrollTime)
    {
      scrollT += Time.deltaTime;
      ScrollStep(targetRectTransform, selectablePosition, false);
      yield return null;

      if (id != scrollId)
      {
        yield break;
      }
      // Only a scroll started from the selection is cut short when the selection changes; a direct
      // ScrollTo call keeps running.
      if (wasAutoSelected && targetRectTransform.gameObject != EventSystem.current.currentSelectedGameObject)
      {
        break;
      }
    }

    scrollRect.enabled = true;
  }

  private float ScrollStep(RectTransform targetRectTransform, SelectablePosition position, bool snapToGoal = false)
  {
    if (!HasValidParent(targetRectTransform))
    {
      Debug.LogWarning("Can't scroll. Target has to be child of the ScrollRect content");
      return 0;
    }

    float contentHeightDifference = GetContentHeightDifference();

    float targetPosition = targetRectTransform.anchoredPosition.y;
    RectTransform current = targetRectTransform.parent as RectTransform;
    // The HasValidParent check above ensures this walk reaches the content before running out of
    // parents.
    while (current != contentRectTransform.transform)
    {
      targetPosition += current.anchoredPosition.y;
      current = current.parent as RectTransform;
    }

    // With a Y pivot of 1, anchoredPosition.y is the top edge and lower entries are more negative;
    // this is the top edge plus padding.
    float positionWithPaddings = targetPosition + topPadding + offsetHack;
    float positionWithPaddingsBottom = positionWithPaddings - targetRectTransform.rect.height - bottomPadding;

    float scrollPositionTop = NormalizedToPosition(scrollRect.verticalNormalizedPosition, contentHeightDifference);
    float scrollPositionBottom = scrollPositionTop - scrollRect.viewport.rect.height;

    bool shouldScroll = false;
    float setScrollPositionInPixels = 0;
    float distance = 0;

    // Top edge above the window: scroll so the padded top sits at the window top.
    if (positionWithPaddings > scrollPositionTop)
    {
      setScrollPositionInPixels = positionWithPaddings;
      shouldScroll = true;
    }
    else if (positionWithPaddingsBottom < scrollPositionBottom)
    {
      // If the top is already aligned, the entry is taller than the window, so it is not pushed
      // down to show its bottom.
      if (!Mathf.Approximately(positionWithPaddings, scrollPositionTop))
      {
        // outside is negative, so adding it moves the window down by exactly the overhang.
        float outside = positionWithPaddingsBottom - scrollPositionBottom;
        setScrollPositionInPixels = scrollPositionTop + outside;
        shouldScroll = true;
      }
    }

    if (shouldScroll)
    {
      float normalized = PositionToNormalized(setScrollPositionInPixels, contentHeightDifference);
      // A factor of scrollSpeed * deltaTime covers part of the remaining gap per frame, e.g. 10 ×
      // 0.016 = 0.16.
      scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, normalized, snapToGoal ? 10000f : scrollSpeed * Time.deltaTime);
      distance = normalized - scrollRect.verticalNormalizedPosition;
    }

    if (scrollRect.verticalScrollbar != null)
    {
      scrollRect.verticalScrollbar.value = scrollRect.verticalNormalizedPosition;
    }

    return distance;
  }

  float GetContentHeightDifference()
  {
    return contentRectTransform.rect.height - scrollRect.viewport.rect.height;
  }

  /// <summary>
  /// Maps normalized 1 (top) to 0 and 0 (bottom) to minus the overflow: with content 1000 and
  /// viewport 400, 0.5 gives −300.
  /// </summary>
  float NormalizedToPosition(float normPos, float contentHeightDifference)
  {
    return (normPos - 1f) * contentHeightDifference;
  }

  /// <summary>
  /// Inverse of NormalizedToPosition: −300 / 600 + 1 gives 0.5 back.
  /// </summary>
  float PositionToNormalized(float pos, float contentHeightDifference)
  {
    return (pos / contentHeightDifference) + 1f;
  }

  /// <summary>
  /// Scans only the content's direct children for active Selectables. Returns None if the target
  /// has no Selectable; a target that is not a direct child gets Middle.
  /// </summary>
  SelectablePosition GetSelectablePosition(RectTransform targetRectTransform)
  {
    Selectable selectable = targetRectTransform.GetComponent<Selectable>();
    if (selectable == null) return SelectablePosition.None;

    Selectable firstSelectable = null;
    Selectable lastSelectable = null;
    bool foundFirst = false;

    int children = contentRectTransform.childCount;
    for (int i = 0; i < children; i++)
    {
      Selectable child = contentRectTransform.GetChild(i).GetComponent<Selectable>();
      if (child != null && child.isActiveAndEnabled)
      {
        if (!foundFirst)
        {
          firstSelectable = child;
          foundFirst = true;
        }
        lastSelectable = child;
      }
    }

    if (selectable == firstSelectable && selectable == lastSelectable) return SelectablePosition.FirstAndLast;
    if (selectable == firstSelectable) return SelectablePosition.First;
    if (selectable == lastSelectable) return SelectablePosition.Last;
    return SelectablePosition.Middle;
  }

  /// <summary>
  /// True when the content is any ancestor of the target; the content itself returns false.
  /// </summary>
  bool HasValidParent(Transform target)
  {
    while (target.parent != null)
    {
      if (target.parent == contentRectTransform.transform)
      {
        return true;
      }
      target = target.parent;
    }
    return false;
  }
}
