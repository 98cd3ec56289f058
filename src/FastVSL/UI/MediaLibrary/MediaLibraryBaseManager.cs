/*
 * Base class for scrollable lists of media cells. Subclasses call CreateCell, which places prefab
 * instances under the content transform and tracks them in MediaLibraryElementsList. That list
 * drives the placeholder text, which is hidden once a cell is added and shown again when the last
 * one is removed. It also sets the sibling order after SortByName and per-cell visibility, which
 * is recomputed on every scroll change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace FastVSL.UI.MediaLibrary
{
  public abstract class MediaLibraryBaseManager : MonoBehaviour
  {
    /// <summary>
    /// After ApplySort, the order here is the display order. A cell whose prefab lacks
    /// MediaLibraryElement is never added.
    /// </summary>
    protected readonly List<MediaLibraryElement> MediaLibraryElementsList = new List<MediaLibraryElement>();

    [SerializeField]
    [FormerlySerializedAs("contentTransform")]
    protected Transform ContentTransform;
    [SerializeField]
    [FormerlySerializedAs("mediaLibraryElementPrefab")]
    protected GameObject MediaLibraryElementPrefab;
    [SerializeField]
    [FormerlySerializedAs("placeholder")]
    protected Text Placeholder;
    [SerializeField]
    [FormerlySerializedAs("scrollRect")]
    protected ScrollRect ScrollZone;

    /// <summary>
    /// Registering here requires ScrollZone to be assigned in the inspector before Awake.
    /// </summary>
    private void Awake()
    {
      //Init scroll listener here instead of inspector
      ScrollZone.onValueChanged.AddListener(CheckElementsVisibility);
    }

    /// <summary>
    /// Returns null when the prefab has no MediaLibraryElement. The GameObject is still created,
    /// named and parented, but not tracked, and the placeholder stays as it was.
    /// </summary>
    protected virtual MediaLibraryElement CreateCell(string textureName)
    {
      var newObj = Instantiate(MediaLibraryElementPrefab);
      // Passing false keeps the prefab's local layout values instead of its world position.
      newObj.transform.SetParent(ContentTransform, false);
      newObj.name = textureName;

      var element = newObj.GetComponent<MediaLibraryElement>();
      if (element != null)
      {
        element.SetName(textureName);
        MediaLibraryElementsList.Add(element);
        element.SetScrollRect(ScrollZone);
        Placeholder.gameObject.SetActive(false);
      }

      return element;
    }

    internal void SortByName()
    {
      // Ordinal comparison of the GameObject names, which CreateCell set from textureName, so
      // uppercase sorts before lowercase: "B" comes before "a".
      MediaLibraryElementsList.Sort((first, second) => string.Compare(first.gameObject.name, second.gameObject.name, StringComparison.Ordinal));
      ApplySort();
    }

    void ApplySort()
    {
      // Set child's indexes depends on ordering
      foreach (var element in MediaLibraryElementsList)
      {
        // Each cell's sibling index becomes its list position; the third sorted cell gets index 2.
        // This matches the display only when the content transform holds nothing but these cells.
        element.transform.SetSiblingIndex(MediaLibraryElementsList.IndexOf(element));
      }
    }

    protected virtual void RemoveImage(MediaLibraryElement mediaLibraryElement)
    {
      MediaLibraryElementsList.Remove(mediaLibraryElement);
      Destroy(mediaLibraryElement.gameObject);
      if (MediaLibraryElementsList.Count == 0)
      {
        Placeholder.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// A cell counts as visible only if its bottom-left or top-right corner lies inside the scroll
    /// zone. A cell that overlaps only through its other two corners is marked hidden. The null
    /// camera suits a screen-space overlay canvas.
    /// </summary>
    void CheckElementsVisibility(Vector2 scrollOffset)
    {
      var scrollZoneTransform = ScrollZone.GetComponent<RectTransform>();

      foreach (var mediaLibraryElement in MediaLibraryElementsList)
      {
        var fourCornersArray = new Vector3[4];
        mediaLibraryElement.LocalTransform.GetWorldCorners(fourCornersArray);

        // Check only two corners of the element (bottom-left and top-right)
        var isHaveOverlaps = false;
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c = 0 and c = 2
        // pick the two diagonal corners.
        for (var c = 0; c < 4; c += 2)
        {
          var corner = RectTransformUtility.WorldToScreenPoint(null, fourCornersArray[c]);
          if (!RectTransformUtility.RectangleContainsScreenPoint(scrollZoneTransform, corner)) continue;
          isHaveOverlaps = true;
          break;
        }

        mediaLibraryElement.IsVisible = isHaveOverlaps;
      }
    }
  }
}
