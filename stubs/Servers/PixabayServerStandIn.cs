// Stands in for the Pixabay image search API (pixabay.com/api) that FastVSL.Pixabay.PixabayManager talks
// to, with a small catalogue of images it holds and draws itself (one colour each).
// Wire format (paths under BaseUrl; point the program at it with FASTVSL_PIXABAY_URL=<BaseUrl>):
//   GET api/?key&q&page&per_page&min_width&min_height
//       -> 200 {"total","totalHits","hits":[{"id","pageURL","type","tags","previewURL","previewWidth",
//          "previewHeight","webformatURL","webformatWidth","webformatHeight","imageWidth","imageHeight"}]}
//       Every word of q (URL-encoded, '+' for a space) must begin a word of the image's tags; an empty q
//       matches all. Errors answer 400 with Pixabay's text: a key not in Keys, per_page outside 3..200,
//       a page past the last one.
//   GET images/<id>_150.png (preview, at most 150 px) and images/<id>_640.png (webformat, at most 640 px).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace UnityStandIn.Servers
{
    public sealed class PixabayServerStandIn : LocalHttpServer
    {
        public const string AddressSetting = "FASTVSL_PIXABAY_URL";

        /// <summary>One image of the catalogue; its pixels are one colour taken from the id.</summary>
        public sealed class Image
        {
            public int Id, Width, Height;
            public string Tags;
        }

        readonly ConcurrentDictionary<int, Image> _images = new ConcurrentDictionary<int, Image>();
        int _nextId = 1000;

        /// <summary>API keys accepted.</summary>
        public ConcurrentDictionary<string, bool> Keys { get; } = new ConcurrentDictionary<string, bool>();

        public PixabayServerStandIn(string key = "stand-in-key")
        {
            Keys[key] = true;
            Add("sea, beach, sunset", 1920, 1280);
            Add("beach, palm, summer", 1280, 1920);
            Add("mountain, snow, landscape", 2400, 1600);
            Add("city, night, lights", 1600, 900);
            Add("cat, animal, pet", 640, 640);
            Add("dog, animal, pet", 500, 400);
        }

        public IReadOnlyList<Image> Catalogue => _images.Values.OrderBy(image => image.Id).ToList();

        /// <summary>Adds an image to the catalogue and returns its id.</summary>
        public int Add(string tags, int width, int height)
        {
            var image = new Image { Id = System.Threading.Interlocked.Increment(ref _nextId), Tags = tags, Width = width, Height = height };
            _images[image.Id] = image;
            return image.Id;
        }

        protected override void Handle(HttpListenerContext context)
        {
            var path = PathOf(context.Request);
            var file = Regex.Match(path, @"^images/(\d+)_(150|640)\.png$");
            if (path == "api") Search(context);
            else if (file.Success && _images.TryGetValue(int.Parse(file.Groups[1].Value), out var image))
            {
                var (width, height) = Fit(image, int.Parse(file.Groups[2].Value));
                AnswerBytes(context, Png(image.Id, width, height), "image/png");
            }
            else AnswerStatus(context, 404);
        }

        void Search(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            int Number(string name, int fallback) => int.TryParse(query[name], out var value) ? value : fallback;
            if (query["key"] == null || !Keys.ContainsKey(query["key"]))
            {
                AnswerText(context, "[ERROR 400] \"key\" is not a valid API key.", status: 400);
                return;
            }
            int page = Number("page", 1), perPage = Number("per_page", 20);
            if (perPage < 3 || perPage > 200)
            {
                AnswerText(context, "[ERROR 400] \"per_page\" is out of valid range.", status: 400);
                return;
            }
            var words = (query["q"] ?? "").ToLowerInvariant().Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            var hits = Catalogue.Where(image => image.Width >= Number("min_width", 0) && image.Height >= Number("min_height", 0)
                && words.All(word => Regex.IsMatch(image.Tags.ToLowerInvariant(), @"\b" + Regex.Escape(word)))).ToList();
            if (page < 1 || (page - 1) * perPage >= Math.Max(hits.Count, 1))
            {
                AnswerText(context, "[ERROR 400] \"page\" is out of valid range.", status: 400);
                return;
            }
            var baseUrl = BaseUrl;
            AnswerJson(context, new
            {
                total = hits.Count,
                totalHits = hits.Count,
                hits = hits.Skip((page - 1) * perPage).Take(perPage).Select(image =>
                {
                    var (previewWidth, previewHeight) = Fit(image, 150);
                    var (webWidth, webHeight) = Fit(image, 640);
                    return new Dictionary<string, object>
                    {
                        ["id"] = image.Id, ["pageURL"] = baseUrl + "photos/" + image.Id, ["type"] = "photo", ["tags"] = image.Tags,
                        ["previewURL"] = baseUrl + "images/" + image.Id + "_150.png", ["previewWidth"] = previewWidth, ["previewHeight"] = previewHeight,
                        ["webformatURL"] = baseUrl + "images/" + image.Id + "_640.png", ["webformatWidth"] = webWidth, ["webformatHeight"] = webHeight,
                        ["imageWidth"] = image.Width, ["imageHeight"] = image.Height,
                    };
                }).ToList(),
            });
        }

        /// <summary>The image scaled down so that its longer side is at most <paramref name="size"/>.</summary>
        static (int, int) Fit(Image image, int size)
        {
            var scale = Math.Min(1.0, (double)size / Math.Max(image.Width, image.Height));
            return (Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
        }

        static byte[] Png(int id, int width, int height)
        {
            var pixels = new byte[width * height * 3];
            for (var i = 0; i < pixels.Length; i++) pixels[i] = (byte)(id * (7 + i % 3 * 40));
            using (var stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
                return stream.ToArray();
            }
        }
    }
}
