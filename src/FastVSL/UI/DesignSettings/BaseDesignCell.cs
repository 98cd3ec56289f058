/*
 * Provides an abstract toggle cell for choosing a design pattern or style. Awake connects the
 * toggle's click to SelectPattern, which raises OnClickCell with this cell. Configure records the
 * key and the name, then on the main thread sets the shortened label and loads the thumbnail
 * texture stored under the key. It looks in the current presentation's container first and falls
 * back to main storage.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;

using FastVSL.Utils;
using FastVSL.Core.Data;
using FastVSL.Presentations;

namespace FastVSL.UI.DesignSettings
{
    public abstract class BaseDesignCell : UIToggle, IDesignCell
    {
        [UnityEngine.SerializeField]
        private Text _designNameText;

        [SerializeField]
        public ClickCellEvent OnClickCell;

        #region Field inspector
        [Header("Base cell settings")]
        [SerializeField]
        private int _maxLenghtForName = 19;

        [SerializeField]
        [FormerlySerializedAs("_thumbnail")]
		protected RawImage Thumbnail;
        #endregion
        
        /// <summary>
        /// Uniq identifier of the current pattern or style
        /// </summary>
        [CanBeNull]
        internal string PatternId { get; private set; }

        internal abstract void CreateNewTemplate();

        #region UnityAPI

        protected override void Awake () 
		{
			base.Awake ();
			OnClickToggle.AddListener (SelectPattern);
		}

        #endregion

        #region Logic 

        private string ConvertDisplayName(string displayName)
        {
            var displayNameCroped = displayName;
            if (displayName.Length > _maxLenghtForName)
            {
                // The name is shortened by keeping both ends. Example: a limit of 19 and a
                // 30-character name keep 9 characters from each end around "…", 19 characters in
                // all.
                var lenght = _maxLenghtForName / 2;
                displayNameCroped = 
                    displayName.Substring(0, lenght) + "…" +
                    displayName.Substring(displayName.Length - lenght);
            }

            return displayNameCroped;
        }
        
		private void SelectPattern()
		{
			// A cell with no OnClickCell listener only logs the click.
			if(OnClickCell != null)
			OnClickCell.Invoke(this);
			else
				Debug.Log("Cell selection callback not initialized");
		}

		public virtual void Configure (string key, string patternName)
		{
			this.PatternId = key;
			// The GameObject name holds the display name that the queued action reads back.
			this.name = patternName;

            TaskUtil.RunInMainThread(() =>
			                 {
			                         // If Configure runs again before this action executes,
			                         // PatternId has changed, so the stale update is skipped.
			                         if(!key.Equals(this.PatternId))
			                         	return;

			                         _designNameText.text = ConvertDisplayName(this.name);

			                         var container = GetThumbnailContainer(Presentation.Current.Container, key) ??
			                                         GetThumbnailContainer(Configuration.MainStorage, key);
			                         if (container != null)
			                         {
			                         	SetThumbnail(container.Get<Texture2D>(key));
			                         }
			                 });
		}

        private static IContainer GetThumbnailContainer(IContainer container, string textureId)
        {
            // The container is returned only when it holds the texture, which lets the ?? above
            // fall back to main storage.
            return container.Contains<Texture2D>(textureId, false) ? container : null;
        }

        public void SetThumbnail(Texture2D texture)
        {
			Thumbnail.texture = texture;
        }

        #endregion

        [System.Serializable]
        public class ClickCellEvent : UnityEvent<BaseDesignCell>
        {
        }
    }
}
