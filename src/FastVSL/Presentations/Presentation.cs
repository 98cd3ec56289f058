/*
 * Represents one presentation: its settings, audio tracks and slide list. These are stored partly
 * in a per-presentation container and partly in a JSON file under the presentation's root path.
 * The constructor loads the settings from the container, or creates them. SetSlidesManager must be
 * called before Save, changing the length, or loading slides can reach the slide collection. Load
 * restores audio tracks and slides from the JSON, removes audio nothing refers to, and fires
 * queued load listeners. Save writes the settings, a first-slide thumbnail and the JSON, and can
 * then purge container entries that no slide uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FastVSL.Audio;
using FastVSL.Core.Data;
using FastVSL.DesignTemplates;
using FastVSL.DesignTemplates.v2;
using FastVSL.Models.Audio;
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.UI.Slides;
using FastVSL.Utils.Text;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FastVSL.Presentations
{
    public class Presentation
    {
        /// <summary>
        /// Settings stored as one object in the container; its field defaults apply when the
        /// container holds no stored copy.
        /// </summary>
        [JetBrains.Annotations.UsedImplicitly]
        public class InternalData
        {
            public bool IsKineticModeEnabled = false;
            public float PresentationLength = 120f;
            public float SoundsVolume = 1f;
        }

        private const string _SLIDES = "fvsl.json";
        private const string _AUDIO_TRACKS_DATA_PROPERTY_NAME = "AudioTracksData";
        private const string _SLIDE_LIST_DATA = "SLIDE_LIST_DATA";

        /// <summary>
        /// Lazily creates a presentation whose id is a fresh GUID when none has been set, so the
        /// getter never returns null.
        /// </summary>
        [NotNull]
        public static Presentation Current
        {
            get
            {
                if (_currentPresentation == null)
                {
                    Guid uid = Guid.NewGuid();
                    _currentPresentation = new Presentation(uid.ToString());
                }
                return _currentPresentation;
            }
            private set { _currentPresentation = value; }
        }

        public string Id { get; private set; }

        public float SoundsVolume
        {
            get { return _internalData.SoundsVolume; }
            set
            {
                _internalData.SoundsVolume = value;
            }
        }

        [NotNull] public AudioTracksData AudioTracks { get; private set; }

        private readonly IList<Action<Presentation>> _loadListeners = new List<Action<Presentation>>();

        public void SetSlidesManager([NotNull] SlidesManager slidesManager)
        {
            _slidesManager = slidesManager;
        }

        public Action<float> OnPresentationLenghtWasChanged;

        /// <summary>
        /// Setting the length stretches or shrinks the last slide so that it ends exactly at the
        /// new length. This requires at least one installed slide, because Last() throws on an
        /// empty sequence.
        /// </summary>
        public float PresentationLength
        {
            get { return _internalData.PresentationLength; }
            set
            {
                var lastSlide = _slidesManager.Collection.InstalledData.Last();

                // A new length is ignored if it is shorter than the audio (with a 0.001 tolerance)
                // or leaves the last slide under half a second. For example, with the last slide
                // starting at 10, a value of 10.4 is rejected, while 12 is accepted and gives that
                // slide a duration of 2.
                if (value < PresentationSoundLength - 0.001f
                    || value < lastSlide.StartTime + 0.5f)
                    return;

                _internalData.PresentationLength = value;
                lastSlide.Duration = value - lastSlide.StartTime;
                // Only the last slide's view is refreshed, because its duration is the only one
                // that changed.
                _slidesManager.Collection.Perform(view => view.UpdateTextAnimationSpeed(), lastSlide.Id);

                OnPresentationLenghtWasChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The end time of the latest-ending audio track. The appended 0 keeps Max from throwing
        /// when there are no tracks and makes the result 0 in that case; tracks at 5+10 and 0+8
        /// give 15.
        /// </summary>
        public float PresentationSoundLength
        {
            get
            {
                return AudioTracks.Items.Select(track => track.BeginFrom + track.Duration)
                    .Concat(new[] { 0f }).Max();
            }
        }
        
        [NotNull] public PresentationAudioManager AudioManager { get; private set; }

        [CanBeNull] private SlidesManager _slidesManager;

        public bool IsKineticModeEnabled
        {
            get { return _internalData.IsKineticModeEnabled; }
            set { _internalData.IsKineticModeEnabled = value; }
        }

        public static void SetCurrentPresentation([NotNull] Presentation presentation)
        {
            Current = presentation;
        }

        [CanBeNull] private static Presentation _currentPresentation;
        [NotNull] private readonly InternalData _internalData;
        private bool _isLoaded;

        public IContainer Container { get; private set; }

        public Presentation(string uid)
        {
            Id = uid;
            Container = PresentationManager.GetPresentationContainer(uid);
            AudioManager = new PresentationAudioManager(uid, Container);
            // Reuses stored settings when the container has them and otherwise starts from the
            // defaults; nothing is written back until Save or SaveInteranelData.
            _internalData = Container.Contains<InternalData>()
                ? Container.Get<InternalData>()
                : new InternalData();

            if (!Container.Contains<TextFontAndColor>())
            {
                Container.Put(new TextFontAndColor());
            }

            // Audio tracks start empty and are filled only from the JSON file, by Load.
            AudioTracks = new AudioTracksData();
        }

        /// <summary>
        /// Builds the root object written to the JSON file, under the keys that FromJson and
        /// CreateSlides read back.
        /// </summary>
        private Hashtable ToJson()
        {
            return new Hashtable
            {
                { _AUDIO_TRACKS_DATA_PROPERTY_NAME, AudioTracks.ToJson() },
                { _SLIDE_LIST_DATA, _slidesManager.Collection.ToJson() }
            };
        }

        /// <summary>
        /// Restores only the audio tracks; slides are handled separately by CreateSlides. A file
        /// without the audio key leaves AudioTracks unchanged.
        /// </summary>
        private void FromJson(IDictionary root)
        {
            if (root.Contains(_AUDIO_TRACKS_DATA_PROPERTY_NAME))
                AudioTracks.FromJson(JsonUtils.FromDictionary(
                    (Dictionary<string, object>)root[_AUDIO_TRACKS_DATA_PROPERTY_NAME]));
        }

        /// <summary>
        /// The settings and thumbnail go into the container first, then the JSON file is written,
        /// then the undo controller is told that changes were saved. Only after all that does the
        /// optional Purge drop unreferenced entries.
        /// </summary>
        public void Save(bool purge)
        {
            Container.Put(_internalData);
            // No thumbnail is stored for an empty slide list. Otherwise the first slide in order
            // is re-rendered and stored under the key "thumb".
            if (_slidesManager.Collection.Count > 0)
            {
                SlideController first = _slidesManager.Collection.GetSlideController(_slidesManager.Collection.OrderedData.First().Id);
                first.UpdateThumbnail();
                Container.Put(first.Thumbnail, "thumb", typeof(Texture2D));
            }
            File.WriteAllText(Path.Combine(PresentationManager.GetPresentationRootPath(Id), _SLIDES), JsonUtils.ToString(ToJson()));
            UndoController.Singleton.DidSaveChanges();
            if (purge)
            {
                Purge();
            }
        }

        /// <summary>
        /// Removes container entries that nothing refers to: slides no longer in the collection,
        /// templates (with their briefs) that no slide uses, and textures that are neither used by
        /// elements nor linked by a remaining template.
        /// </summary>
        private void Purge()
        {
            // Without a slides manager, nothing can be shown to be in use, so nothing is removed.
            if (_slidesManager == null)
                return;
            //remove slides
            foreach (string key in Container.Query<SlideData>())
            {
                if (_slidesManager.Collection.Contains(key))
                    continue;
                Container.Remove<SlideData>(key);
            }
            HashSet<string> usedPatterns = FindUsedPatterns(_slidesManager);
            
            foreach (string key in Container.Query<DesignTemplate>())
            {
                if (usedPatterns.Contains(key))
                    continue;
                Container.Remove<TemplateBrief>(key);
                Container.Remove<DesignTemplate>(key);
            }
            //remove resources
            HashSet<string> usedTextures = FindUsedTextures(_slidesManager);

            foreach (string key in Container.Query<Texture2D>())
            {
                if (usedTextures.Contains(key))
                    continue;
                Container.Remove<Texture2D>(key);
            }
        }

        /// <summary>
        /// Gathers texture keys from three sources: image elements currently loaded as controllers,
        /// the stored element JSON of each slide, and Texture2D entries linked by each template
        /// still in the container.
        /// </summary>
        private HashSet<string> FindUsedTextures([NotNull] SlidesManager slidesManager)
        {
            // Seeding with null and "thumb" keeps the first-slide thumbnail written by Save from
            // being purged.
            HashSet<string> usedTextures = new HashSet<string> { null, "thumb" };

            foreach (BaseSlideElementController controller in slidesManager.AllElements)
            {
                if (!(controller.Data is ImageElementData imageData))
                    continue;

                usedTextures.Add(imageData.TextureIdentifier);
            }

            foreach (SlideData slideData in slidesManager.Collection.OrderedData)
            {
                if (slideData.ElementJson == null)
                    continue;

                foreach (Hashtable elementData in slideData.ElementJson)
                {
                    if (elementData["ElementData"] is Hashtable hashtableData && hashtableData.Contains("TextureIdentifier"))
                    {
                        usedTextures.Add((string)hashtableData["TextureIdentifier"]);
                    }
                }
            }

            Type textureType = typeof(Texture2D);

            foreach (string templateId in Container.Query<DesignTemplate>())
            {
                var template = Container.Get<DesignTemplate>(templateId);

                var linkedResources = template.LinkedResources;

                if (linkedResources == null)
                    continue;

                // Only linked resources whose declared type is exactly Texture2D count; a subclass
                // type would not match.
                bool IsTexture(KeyValuePair<object, Type> pair) => pair.Value == textureType;

                foreach (var pair in linkedResources.Where(IsTexture))
                {
                    usedTextures.Add(pair.Key as string);
                }
            }

            return usedTextures;
        }

        /// <summary>
        /// Collects the template ids that slides refer to. Seeding with null makes the set also
        /// match a missing template id.
        /// </summary>
        private static HashSet<string> FindUsedPatterns([NotNull] SlidesManager slidesManager)
        {
            HashSet<string> usedPatterns = new HashSet<string> { null };

            foreach (SlideData slideData in slidesManager.Collection.OrderedData)
            {
                usedPatterns.Add(slideData.TemplateId);
            }

            return usedPatterns;
        }

        /// <summary>
        /// Hands this presentation to the slides manager even when no file exists. If the JSON file
        /// is missing, Load returns without notifying, and queued load listeners keep waiting.
        /// </summary>
        public void Load()
        {
            if (_slidesManager != null)
                _slidesManager.SetPresentation(this);
            string path = Path.Combine(PresentationManager.GetPresentationRootPath(Id), _SLIDES);

            if (!File.Exists(path))
                return;

            string json = File.ReadAllText(path);
            var root = JsonUtils.FromString(json);
            // A file that does not parse to a root object still marks the presentation as loaded
            // and runs its listeners.
            if (root != null)
            {
                FromJson(root);
                CreateSlides(root);
            }
            NotifyLoaded();
        }

        /// <summary>
        /// Converts each entry under the slide list key into SlideData, in file order, and adds
        /// them all in one PushBack. It then selects the first slide and removes audio that nothing
        /// uses. The audio check runs after PushBack because it reads the collection, and it is
        /// skipped entirely when the slide key is absent.
        /// </summary>
        private void CreateSlides([CanBeNull] Hashtable root)
        {
            if (root == null || !root.ContainsKey(_SLIDE_LIST_DATA))
                return;

            var rootArray = (List<object>)root[_SLIDE_LIST_DATA];

            SlideData[] slides = new SlideData[rootArray.Count];

            int index = 0;
            foreach (object rootObject in rootArray)
            {
                slides[index] = CreateSlide(rootObject);
                index++;
            }

            _slidesManager.Collection.PushBack(slides);

            if (slides.Length > 0)
                _slidesManager.SetSelectedSlideIdentifier(slides[0].Id);
            RemoveUnusedAudio();
        }

        /// <summary>
        /// Each entry must be a dictionary containing a SlideData object, and any other shape
        /// throws on the casts; ElementList is optional. Elements are kept as raw Hashtables of
        /// transform and data rather than built into controllers, and FindUsedTextures reads them
        /// in this form.
        /// </summary>
        private static SlideData CreateSlide(object rootObject)
        {
            var rootDictionary = (Dictionary<string, object>)rootObject;
            SlideData slide = SlideData.FromObject(JsonUtils.FromDictionary((Dictionary<string, object>)rootDictionary["SlideData"]));

            if (!rootDictionary.ContainsKey("ElementList"))
                return slide;

            var jsonElements = (List<object>)rootDictionary["ElementList"];
            slide.ElementJson = new Hashtable[jsonElements.Count];

            int index = 0;
            foreach (object data in jsonElements)
            {
                var jsonElement = (Dictionary<string, object>)data;

                var transformData = (Dictionary<string, object>)jsonElement["ElementTransform"];
                var elementData = (Dictionary<string, object>)jsonElement["ElementData"];
                
                slide.ElementJson[index] = new Hashtable
                                           {
                                               { "ElementTransform", JsonUtils.FromDictionary(transformData) },
                                               { "ElementData", JsonUtils.FromDictionary(elementData) }
                                           };
                index++;
            }

            return slide;
        }

        private void RemoveUnusedAudio()
        {
            foreach (AudioFileDescription description in AudioManager.GetAllDescriptions())
            {
                if (CheckIfUsed(description))
                    continue;
                AudioManager.Remove(description);
            }
        }

        /// <summary>
        /// Audio without an identifier never counts as used, so RemoveUnusedAudio removes it. Any
        /// other audio is used if a slide has it as transition audio or a track refers to it,
        /// compared ordinally and case-sensitively.
        /// </summary>
        private bool CheckIfUsed(AudioFileDescription description)
        {
            if (description.UniqueIdentifier == null)
                return false;

            bool UsesAudio(SlideData item) =>
                string.Equals(description.UniqueIdentifier, item.TransitionAudioId);

            return _slidesManager.Collection.OrderedData.Any(UsesAudio)
                   || (AudioTracks.Items.Any(track => string.Equals(description.UniqueIdentifier, track.AudioIdentifier)));
        }

        /// <summary>
        /// Listeners added after loading run at once. Earlier ones are queued until NotifyLoaded
        /// runs each of them once and clears the queue.
        /// </summary>
        public void AddLoadListener([NotNull] Action<Presentation> action)
        {
            if (_isLoaded) action(this);
            else _loadListeners.Add(action);
        }

        internal void NotifyLoaded()
        {
            // Marking the presentation loaded before running the listeners means that a listener
            // calling AddLoadListener is run immediately, instead of being added to the list
            // during the loop.
            _isLoaded = true;
            foreach (Action<Presentation> action in _loadListeners)
            {
                action(this);
            }

            _loadListeners.Clear();
        }

        /// <summary>
        /// Copies a template's brief and the template itself to destId. It then copies in each
        /// linked resource from main storage that this container lacks, skipping resources already
        /// present or missing from main storage. Nothing else is copied when no template is found
        /// or the template has no linked resources.
        /// </summary>
        internal void CopyPattern([CanBeNull] string sourceId, [CanBeNull] string destId)
        {
            CopyResource<TemplateBrief>(sourceId, destId);
            DesignTemplate template = CopyResource<DesignTemplate>(sourceId, destId);
            if (template == null)
                return;
            var linkedResources = template.LinkedResources;
            if (linkedResources == null)
                return;

            IContainer source = Configuration.MainStorage;

            foreach (KeyValuePair<object, Type> kv in linkedResources)
            {
                object key = kv.Key;
                Type type = kv.Value;
                if (Container.Contains<object>(key, false, type))
                    continue; // already has resource
                if (!source.Contains<object>(key, false, type))
                    continue; // nothing to copy from
                Container.Put<object, object>(source.Get<object, object>(key, type), key, type);
            }
        }

        /// <summary>
        /// Looks in main storage first, then in this presentation's container unless sourceId
        /// equals destId, so a local entry is never re-put onto itself. It stores the found value
        /// here under destId and returns it, or returns default when neither storage has it.
        /// </summary>
        [CanBeNull]
        private T CopyResource<T>([CanBeNull] string sourceId, [CanBeNull] string destId)
        {
            T value = default(T);
            IContainer container = Configuration.MainStorage;
            IContainer source = null;
            if (container.Contains<T>(sourceId))
                source = container; // found in global storage
            else if (!string.Equals(sourceId, destId) && Container.Contains<T>(sourceId))
                source = Container; // found in local storage
            if (source == null)
                return value;
            value = source.Get<T>(sourceId);
            Container.Put(value, destId);
            return value;
        }

        /// <summary>
        /// Writes only the settings object, without the thumbnail or JSON file that Save writes.
        /// </summary>
        public void SaveInteranelData()
        {
            Container.Put(_internalData);
        }
    }
}
