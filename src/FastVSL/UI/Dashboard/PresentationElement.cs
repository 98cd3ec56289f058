/*
 * Shows one stored presentation as a dashboard tile. Setting PresentationUniqueIdentifier fetches
 * that presentation's container and reads its PresentationBrief on a background task.
 * SetPresentation then loads the "thumb" texture, and all UI writes (image, name, creation time,
 * hiding the loading indicator) are sent to the main thread. Rename and tag edits change the
 * cached brief and put it back into the container. Clicks and scroll events go to Delegate, which
 * must be set before these UI callbacks fire.
 */
using System;
using System.Collections.Concurrent;
using FastVSL.Core.Data;
using FastVSL.Models.Presentations;
using FastVSL.Presentations;
using FastVSL.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FastVSL.UI.Dashboard
{

    public class PresentationElement : MonoBehaviour, IPresentationElement
    {
        
        #region Unity editor

        [SerializeField]
        RectTransform _anchorPoint;

        [SerializeField]
        Text _presentationCreationTime;

        [SerializeField]
        RawImage _presentationImage;

        [SerializeField]
        Text _presentationName;

        [SerializeField]
        GameObject _loadingActivityIndicator;
        #endregion
        
        /// <summary>
        /// The quoted separators make '-' and ':' literal, so the output does not depend on the
        /// culture's date and time separators.
        /// </summary>
        const string _TIME_FORMAT = "yyyy'-'MM'-'dd HH':'mm':'ss";
        const int _PRESENTATION_MAX_NAME_LENGTH = 20;
        
        [CanBeNull]
        string _presentationUniqueIdentifier;

        [CanBeNull] 
        IContainer _container;

        void SetPresentation([NotNull] PresentationBrief presentationBrief)
        {
            CurrentPresentationBrief = presentationBrief;
            // This runs on the background task started by the identifier setter. Only the UI
            // assignments below are sent to the main thread.
            var container = PresentationManager.GetPresentationContainer(_presentationUniqueIdentifier);
            try
            {
                var thumbnail = container.Get<Texture2D>("thumb");
                TaskUtil.RunSafeInMainThread(() => _presentationImage.texture = thumbnail);
            }
            catch (Exception exception)
            {
                Debug.LogError("Failed to load thumbnail. Reason: " + exception.Message);
            }
            finally
            {
                // The finally block hides the spinner even when reading the thumbnail throws.
                TaskUtil.RunSafeInMainThread(HideLoadingActivityIndicator);
            }

            // The time is formatted here, off the main thread; only the text assignment is queued.
            var timeString = presentationBrief.CreationDateTime.ToString(_TIME_FORMAT);
            TaskUtil.RunSafeInMainThread(() =>
            {
                SetPresentationName(presentationBrief.Name);
                _presentationCreationTime.text = timeString;
            });
        }

        void HideLoadingActivityIndicator()
        {
            if (_loadingActivityIndicator != null)
            {
                _loadingActivityIndicator.SetActive(false);
            }
        }
        
        void SetPresentationName([NotNull] string presentationName)
        {
            // Example: a 25-character name becomes its first 20 characters plus "...", 23
            // characters in all.
            _presentationName.text = presentationName.Length <= _PRESENTATION_MAX_NAME_LENGTH ? 
                presentationName : presentationName.Substring(0, _PRESENTATION_MAX_NAME_LENGTH) + "...";
        }

        #region IPresentationElement

        public IPresenrationElementDelegate Delegate { get; set; }

        public string PresentationUniqueIdentifier
        {
            get
            {
                return _presentationUniqueIdentifier;
            }
            set
            {
                // If the same identifier (compared ordinally) is set again, the method returns
                // early so the brief and thumbnail are not reloaded. The first assignment always
                // loads, because the field starts out null.
                if (_presentationUniqueIdentifier != null && string.CompareOrdinal(_presentationUniqueIdentifier, value) == 0)
                {
                    return;
                }

                _presentationUniqueIdentifier = value;
                _container = PresentationManager.GetPresentationContainer(value);
                // The brief is read and applied off the main thread. CurrentPresentationBrief
                // stays null until that task runs.
                TaskUtil.RunSafeInBackground(() => SetPresentation(_container.Get<PresentationBrief>()));
            }
        }

        public PresentationBrief CurrentPresentationBrief { get; private set; }

        #endregion


        public void UpdatePresentationName(string presentationName)
        {
            if (CurrentPresentationBrief == null || _container == null)
            {
                return;
            }
            // The brief object held by the element is changed in place, and Put writes it back to
            // storage.
            var presentationBrief = CurrentPresentationBrief;
            presentationBrief.Name = presentationName;
            _container.Put(presentationBrief);
            SetPresentationName(presentationName);
        }

        public void UpdatePresentationTag(string presentationTag)
        {
            if (CurrentPresentationBrief == null || _container == null)
            {
                return;
            }
            var presentationBrief = CurrentPresentationBrief;
            presentationBrief.TagString = presentationTag;
            _container.Put(presentationBrief);
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void RemoveView()
        {
            Destroy(gameObject);
        }

        #region UI callbacks

        [UsedImplicitly]
        public void ShowControllPanel()
        {
            // The anchor's world position is passed so the control panel can be placed next to
            // this tile.
            Delegate.ExtraButtonClicked(this, _anchorPoint.position);
        }

        [UsedImplicitly]
        public void OnOpenProject()
        {
            Delegate.ElementClicked(this);
        }
        
        [UsedImplicitly]
        public void OnScroll(BaseEventData data)
        {
            Delegate.ScrollEventReceived(data);
        }
        
        #endregion
    }
}
