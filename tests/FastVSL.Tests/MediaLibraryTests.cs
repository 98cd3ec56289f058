using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastVSL.Internationalization;
using FastVSL.Pixabay;
using FastVSL.Presentations;
using FastVSL.SlideElements;
using FastVSL.SlideElements.Datas;
using FastVSL.UI.Alerts;
using FastVSL.UI.MediaLibrary;
using FastVSL.UI.Slides;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;
using UnityStandIn.Servers;
using Xunit;
using static FastVSL.Tests.SceneHelper;

namespace FastVSL.Tests
{
    public class MediaLibraryTests
    {
        /// <summary>
        /// The key the Pixabay server in WithPixabay is built to accept; any other key is refused.
        /// </summary>
        private const string Key = "stand-in-key";

        /// <summary>The media library window of the "WorkingRegion" scene, fields set as the scene sets them.</summary>
        private class Library
        {
            public MediaLibraryController Controller;
            public MediaLibraryWindow Window;
            public MediaLibraryLocalImagesManager Local;
            public MediaLibraryWebImagesManager Web;
            public InputField ApiKey, Search;
            public Button Connect, SearchButton;
            public Toggle LocalTab;
            public GameObject WebLogin, WebList;

            /// <summary>
            /// Cells are read from the content transform, where the manager places them. The null
            /// check uses Unity's equality, so destroyed cells are dropped.
            /// </summary>
            public MediaLibraryElement[] Cells(MediaLibraryBaseManager manager) =>
                ((Transform)manager.Get("ContentTransform")).GetComponentsInChildren<MediaLibraryElement>().Where(c => c != null).ToArray();
        }

        /// <summary>A cell prefab: thumbnail, name, hover panel with the delete button, activity indicator.</summary>
        private static GameObject CellPrefab<T>(Transform prefabs) where T : MediaLibraryElement
        {
            // The cell stays active so its instances are active. The actions panel starts hidden
            // and the activity indicator starts shown, so Loaded only passes once a cell has
            // hidden its indicator.
            RectTransform cell = Node(typeof(T).Name, prefabs);
            With<T>(cell, "_actionPanel", Node("Actions", cell, false).gameObject, "_activityIndicator", Node("Indicator", cell).gameObject,
                "_fitter", Control<AspectRatioFitter>(cell), "_libraryElementDeleteButton", Control<Button>(cell),
                "_libraryElementImage", Control<RawImage>(Node("Thumbnail", cell)), "_libraryElementName", Control<Text>(Node("Name", cell)));
            return cell.gameObject;
        }

        private static T Manager<T>(GameObject group, GameObject prefab) where T : MediaLibraryBaseManager
        {
            // The scroll content is also the ContentTransform, so cells land inside the scroll
            // zone.
            var scroll = Control<ScrollRect>(group.transform);
            scroll.content = Node("Content", scroll.transform);
            return With<T>(group.transform, "ContentTransform", scroll.content, "MediaLibraryElementPrefab", prefab,
                "Placeholder", Control<Text>(group.transform), "ScrollZone", scroll);
        }

        private static Library BuildLibrary()
        {
            // The event system and localization exist before the window, so its components find
            // them when they start.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("Localization").AddComponent<Localization>();
            var l = new Library();
            // Prefabs sit under an inactive node, so they never run as scene objects themselves.
            Transform prefabs = Node("Prefabs", null, false);
            RectTransform root = Node("MediaLibrary", null);
            // The window starts hidden; ShowWindow on the controller opens it.
            RectTransform window = Node("Window", root, false);
            l.WebLogin = Node("WebLogin", Node("WebGroups", window)).gameObject;
            l.WebList = Node("WebList", l.WebLogin.transform.parent, false).gameObject;
            GameObject localList = Node("LocalList", window, false).gameObject;
            l.Local = Manager<MediaLibraryLocalImagesManager>(localList, CellPrefab<MediaLibraryElement>(prefabs));
            l.Web = Manager<MediaLibraryWebImagesManager>(l.WebList, CellPrefab<MediaLibraryWebElement>(prefabs));
            var tabs = root.gameObject.AddComponent<ToggleGroup>();
            var webTab = Control<Toggle>(root);
            l.LocalTab = Control<Toggle>(root);
            // Both tabs share one group, so turning the local tab on turns the web tab off.
            webTab.group = l.LocalTab.group = tabs;
            // The web tab is on at first; tests that list local images switch with LocalTab.isOn.
            webTab.isOn = true;
            var webSettings = Control<Button>(l.WebList.transform);
            var loginSettings = Control<Button>(l.WebLogin.transform);
            l.Window = With<MediaLibraryWindow>(window, "_webLoginGroup", l.WebLogin, "_webImageListGroup", l.WebList, "_localImageListGroup", localList,
                "_pixabayManager", Control<PixabayManager>(root), "_mediaLibraryLocalImagesManager", l.Local, "_mediaLibraryWebImagesManager", l.Web,
                "_webSearhInputField", l.Search = Control<InputField>(l.WebList.transform), "_webSearchButton", l.SearchButton = Control<Button>(l.WebList.transform),
                "_webSettingsButton", webSettings, "_localSearchInputField", Control<InputField>(localList.transform),
                "_apiKeyInputField", l.ApiKey = Control<InputField>(l.WebLogin.transform), "_connectButton", l.Connect = Control<Button>(l.WebLogin.transform),
                "_loginSettingButton", loginSettings, "_webLibraryToggle", webTab, "_localLibraryToggle", l.LocalTab);
            // Listeners are wired by hand, after the window exists, in the way the scene wires
            // them.
            webTab.onValueChanged.AddListener(l.Window.OnWebLibraryToggle);
            l.LocalTab.onValueChanged.AddListener(l.Window.OnLocalLibraryToggle);
            webSettings.onClick.AddListener(l.Window.OnWebLibrarySettingsButtonClick);
            loginSettings.onClick.AddListener(l.Window.OnWebLibrarySettingsButtonClick);
            l.Connect.onClick.AddListener(l.Window.OnConnect);
            l.SearchButton.onClick.AddListener(l.Window.OnSearchWebList);
            // The controller is added last, once the window it refers to is complete.
            l.Controller = With<MediaLibraryController>(root, "_mediaLibraryWindow", l.Window, "_modalImage", root.gameObject.AddComponent<Image>());
            // One frame lets the new components wake and start before a test uses them.
            Engine.Step();
            return l;
        }

        /// <summary>The editor of EditorTests on a new presentation.</summary>
        internal static SlidesManager BuildEditor()
        {
            // A fresh Guid name keeps each test's presentation apart from the others'.
            EditorTests.NewPresentation(Guid.NewGuid().ToString());
            Presentation.Current.Container.Put(new TextFontAndColor());
            return EditorTests.BuildEditor().Manager;
        }

        /// <summary>The editor with one slide selected and the image element prefab.</summary>
        private static SlidesManager BuildSlides()
        {
            SlidesManager manager = BuildEditor();
            RectTransform image = Node("ImagePrefab", Node("Prefabs", null, false));
            image.gameObject.AddComponent<ImageElement>();
            manager.PrefabOfImageElement = image.gameObject;
            // One slide is pushed; Images reads the selected slide, which is where inserted images
            // go.
            manager.Collection.PushBack(new SlideData(Guid.NewGuid().ToString()));
            // Two frames let the pushed slide be built and selected before SelectedSlide is read.
            Engine.RunFrames(2);
            return manager;
        }

        private static ImageElement[] Images(SlidesManager slides) => slides.SelectedSlide.GetComponentsInChildren<ImageElement>();

        private static void WithPixabay(Action<PixabayServerStandIn> body)
        {
            using (var server = new PixabayServerStandIn(Key))
            {
                server.Start();
                // The address is set after Start, once BaseUrl is known. It is cleared in finally,
                // so a failing test leaves no address behind.
                Environment.SetEnvironmentVariable(PixabayManager.AddressSetting, server.BaseUrl);
                try { body(server); }
                finally { Environment.SetEnvironmentVariable(PixabayManager.AddressSetting, null); }
            }
        }

        /// <summary>A PNG file of the given size made for the test, in a folder of its own.</summary>
        private static string ImageFile(string name, int width, int height, Color color)
        {
            var texture = new Texture2D(width, height);
            texture.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
            // The file name without its extension becomes the cell name, so "a-cat.png" is listed
            // as "a-cat".
            string path = Path.Combine(Application.temporaryCachePath, "pick", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, texture.EncodeToPNG());
            return path;
        }

        private static void Import(Library l, string path)
        {
            // The pick is queued before OnAddImage opens the file dialog, which then returns this
            // path.
            StandaloneFileBrowser.QueuePick(path);
            l.Window.OnAddImage();
        }

        private static bool Loaded(MediaLibraryElement[] cells, int count) =>
            cells.Length == count && cells.All(c => !((GameObject)c.Get("_activityIndicator")).activeSelf);

        private static void Reopen(Library l)
        {
            // Each step takes its own frame; reopening reloads the list, so what is seen
            // afterwards is what was stored.
            l.Controller.HideWindow();
            Engine.Step();
            l.Controller.ShowWindow();
            Engine.Step();
        }

        [Fact]
        public void LocalImagesAreListedByNameAfterReopeningAndADeletedOneStaysDeleted()
        {
            SceneHelper.OnMainThread(() =>
            {
                Library l = BuildLibrary();
                SlidesManager slides = BuildSlides();
                MediaLibraryController.Instance.ShowWindow();
                Engine.Step();
                l.LocalTab.isOn = true;
                // b-sea is imported before a-cat, so a-cat listed first shows the order is by
                // name, not by import.
                Import(l, ImageFile("b-sea.png", 40, 30, Color.blue));
                Import(l, ImageFile("a-cat.png", 16, 12, Color.red));
                Wait(() => Loaded(l.Cells(l.Local), 2));
                // Cells may appear as each load finishes, so the order is waited for rather than
                // asserted once.
                Wait(() => l.Cells(l.Local).Select(c => c.name).SequenceEqual(new[] { "a-cat", "b-sea" }));

                Reopen(l);
                Wait(() => Loaded(l.Cells(l.Local), 2));
                Assert.Equal(new[] { "a-cat", "b-sea" }, l.Cells(l.Local).Select(c => c.name));
                ((Button)l.Cells(l.Local)[0].Get("_libraryElementDeleteButton")).onClick.Invoke();
                Engine.RunFrames(2);
                Reopen(l);
                Wait(() => Loaded(l.Cells(l.Local), 1));
                MediaLibraryElement sea = l.Cells(l.Local).Single();
                Assert.Equal("b-sea", sea.name);

                // Letterboxing the 40x30 image fits its height of 720 on the slide: 720 * 40 / 30
                // = 960 wide.
                sea.OnLetterBox();
                Wait(() => Images(slides).Length == 1);
                var data = (ImageElementData)Images(slides)[0].Data;
                Assert.Equal(sea.ElementId, data.TextureIdentifier);
                // The presentation keeps the full-size texture, 40 wide, not the thumbnail.
                Assert.Equal(40, Presentation.Current.Container.Get<Texture2D>(sea.ElementId).width);
                Assert.Equal(new Vector2(960, 720), Images(slides)[0].GetComponent<RectTransform>().rect.size);
            });
        }

        [Fact]
        public void TheSameImageImportedTwiceIsListedOnceWithAScaledThumbnail()
        {
            SceneHelper.OnMainThread(() =>
            {
                Library l = BuildLibrary();
                l.Controller.ShowWindow();
                Engine.Step();
                l.LocalTab.isOn = true;
                // The active render target is noted before import, so the final check can show it
                // is restored after the thumbnail is drawn.
                RenderTexture target = RenderTexture.active;
                string path = ImageFile("a.png", 512, 288, Color.green);
                Import(l, path);
                Wait(() => Loaded(l.Cells(l.Local), 1));
                Import(l, path);
                // Twenty frames give a duplicate cell time to appear; otherwise the wait below
                // would pass at once.
                Engine.RunFrames(20);
                Wait(() => Loaded(l.Cells(l.Local), 1));
                // Single: the second import of the same file stores no second record.
                string id = Configuration.MainStorage.Query<MediaLibraryLocalImagesManager.ImageMetadata>().Single();
                // A large image gets a scaled thumbnail, and the render target is given back.
                Assert.Equal(256, Configuration.MainStorage.Get<Texture2D>(Configuration.MainStorage.Get<MediaLibraryLocalImagesManager.ImageMetadata>(id).ThumbnailId).width);
                Assert.Same(target, RenderTexture.active);
            });
        }

        [Fact]
        public void PixabaySearchListsTheTaggedMatchesAndInsertsTheChosenImage()
        {
            SceneHelper.OnMainThread(() => WithPixabay(server =>
            {
                Library l = BuildLibrary();
                SlidesManager slides = BuildSlides();
                l.Controller.ShowWindow();
                Engine.Step();
                l.ApiKey.text = Key;
                l.Connect.onClick.Invoke();
                Wait(() => l.WebList.activeSelf);
                Assert.Equal(Key, PlayerPrefs.GetString("MediaLibraryApiKey"));

                l.Search.text = "beach";
                l.SearchButton.onClick.Invoke();
                // The expected ids come from the server's catalogue, so the test follows what the
                // catalogue tags "beach".
                int[] beach = server.Catalogue.Where(i => i.Tags.Contains("beach")).Select(i => i.Id).ToArray();
                Wait(() => Loaded(l.Cells(l.Web), 2));
                // Both sides are sorted, so the order of hits does not matter.
                Assert.Equal(beach.OrderBy(i => i), l.Cells(l.Web).Select(c => ((MediaLibraryWebElement)c).PixabayData.Id).OrderBy(i => i));

                l.Search.text = "animal";
                l.SearchButton.onClick.Invoke();
                Wait(() => Loaded(l.Cells(l.Web), 1));
                l.Search.text = "zebra";
                l.SearchButton.onClick.Invoke();
                // An empty answer clears the list rather than keeping the previous cells.
                Wait(() => l.Cells(l.Web).Length == 0);

                l.Search.text = "beach";
                l.SearchButton.onClick.Invoke();
                Wait(() => Loaded(l.Cells(l.Web), 2));
                var chosen = (MediaLibraryWebElement)l.Cells(l.Web)[0];
                chosen.OnStretch();
                Wait(() => Images(slides).Length == 1);
                Assert.Equal("pixabay-" + chosen.PixabayData.Id, ((ImageElementData)Images(slides)[0].Data).TextureIdentifier);
                Assert.Equal(chosen.PixabayData.WebformatWidth, Configuration.PixabayStorage.Get<Texture2D>(chosen.ElementId).width);
                // Stretch fills the whole slide whatever the image's proportions.
                Assert.Equal(new Vector2(1280, 720), Images(slides)[0].GetComponent<RectTransform>().rect.size);
                Assert.Single(server.Received, r => r.Contains("q=beach")); // the answer is cached for a day
            }));
        }

        [Theory]
        [InlineData("", "ApiKey is incorrect", 0)]
        [InlineData("wrong", "[ERROR 400] \"key\" is not a valid API key.", 1)]
        public void AKeyThePixabayCheckRefusesIsShownAndForgotten(string key, string message, int requests)
        {
            SceneHelper.OnMainThread(() => WithPixabay(server =>
            {
                PlayerPrefs.SetString("MediaLibraryApiKey", Key);
                Library l = BuildLibrary();
                l.Controller.ShowWindow();
                Engine.Step();
                // With a key stored, the window opens on the list after the key is checked. That
                // check is the extra request counted below.
                Wait(() => l.WebList.activeSelf);
                // The settings button returns to the login group, where the new key is entered.
                l.Window.OnWebLibrarySettingsButtonClick();
                l.ApiKey.text = key;
                l.Connect.onClick.Invoke();
                Wait(() => UnityEngine.Object.FindObjectOfType<Alert>() != null);
                Assert.Contains(message, UnityEngine.Object.FindObjectOfType<Alert>().GetComponentsInChildren<Text>().Select(t => t.text));
                Assert.Equal(requests + 1, server.Received.Count);
                Assert.Equal("", PlayerPrefs.GetString("MediaLibraryApiKey"));
                Assert.True(l.WebLogin.activeSelf);
                Assert.False(l.WebList.activeSelf);
            }));
        }

        [Fact]
        public void PagingAsksTheNextPageOfTwoHundredThenWrapsToTheCachedFirst()
        {
            SceneHelper.OnMainThread(() => WithPixabay(server =>
            {
                // 201 matches: one full page of 200 and a second page of 1.
                for (int i = 0; i < 201; i++) server.Add("flower, garden", 800, 800);
                var holder = new GameObject("Pixabay");
                var manager = holder.AddComponent<PixabayManager>();
                var pages = holder.AddComponent<PixabayPageController>().Set("pixabayManager", manager);
                var results = new List<int>();
                var errors = new List<string>();
                manager.OnSearchResult.AddListener(hits => results.Add(hits.Count));
                manager.OnApiError.AddListener(errors.Add);
                Engine.Step();

                for (int n = 1; n <= 3; n++)
                {
                    pages.SearchRequest("flower", Key);
                    // Each search waits for its result or error, so requests never overlap.
                    Wait(() => results.Count + errors.Count == n);
                }
                Assert.Empty(errors);
                Assert.Equal(new[] { 200, 1, 200 }, results);
                // The third search wraps to page 1 and is answered from the cache, so the server
                // sees only two requests.
                Assert.Equal(new[] { "page=1", "page=2" }, server.Received.Select(r => r.Split('&').Single(p => p.StartsWith("page="))));
            }));
        }
    }
}
