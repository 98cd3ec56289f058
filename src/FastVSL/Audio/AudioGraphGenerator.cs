/*
 * Draws an amplitude graph of an audio clip into a texture that is AudioTexture.width wide and 16
 * rows high by default. The constructor creates the texture, loads the clip asynchronously, and
 * from the load callback starts GenerateGraph on the given scheduler. Once per frame, the
 * coroutine reads one chunk of interleaved samples. It keeps per-column peaks in a GraphStatus,
 * paints finished columns green into a pixel buffer, and uploads that buffer to the texture.
 * _resizeState is checked before every chunk and every frame, so setting it to Abort stops the run
 * and returns it to Idle. A change in texture size starts the whole pass again with a fresh
 * GraphStatus.
 */
using System;
using System.Collections;
using FastVSL.Models.Audio;
using FastVSL.Presentations;
using Svelto.Tasks;
using UnityEngine;

namespace FastVSL.Audio
{
    public class AudioGraphGenerator
    {
        /// <summary>
        /// Progress of one drawing pass. Its sizes are fixed at creation, so InitGraphStatus builds
        /// a new one whenever the texture size changes.
        /// </summary>
        private class GraphStatus: IDisposable
        {
            /// <summary>
            /// Interleaved float values still to read, starting at samples times channels.
            /// </summary>
            public int Remaind;
            public int PerColumn;
            public int NumOfRead;
            /// <summary>
            /// Index 0 holds the peak absolute value of the first channel for the current column,
            /// and index 1 the peak of the second channel, or of the first again for mono.
            /// </summary>
            public float[] Bounds;
            public int ColumnCounter;
            /// <summary>
            /// Half the height, rounded up; both halves of the graph start from row MaxRow - 1.
            /// </summary>
            public int MaxRow;
            /// <summary>
            /// Row-major pixel buffer of Width * Height colours that SetPixels uploads whole.
            /// </summary>
            public Color[] Blank;
            /// <summary>
            /// Reused read buffer, always a whole number of frames long.
            /// </summary>
            public float[] Chunk;
            public int Width;
            public int Height;

            public void Dispose()
            {
                Blank = null;
                Chunk = null;
            }
        }
        
        private enum ResizeTextureStates
        {
            Idle,
            ClipLoading,
            DrawTexture,
            Abort
        }

        private const int _MIN_TEXTURE_SIZE = 2;
        private const int _MAX_TEXTURE_SIZE = 4096;
        /// <summary>
        /// Upper limit on buffer length, in floats, rounded down to a multiple of the channel count
        /// in InitGraphStatus.
        /// </summary>
        private const int _MAX_CHUNK_SIZE = 65535;
        public const int DEFAULT_TEXTURE_HEIGHT = 16;

        public Texture2D AudioTexture { get;  private set; }

        private AudioClip _audioClip;
        private ResizeTextureStates _resizeState;
        /// <summary>
        /// Clamped requested width, kept so IsValid can compare new requests against it.
        /// </summary>
        private readonly float _textureSize;

        public AudioGraphGenerator(float size, string audioId, IRunner scheduler)
        {
            // For example, a size of 1 becomes 2 and 5000 becomes 4096.
            _textureSize = Mathf.Clamp(size, _MIN_TEXTURE_SIZE, _MAX_TEXTURE_SIZE);
            AudioTexture = new Texture2D((int)_textureSize, DEFAULT_TEXTURE_HEIGHT, TextureFormat.RGB24, false);
            
            if(_audioClip != null || _resizeState == ResizeTextureStates.ClipLoading)
                return;
            
            _resizeState = ResizeTextureStates.ClipLoading;
            
            var file = Presentation.Current.AudioManager.GetAudioDescription(audioId);
            
            // The graph is only generated once the clip has finished loading, so AudioTexture
            // stays blank until then.
            CommonAudioManager.LoadNonStraem(file, item =>
            {
                _audioClip = item.Clip;
                // The clip field must be set before the coroutine starts, since GenerateGraph
                // reads channels and samples from it at once.
                GenerateGraph().ThreadSafeRunOnSchedule(scheduler);
            });
        }

        /// <summary>
        /// True when the clamped sizes differ by less than a factor of two: with a texture of 100,
        /// a size of 190 gives 1.9 and passes, while 200 gives 2 and fails.
        /// </summary>
        public bool IsValid(float size)
        {
            var compareSize = Mathf.Clamp(size, _MIN_TEXTURE_SIZE, _MAX_TEXTURE_SIZE);
            return Mathf.Max(_textureSize, compareSize) / Mathf.Min(_textureSize, compareSize) < 2;
        }

        private IEnumerator GenerateGraph()
        {
            _resizeState = ResizeTextureStates.DrawTexture;
            int channelCount = _audioClip.channels;
            int samplesCount = _audioClip.samples;
            var graphStatus = InitGraphStatus(samplesCount, channelCount, AudioTexture.width, AudioTexture.height);
            while (graphStatus.Remaind > 0)
            {
                if (_resizeState == ResizeTextureStates.Abort)
                {
                    graphStatus.Dispose();
                    _audioClip = null;
                    _resizeState = ResizeTextureStates.Idle;
                    yield break;
                }

                // Yielding at the top of each pass spreads the work to one chunk per frame.
                yield return new WaitForEndOfFrame();
                // Remaind counts the interleaved values still to read and the offset is in frames,
                // so this offset advances one chunk at a time.
                int offset = _audioClip.samples - graphStatus.Remaind / channelCount;
                _audioClip.GetData(graphStatus.Chunk, offset);
                // The last chunk can be shorter than the buffer; only the values still remaining
                // are counted, and the rest of the buffer is ignored.
                int samplesRead = Math.Min(graphStatus.Chunk.Length, graphStatus.Remaind);
                graphStatus.Remaind -= samplesRead;
                bool isTextureDrawNeeded = false;
                for (var i = 0; i < samplesRead / channelCount; i++)
                {
                    if (_resizeState == ResizeTextureStates.Abort)
                    {
                        graphStatus.Dispose();
                        _audioClip = null;
                        _resizeState = ResizeTextureStates.Idle;
                        yield break;
                    }

                    int c = i * channelCount;
                    var leftValue = Mathf.Abs(graphStatus.Chunk[c]);
                    graphStatus.Bounds[0] = Mathf.Max(leftValue, graphStatus.Bounds[0]);
                    // Mono reads the same sample for both halves, so the graph is mirrored.
                    var rightChannelIndex = channelCount > 1 ? c + 1 : c;
                    var rightValue= Mathf.Abs(graphStatus.Chunk[rightChannelIndex]);
                    graphStatus.Bounds[1] = Mathf.Max(rightValue, graphStatus.Bounds[1]);

                    graphStatus.NumOfRead++;
                    // Since c is always below samplesRead, a column closes exactly when NumOfRead
                    // reaches PerColumn.
                    if (graphStatus.PerColumn != graphStatus.NumOfRead && (c != samplesRead || graphStatus.Remaind != 0))
                        continue;

                    
                    // A peak of 0.5 with MaxRow 8 gives 4, so rows 0 to 4 of that half are
                    // painted; because the test is <=, even silence paints one pixel.
                    var topBound = Mathf.RoundToInt(graphStatus.Bounds[0] * graphStatus.MaxRow); 
                    var bottomBound = Mathf.RoundToInt(graphStatus.Bounds[1] * graphStatus.MaxRow);
                
                    for (var j = 0; j < graphStatus.MaxRow; j++)
                    {
                        if (j <= topBound)
                        {
                            // With height 16 and MaxRow 8, the first half runs from row 7 toward
                            // row 0 and the second from row 7 toward row 14.
                            graphStatus.Blank[(graphStatus.MaxRow - j - 1) * graphStatus.Width + graphStatus.ColumnCounter]
                                = Color.green;
                        }

                        if (j <= bottomBound)
                        {
                            graphStatus.Blank[(graphStatus.MaxRow + j - 1) * graphStatus.Width + graphStatus.ColumnCounter]
                                = Color.green;
                        }
                    }
                    
                    // Reset so the next column starts its peaks and count from zero.
                    graphStatus.Bounds[0] = 0.0f;
                    graphStatus.Bounds[1] = 0.0f;
                    graphStatus.NumOfRead = 0;
                    graphStatus.ColumnCounter++;
                    int currWidth = AudioTexture.width;
                    int currHeight = AudioTexture.height;
                    // If the texture was resized, the old buffer no longer fits. The new status
                    // restarts at the first frame with a black buffer, and the break ends this
                    // chunk.
                    if (currWidth != graphStatus.Width || currHeight != graphStatus.Height)
                    {
                        graphStatus.Dispose();
                        graphStatus = InitGraphStatus(samplesCount, channelCount, currWidth, currHeight);
                        break;
                    }

                    isTextureDrawNeeded = true;
                }

                // When PerColumn exceeds the frames in a chunk, no column closes and no upload is
                // made.
                if (!isTextureDrawNeeded)
                    continue;
                
                AudioTexture.SetPixels(graphStatus.Blank);
                AudioTexture.Apply();
            }
            
            // Normal end: the buffer is released and the state goes back to Idle.
            graphStatus.Dispose();
            _audioClip = null;
            _resizeState = ResizeTextureStates.Idle;
        }

        /// <summary>
        /// PerColumn is frames per pixel column; for example, 441000 frames (10 s at 44.1 kHz) over a
        /// width of 100 gives 4410.
        /// </summary>
        private static GraphStatus InitGraphStatus(int samplesCount, int channelCount, int width, int height)
        {
            // Chunk length example: with stereo, 65535 / 2 * 2 gives 65534; a 1000-frame stereo
            // clip instead gives 2000.
            var graphStatus = new GraphStatus
            {
                Width = width,
                Height = height,
                Remaind = samplesCount * channelCount,
                PerColumn = Mathf.FloorToInt(samplesCount * 1f / width),
                NumOfRead = 0,
                Bounds = new float[2],
                ColumnCounter = 0,
                MaxRow = Mathf.CeilToInt(height * 0.5f),
                Blank = new Color[width * height],
                Chunk = new float[Math.Min(_MAX_CHUNK_SIZE / channelCount * channelCount, samplesCount * channelCount)]
            };

            // Start from black so unpainted rows and columns stay black.
            for (int j = 0; j < width * height; j++)
            {
                graphStatus.Blank[j] = Color.black;
            }

            return graphStatus;
        }
    }
}
