/*
 * Lists the kinetic templates held in main storage as cells and keeps that list in step with
 * storage while the panel is open. Open clears old cells, shows the panel, adds a cell for each
 * kinetic TemplateBrief, then subscribes a brief listener and a texture listener. Close
 * unsubscribes both, hides the panel and destroys the cells. The brief listener moves storage add,
 * change and remove events onto the main thread and maps them by string key to Add, UpdateName and
 * RemoveItem.
 */
using System.Collections.Generic;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.Utils;
using FastVSL.Utils.UI;
using JetBrains.Annotations;
using UnityEngine;

namespace FastVSL.UI.DesignSettings {
  public class KineticDesignPanel : MonoBehaviour, IDesignPanel {
    [SerializeField]
    Transform _cellContainer;

    [SerializeField]
    KineticDesignCell _kineticCellTemplate;

    /// <summary>
    /// Every cell this panel created. The texture listener gets this same list, so it also sees
    /// cells added later.
    /// </summary>
    readonly List<BaseDesignCell> _cellList = new List<BaseDesignCell>();

    /// <summary>
    /// Created on the first Open and reused afterwards, so Close unsubscribes the same instance
    /// that was subscribed.
    /// </summary>
    IContainerListener _templateBriefListener;
    IContainerListener _textureListener;

    public BaseDesignCell SelectedCell { get; private set; }

    void ClearCellContainer() {
      foreach( var item in _cellList )
        Destroy( item.gameObject );

      _cellList.Clear();
    }

    void AddKineticTemplates() {
      var mainContainer = Configuration.MainStorage;

      var templateKeys = mainContainer.Query<TemplateBrief>();
      foreach( var key in templateKeys ) {
        Add( Configuration.MainStorage.Get<TemplateBrief>( key ), key );
      }
    }

    void Add( [NotNull] TemplateBrief brief, string withKey ) {
      // Briefs of any other pattern type get no cell; this also filters add events coming from the
      // listener.
      if( brief.Type != PatternType.Kinetic )
        return;
      
      var kineticCell = Instantiate( _kineticCellTemplate );
      kineticCell.transform.SetParent( _cellContainer );
      kineticCell.transform.localScale = Vector3.one;
      
      kineticCell.Configure( withKey, brief.Name );
      kineticCell.OnClickCell.AddListener( ( BaseDesignCell cell ) => { SelectedCell = cell; } );
      
      kineticCell.transform.SortByName();

      _cellList.Add( kineticCell );
    }

    void RemoveItem( [NotNull] string withKey ) {
      // Takes the first cell whose PatternId equals the key in ordinal comparison; with no match
      // the panel is left unchanged.
      var existingCell = _cellList.Find( cell => cell.PatternId != null && string.Equals( cell.PatternId, withKey ) );
      if( existingCell == null )
        return;

      _cellList.Remove( existingCell );
      Object.DestroyObject( existingCell.gameObject );
    }

    void UpdateName( [NotNull] string aName, [NotNull] string forItemWithKey ) {
      var existingCell = _cellList.Find( cell => cell.PatternId != null && string.Equals( cell.PatternId, forItemWithKey ) );
      if( existingCell == null )
        return;

      existingCell.Configure( forItemWithKey, aName );
      existingCell.transform.SortByName();
    }

    public void Open() {
      // Clearing first keeps repeated Open calls from stacking duplicate cells.
      ClearCellContainer();

      gameObject.SetActive( true );

      AddKineticTemplates();

      var manager = Configuration.MainStorage.SubscriberManager;
      manager.Subscribe<TemplateBrief>( _templateBriefListener ?? ( _templateBriefListener = new TemplateBriefListener( this ) ) );
      manager.Subscribe<Texture2D>( _textureListener ?? ( _textureListener = new BaseStaticDesignPanel.TextureListener( _cellList ) ) );
    }

    public void Close() {
      var manager = Configuration.MainStorage.SubscriberManager;
      if( _templateBriefListener != null )
        manager.Unsubcribe<TemplateBrief>( _templateBriefListener );

      if( _textureListener != null )
        manager.Unsubcribe<Texture2D>( _textureListener );

      gameObject.SetActive( false );

      ClearCellContainer();
    }

    class TemplateBriefListener : BasicContainerListener {
      readonly KineticDesignPanel _parent;

      public TemplateBriefListener( KineticDesignPanel parent ) {
        _parent = parent;
      }

      public override void ObjectWasAdded<TKey, TValue>( object sender, TKey key, TValue value ) {
        var brief = value as TemplateBrief;
        var strKey = key as string;

        if( strKey == null )
          return;

        // Adds a cell only while the panel is active, so an event that reaches the main thread
        // after Close creates no cell. Changes and removals below are applied whether or not the
        // panel is active.
        TaskUtil.RunInMainThread( () => { if( _parent != null && _parent.gameObject.activeSelf ) _parent.Add( brief, strKey ); } );
      }

      public override void ObjectWasModified<TKey, TValue>( object sender, TKey key, TValue value ) {
        var brief = value as TemplateBrief;
        var strKey = key as string;

        if( strKey == null )
          return;

        TaskUtil.RunInMainThread( () => { if( _parent != null ) _parent.UpdateName( brief.Name, strKey ); } );
      }

      public override void ObjectWasRemoved<TKey>( object sender, TKey key, System.Type type ) {
        var strKey = key as string;

        if( strKey == null )
          return;

        TaskUtil.RunInMainThread( () => { if( _parent != null ) _parent.RemoveItem( strKey ); } );
      }
    }
  }
}
