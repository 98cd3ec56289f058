/*
 * One cell of the media library. It shows a name and a texture, a hover action panel and a busy
 * indicator, and passes wheel scrolls on to the owning ScrollRect. The indicator appears only when
 * it is both requested and the cell is visible. Name display waits until the cell is active, then
 * trims the name to what the Text fits after a frame. The action buttons copy the stored texture
 * into the current presentation's container on a background task, then add it to a slide on the
 * main thread.
 */
using System;
using System.Collections;
using FastVSL.Core.Data;
using FastVSL.Presentations;
using FastVSL.TextPanel;
using FastVSL.UI.Slides;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace FastVSL.UI.MediaLibrary
{
  public class MediaLibraryElement : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IScrollHandler
  {
    /// <summary>
    /// Last requested indicator state, kept so that IsVisible can restore it.
    /// </summary>
    bool       _activityIndicatorIsActive = true;
    bool       _isVisible = true;
    /// <summary>
    /// Name setup queued while the object is inactive; OnEnable runs it and then clears it.
    /// </summary>
    UnityAction _onEnableAction;
    UnityAction _onTextureLoaded;
    ScrollRect _scroll;

    /// <summary>
    /// Lower-cased copy of the name for case-insensitive search, set by SetName.
    /// </summary>
    internal string SearchName = string.Empty;

    internal RectTransform LocalTransform;

    #region Inspector Fields

    [SerializeField]
    [FormerlySerializedAs("actionPanel")]
    [Space]
    GameObject _actionPanel;
    [SerializeField]
    [FormerlySerializedAs("activityIndicator")]
    GameObject _activityIndicator;
    [SerializeField]
    [FormerlySerializedAs("fitter")]
    AspectRatioFitter _fitter;
    [SerializeField]
    [FormerlySerializedAs("libraryElementDeleteButton")]
    [Header("Delete Button")]
    Button _libraryElementDeleteButton;
    [SerializeField]
    [FormerlySerializedAs("libraryElementImage")]
    RawImage _libraryElementImage;
    [SerializeField]
    [FormerlySerializedAs("libraryElementName")]
    Text _libraryElementName;

    #endregion

    #region Properties

    public string ElementId { get; set; }

    public Texture2D Texture
    {
      set
      {
        _libraryElementImage.texture = value;
        // Width over height, e.g. 1920×1080 gives about 1.78. The `* 1f` forces float division. A
        // null texture throws here.
        _fitter.aspectRatio = value.width * 1f / value.height;
      }
    }

    public bool ActivityIndicatorActive
    {
      set
      {
        _activityIndicatorIsActive = value;
        _activityIndicator.SetActive(_isVisible && value);
      }
    }

    internal UnityAction OnDeleteEvent
    {
      set
      {
        // Removes the earlier listeners, so only the latest delete action fires.
        if (_libraryElementDeleteButton == null) return;

        _libraryElementDeleteButton.onClick.RemoveAllListeners();
        _libraryElementDeleteButton.onClick.AddListener(value);
      }
    }

    public bool IsVisible
    {
      set
      {
        _isVisible = value;
        // Toggles the parents of the image and the name rather than the cell itself, so the cell
        // keeps its place in the layout.
        _libraryElementImage.transform.parent.gameObject.SetActive(value);
        _libraryElementName.transform.parent.gameObject.SetActive(value);
        _activityIndicator.SetActive(_activityIndicatorIsActive && value);
      }
    }

    #endregion

    #region Methods

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
      // Hovering the busy indicator does not open the action panel.
      if (!eventData.pointerCurrentRaycast.gameObject.Equals(_activityIndicator))
      {
        _actionPanel.SetActive(true);
      }
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
      _actionPanel.SetActive(false);
    }

    public void OnScroll(UnityEngine.EventSystems.PointerEventData eventData)
    {
      // Without this, the cell would consume the wheel event and the list would not scroll under
      // the pointer. SetScrollRect must have been called first.
      _scroll.OnScroll(eventData);
    }

    private void Awake()
    {
      LocalTransform = GetComponent<RectTransform>();
    }

    public void SetName(string elementName)
    {
      // StartCoroutine needs an active object, so while the cell is inactive the call is queued
      // for OnEnable. Repeated calls while inactive queue all of them, and they run in order.
      SearchName = elementName.ToLower();

      _onEnableAction += () => StartCoroutine(SetElementName(elementName));

      if (gameObject.activeInHierarchy)
      {
        _onEnableAction();
      }
    }

    public void SetScrollRect(ScrollRect scrollRect)
    {
      _scroll = scrollRect;
    }

    /// <summary>
    /// The callback receives success, width, height and id. A null ElementId fails at once and
    /// synchronously. The container is read on the main thread before the background task starts.
    /// Errors from storage or the container reach the failure callback on the main thread.
    /// </summary>
    protected virtual void Import(Action<bool, int, int, string> callback)
    {
      var oid = ElementId;
      if (oid == null)
      {
        callback(false, 0, 0, null);
        return;
      }

      var currentContainer = Presentation.Current.Container;

      TaskUtil.RunInBackground(() =>
      {
        try
        {
          var texture = Configuration.MainStorage.Get<Texture2D>(oid);
          currentContainer.Put(Configuration.MainStorage.Get<Texture2D>(oid), oid);
          TaskUtil.RunSafeInMainThread(() => callback(true, texture.width, texture.height, oid));
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          TaskUtil.RunSafeInMainThread(() => callback(false, 0, 0, null));
        }
      });
    }

    #region Action Buttons

    [UsedImplicitly]
    public void OnStretch()
    {
      AddImageToSlide(ImageTransformationType.Stretch);
    }

    [UsedImplicitly]
    public void OnZoom()
    {
      AddImageToSlide(ImageTransformationType.Zoom);
    }

    [UsedImplicitly]
    public void OnLetterBox()
    {
      AddImageToSlide(ImageTransformationType.LetterBox);
    }

    private void AddImageToSlide(ImageTransformationType transformType)
    {
      // The indicator is raised before the import and lowered in the callback.
      ActivityIndicatorActive = true;
      var slidesManager = SlidesManager.Instance;
      Import(
        (succeed, width, height, oid) =>
        {
          // A cell destroyed or hidden during the import skips the slide insert and keeps its
          // indicator on; a failed import turns it off and adds nothing.
          if (gameObject == null || !gameObject.activeSelf) return;
          ActivityIndicatorActive = false;
          if (!succeed) return;
          slidesManager.AddImage(width, height, oid, transformType);
        });
    }

    #endregion

    /// <summary>
    /// Runs the queued name setup once, then drops it.
    /// </summary>
    private void OnEnable()
    {
      if (_onEnableAction == null)
      {
        return;
      }
      _onEnableAction();
      _onEnableAction = null;
    }

    /// <summary>
    /// Waits until the end of the frame so the text generator has laid out the full name. If fewer
    /// characters are visible than the name has, it cuts two more and appends an ellipsis. For
    /// example, a 20-character name with 12 visible becomes its first 10 characters plus "…". With
    /// 2 or fewer visible, the full name stays.
    /// </summary>
    private IEnumerator SetElementName(string elementName)
    {
      _libraryElementName.text = elementName;
      yield return new WaitForEndOfFrame();
      var characterCountVisible = _libraryElementName.cachedTextGenerator.characterCountVisible;

      if (characterCountVisible > 2 && characterCountVisible < elementName.Length)
      {
        _libraryElementName.text = elementName.Substring(0, characterCountVisible - 2) + "…";
      }
      else
      {
        _libraryElementName.text = elementName;
      }
    }

    #endregion
  }
}
