/*
 * Plays a hover preview of a kinetic design template inside a design cell. Entering with the
 * pointer restarts a coroutine that looks the template up in main storage. For each of the
 * template's slides it builds a slide prefab under _rootOfSlide, fills it through ApplySlideData,
 * hides the thumbnail and plays the slide for two seconds. Leaving with the pointer, or reaching
 * the last slide, runs StopPreview, which shows the thumbnail again and removes the slide
 * controllers under the root.
 */
using System.Collections;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.SlideElements;
using TextFx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.DesignSettings {
  public class KineticDesignCell : BaseDesignCell {
    /// <summary>
    /// OnPointerEnter stops the running preview before storing a new handle here, so hovering again
    /// restarts from the first slide.
    /// </summary>
    Coroutine _prewievCoroutine;

    [Header("Kinetic design")]
    [SerializeField]
    Transform _rootOfSlide;

    public override void OnPointerEnter( PointerEventData eventData ) {
      base.OnPointerEnter( eventData );

      StopPreview();
      _prewievCoroutine = StartCoroutine( Preview() );
    }

    public override void OnPointerExit( PointerEventData eventData ) {
      base.OnPointerExit( eventData );

      StopPreview();
    }

    IEnumerator Preview() {
      // Ends at once, with the thumbnail still visible, when PatternId is not in storage or names
      // a template that is not a KineticDesignTemplate.
      if( !Configuration.MainStorage.Contains<DesignTemplate>( PatternId ) )
        yield break;

      var kineticPattern = Configuration.MainStorage.Get<DesignTemplate>( PatternId ) as KineticDesignTemplate;
      if( kineticPattern == null )
        yield break;

      var slideSource = Resources.Load( "Prefabs/SlideTemplatePrefab" );

      KineticSlideController slideController = null;
      foreach( var slideData in kineticPattern.Slides ) {
        //* destroy existing slide controller
        if( slideController != null ) {
          // The previous slide is destroyed immediately rather than at frame end, so only one
          // slide sits under the root while the next one is built.
          slideController.Stop();
          DestroyImmediate( slideController.gameObject );
        }

        //* create new
        var slideObj = Instantiate( slideSource ) as GameObject;
        slideObj.transform.SetParent( _rootOfSlide );
        var rt = slideObj.GetComponent<RectTransform>();
        rt.localScale = Vector3.one;
        rt.localPosition = Vector3.zero;

        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.one;

        slideController = slideObj.GetComponent<KineticSlideController>();

        //* disable raycast target of background image 
        slideController.BackgroundRectTransform.GetComponent<Graphic>().raycastTarget = false;
        // The first sibling draws first, so the slide sits behind the root's other children.
        slideController.transform.SetAsFirstSibling();

        //* apply data
        yield return new WaitForEndOfFrame();
        // The wait lets a frame end before ApplySlideData reads the background rect's size for its
        // scaling.
        ApplySlideData( slideController, slideData );

        //* play
        yield return new WaitForEndOfFrame();
        // The thumbnail goes fully transparent so the playing slide shows through; StopPreview
        // sets it back to white.
        Thumbnail.color = new Color(1, 1, 1, 0);

        slideController.Play();
        // Each slide plays for two seconds before the next replaces it, so a three-slide template
        // previews for about six seconds.
        yield return new WaitForSeconds( 2f );
      }

      StopPreview();
    }

    /// <summary>
    /// Also works when no preview is running: the thumbnail is reset and no slide controllers are
    /// found to destroy.
    /// </summary>
    void StopPreview() {
      Thumbnail.color = Color.white;

      if( _prewievCoroutine != null )
        StopCoroutine( _prewievCoroutine );
      
      var childControllers = _rootOfSlide.GetComponentsInChildren<KineticSlideController>();
      foreach( var controller in childControllers )
        DestroyImmediate( controller.gameObject );
    }

    /// <summary>
    /// Element data is laid out for a 1280x720 slide, and every position and size is scaled by the
    /// ratio of the background rect to that size.
    /// </summary>
    static void ApplySlideData( KineticSlideController slideController, Slide slideData ) {
      //* colors
      slideController.SetBackgroundColor( slideData.BackgroundColor );

      //* normalize positions
      var normalizer = new Vector2(slideController.BackgroundRectTransform.rect.width / 1280f, slideController.BackgroundRectTransform.rect.height / 720f );

      //* elements
      foreach( var element in slideData.Elements ) {
        switch( element.Type ) {
          case SlideElementType.Text:
            var textElement = (TextSlideElement)element;

            var textFxGo = Instantiate( Resources.Load( "Prefabs/TextFxPrefab" ) ) as GameObject;
            textFxGo.transform.SetParent( slideController.transform );
            var textFxRt = textFxGo.GetComponent<RectTransform>();
            textFxRt.localScale = Vector3.one;
            // Z is the element's index in the slide's list, so later elements get a larger z;
            // IndexOf returns the first match if the same element appears twice.
            textFxRt.localPosition = new Vector3( textElement.Position.x * normalizer.x, textElement.Position.y * normalizer.y, slideData.Elements.IndexOf( element ) );
            textFxRt.localEulerAngles = new Vector3( 0, 0, textElement.Angle );

            textFxRt.anchorMin = Vector2.one * 0.5f;
            textFxRt.anchorMax = Vector2.one * 0.5f;
            textFxRt.pivot = Vector2.one * 0.5f;

            // Text boxes span the whole scaled slide; only position and angle place the text.
            textFxRt.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, 1280f * normalizer.x );
            textFxRt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, 720f * normalizer.y );

            var textFx = textFxGo.GetComponent<TextFxUGUI>();
            slideController.TextFxList.Add( textFx );

            var json = textElement.TextFxAnimationJson;
            if( !string.IsNullOrEmpty( json ) )
              textFx.AnimationManager.ImportData( json, false );

            textFx.text = textElement.Text;
            // The cast truncates, so 50 * 0.25 = 12.5 becomes 12.
            textFx.fontSize = (int)( textElement.FontSize * normalizer.y );
            textFx.color = textElement.TextColor;
            textFx.font = FontManager.Singleton.GetFont( textElement.FontName );

            break;
          case SlideElementType.Image:
            var imageElement = (ImageSlideElement)element;
            var imageGo = Instantiate( Resources.Load( "Prefabs/ImagePrefab" ) ) as GameObject;
            imageGo.transform.SetParent( slideController.transform );
            var imageRt = imageGo.GetComponent<RectTransform>();
            imageRt.localScale = Vector3.one;
            imageRt.localPosition = new Vector3( imageElement.Position.x * normalizer.x, imageElement.Position.y * normalizer.y, slideData.Elements.IndexOf( element ) );
            imageRt.localEulerAngles = new Vector3( 0, 0, imageElement.Angle );

            imageRt.anchorMin = Vector2.one * 0.5f;
            imageRt.anchorMax = Vector2.one * 0.5f;
            imageRt.pivot = Vector2.one * 0.5f;

            imageRt.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, imageElement.Size.x * normalizer.x );
            imageRt.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, imageElement.Size.y * normalizer.y );

            var img = imageGo.GetComponent<Image>();

            // A one-pixel texture in the element's color, stretched to the element's size, draws a
            // solid block.
            var pixels = new Color32[ 1 ];
            for( var i = 0; i < pixels.Length; i++ )
              pixels[ i ] = imageElement.Color;

            var backgroundImage = new Texture2D( 1, 1 );
            backgroundImage.SetPixels32( pixels );
            backgroundImage.Apply();
            img.overrideSprite = Sprite.Create( backgroundImage, new Rect( 0, 0, 1, 1 ), Vector2.one * 0.5f );
            break;

          // Watermark and layout elements add nothing to the preview; any type not listed throws.
          case SlideElementType.Watermark:
            break;

          case SlideElementType.Layout:
            break;

          default:
            throw new MissingComponentException( "What the ...?" );
        }
      }

      //* disable raycast target for all child graphics
      var childGraphics = slideController.GetComponentsInChildren<Graphic>();
      foreach( var graphic in childGraphics )
        graphic.raycastTarget = false;
    }

    internal override void CreateNewTemplate() {      
    }
  }
}
