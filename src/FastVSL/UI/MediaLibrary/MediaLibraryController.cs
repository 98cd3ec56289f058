/*
 * Wraps a MediaLibraryWindow as a UiWindow and publishes it through a static Instance that Awake
 * sets, so the last one to awake wins. Showing points the library's close callback at HideWindow
 * and raises a modal image. Hiding removes that callback before hiding the library, then lowers
 * the modal. Escape is forwarded to CloseMediaLibrary.
 */
using FastVSL.Core.Data;
using FastVSL.Presentations;
using FastVSL.Utils.WindowManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.MediaLibrary
{
  public class MediaLibraryController : UiWindow
  {
    [SerializeField]
    [FormerlySerializedAs("mediaLibraryWindow")]
    MediaLibraryWindow _mediaLibraryWindow;
    [SerializeField]
    [FormerlySerializedAs("modalImage")]
    Image _modalImage;

    public static MediaLibraryController Instance { get; private set; }

    private void Awake()
    {
      Instance = this;
    }

    public override void ShowWindow()
    {
      base.ShowWindow();

      _mediaLibraryWindow.CloseCallback = HideWindow;
      _mediaLibraryWindow.ShowMediaLibrary();
      _modalImage.enabled = true;
    }

    public override void HideWindow()
    {
      _mediaLibraryWindow.CloseCallback = null;
      _mediaLibraryWindow.HideMediaLibrary();
      _modalImage.enabled = false;
      base.HideWindow();
    }

    public override void OnEscKeyCode()
    {
      _mediaLibraryWindow.CloseMediaLibrary();
    }
  }
}
