/*
 * Lets the user place a stored texture as a slide background and saves it as an image design
 * template. OpenAndAddImage stores the texture id and callback, shows the texture and opens the
 * window, which starts in fit mode. The dropdown then resizes _rectBackground relative to
 * _parentRect. Confirming builds a template with the image's size as a fraction of the parent,
 * registers it, renders a 256x144 thumbnail stored under the new id, passes that id to the
 * callback and closes.
 */
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.Presentations;
using FastVSL.Templates;
using FastVSL.Utils.WindowManager;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FastVSL.UI.DesignSettings {
  public class SetupBackgroundWindow : UiWindow {
    [SerializeField]
    [FormerlySerializedAs( "backgroundImage" )]
    RawImage _backgroundImage;

    [SerializeField]
    [FormerlySerializedAs( "dropdown" )]
    Dropdown _dropdown;

    string _imageId;
    System.Action<string> _onSuccessCallback;

    [SerializeField]
    [FormerlySerializedAs( "parentRect" )]
    RectTransform _parentRect;

    [SerializeField]
    [FormerlySerializedAs( "rectBackground" )]
    RectTransform _rectBackground;

    [UsedImplicitly]
    public void Open() {
      ShowWindow();
    }

    [UsedImplicitly]
    public void Close() {
      HideWindow();
    }

    /// <summary>
    /// Must run before OnConfirmClick, which uses the stored id and calls the stored callback
    /// without a check.
    /// </summary>
    public void OpenAndAddImage( [NotNull] string textureId, string aName, [NotNull] System.Action<string> onSuccessCallback ) {
      _imageId = textureId;
      _onSuccessCallback = onSuccessCallback;
      _backgroundImage.texture = Configuration.MainStorage.Get<Texture2D>( textureId );
      _backgroundImage.name = aName;
      Open();
    }

    [UsedImplicitly]
    public void OnConfirmClick() {
      // The template is registered first because its returned id keys both the thumbnail and the
      // callback.
      var id = PatternHelper.Register( SetupTemplate(), Configuration.MainStorage );
      MakeThumbnail( id );
      _onSuccessCallback( id );

      Close();
    }

    ImageDesignTemplate SetupTemplate() {
      // Size is kept as a fraction of the parent: an image 640 wide in a 1280-wide parent gives
      // 0.5.
      var imageTransform = new ImageTransform {
        anchorMin = _backgroundImage.rectTransform.anchorMin,
        anchorMax = _backgroundImage.rectTransform.anchorMax,
        normolizedWidth = _backgroundImage.rectTransform.rect.width / _parentRect.rect.width,
        normolizedHeight = _backgroundImage.rectTransform.rect.height / _parentRect.rect.height,
      };

      return new ImageDesignTemplate {
        ImageId = _imageId,
        Name = _backgroundImage.name,
        Size = imageTransform
      };
    }

    [UsedImplicitly]
    public void OnScaleTypeChanged() {
      // Dropdown order is fit, original, envelop, stretch; any other value leaves the size as it
      // is.
      switch( _dropdown.value ) {
        case 0: FitInSlideType(); break;
        case 1: OriginalSizeType(); break;
        case 2: EnvelopSlideType(); break;
        case 3: StrechType(); break;
      }
    }

    void FitInSlideType() {
      int imageWidth = _backgroundImage.texture.width;
      int imageHeight = _backgroundImage.texture.height;
      float imageRate = imageWidth * 1f / imageHeight;
      float slideRate = _parentRect.rect.width / _parentRect.rect.height;

      float newWidth = _parentRect.rect.width;
      float newHeight = _parentRect.rect.height;

      // Fits inside the slide. In a 1280x720 parent (rate about 1.78), a 1000x1000 image (rate 1)
      // is narrower, so it becomes 720x720.
      if( imageRate < slideRate ) {
        newWidth = imageRate * _parentRect.rect.height;
      }
      else {
        newHeight = _parentRect.rect.width / imageRate;
      }

      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, newWidth );
      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, newHeight );
    }

    void OriginalSizeType() {
      int imageWidth = _backgroundImage.texture.width;
      int imageHeight = _backgroundImage.texture.height;

      // Pixel size is scaled per axis against a 1280x720 slide, so a 400x300 image in a 640x360
      // parent becomes 200x150.
      float newWidth = imageWidth * ( _parentRect.rect.width / 1280f );
      float newHeight = imageHeight * ( _parentRect.rect.height / 720f );

      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, newWidth );
      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, newHeight );
    }

    void EnvelopSlideType() {
      int imageWidth = _backgroundImage.texture.width;
      int imageHeight = _backgroundImage.texture.height;
      float imageRate = imageWidth * 1f / imageHeight;
      float slideRate = _parentRect.rect.width / _parentRect.rect.height;

      float newWidth = _parentRect.rect.width;
      float newHeight = _parentRect.rect.height;

      // Covers the slide. A 1000x1000 image in a 1280x720 parent becomes 1280x1280, and a 2000x500
      // image (rate 4) becomes 2880x720.
      if( imageRate < slideRate ) {
        newHeight = _parentRect.rect.width / imageRate;
      }
      else {
        newWidth = imageRate * _parentRect.rect.height;
      }

      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, newWidth );
      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, newHeight );
    }

    void StrechType() {
      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, _parentRect.rect.width );
      _rectBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, _parentRect.rect.height );
    }

    public override void ShowWindow() {
      base.ShowWindow();

      gameObject.SetActive( true );

      // Each show resets the dropdown to the first scale type and refreshes its caption, so a
      // reused window starts fitted.
      _dropdown.value = 0;
      _dropdown.RefreshShownValue();

      // default scale type
      FitInSlideType();
    }

    public override void HideWindow() {
      gameObject.SetActive( false );

      base.HideWindow();
    }

    /// <summary>
    /// Renders the background into a 256x144 texture through a temporary camera and world-space
    /// canvas, and stores the result under the pattern id.
    /// </summary>
    void MakeThumbnail( string patternId ) {
      var thumbnailTexture = new CustomRenderTexture( 256, 144, RenderTextureFormat.ARGB32 );

      var camera = new GameObject().AddComponent<Camera>();
      camera.orthographic = true;
      // Half the frame's 144 units high, so the camera sees the whole frame.
      camera.orthographicSize = 72f;
      // Sits 100 units back on negative z; a new camera looks along +z, so it faces the canvas at
      // the origin.
      camera.transform.position = new Vector3( 0, 0, -100 );
      camera.targetTexture = thumbnailTexture;

      var canvas = new GameObject().AddComponent<Canvas>();
      canvas.renderMode = RenderMode.WorldSpace;
      canvas.worldCamera = camera;

      var thumbnailFrame = new GameObject().AddComponent<RectTransform>();
      thumbnailFrame.SetParent( canvas.transform, false );
      thumbnailFrame.localPosition = Vector3.zero;
      thumbnailFrame.localScale.Set( 1, 1, 1 );
      thumbnailFrame.anchorMin = Vector2.zero;
      thumbnailFrame.anchorMax = Vector2.one;

      thumbnailFrame.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, 256f );
      thumbnailFrame.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, 144f );

      thumbnailFrame.gameObject.AddComponent<Image>();

      var imageBackground = new GameObject().AddComponent<RectTransform>();
      imageBackground.SetParent( thumbnailFrame, false );
      imageBackground.anchorMin = _backgroundImage.rectTransform.anchorMin;
      imageBackground.anchorMax = _backgroundImage.rectTransform.anchorMax;

      // Keeps the image's share of the slide: a background half the parent's width becomes 128 of
      // the frame's 256 units.
      var widthScale = 256f * _backgroundImage.rectTransform.rect.width / _parentRect.rect.width;
      var heightScale = 144f * _backgroundImage.rectTransform.rect.height / _parentRect.rect.height;

      imageBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, widthScale );
      imageBackground.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, heightScale );

      imageBackground.localPosition = Vector3.zero;
      imageBackground.localScale.Set( 1, 1, 1 );
      
      var image = imageBackground.gameObject.AddComponent<RawImage>();
      image.texture = _backgroundImage.texture;

      //* make screenshot from canvas
      var active = RenderTexture.active;
      // ReadPixels reads from the active render texture, so the thumbnail target is made active
      // and the previous one is restored afterwards.
      RenderTexture.active = thumbnailTexture;

      camera.Render();

      var result = new Texture2D( 256, 144 );
      result.ReadPixels( new Rect( 0, 0, thumbnailTexture.width, thumbnailTexture.height ), 0, 0 );
      result.Apply();

      RenderTexture.active = active;

      //* save it like thumbnail for this pattern
      Configuration.MainStorage.Put( result, patternId );

      //* clear resources
      Destroy( thumbnailTexture );

      Destroy( camera.gameObject );
      // The frame and image are children of the canvas and are destroyed with it.
      Destroy( canvas.gameObject );
    }
  }
}
