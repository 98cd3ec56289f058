/*
 * Draws a waveform picture of an AudioClip. The samples are split into one bucket per texture
 * column, and each bucket keeps its strongest sample. Each column then gets a green vertical bar
 * centred on the middle row, scaled so that the strongest sample overall reaches half the height.
 */
using UnityEngine;

namespace FastVSL.UI
{
	public static class AudioGraphGenerator
	{
		/// <summary>
		/// Генерирует картинку звуковой дорожки на основе переданных данных.
		/// </summary>
		/// <param name="audio">Звуковая дорожка.</param>
		/// <param name="textureWidth">Ширина итоговой текстуры в пикселях.</param>
		/// <param name="textureHeight">Высота итоговой текстуры в пикселях.</param>
		/// <returns>Сгенерированная на основе аудио-ресурса текстура 2D.</returns>
		public static Texture2D GenerateAudioGraph(AudioClip audio, int textureWidth = 10000, int textureHeight = 50)
		{
			// For example, 44100 samples over 10000 columns gives buckets of 5, so only columns 0
			// to 8820 receive data and the rest stay at 0.
			var partSize = Mathf.CeilToInt(audio.samples * 1f / textureWidth);
			var samples = new float[audio.samples * audio.channels];
			audio.GetData(samples, 0);

			var partMaxVal = new float[textureWidth];
			for (var i = 0; i < textureWidth; i++)
				partMaxVal[i] = 0;

			for (var i = 0; i < audio.samples; i++)
			{
				var wavei = i / partSize;
				// Samples are interleaved by channel, so this reads the first channel only.
				var idx = audio.channels * i;
				partMaxVal[wavei] = Mathf.Abs(samples[idx]) > Mathf.Abs(partMaxVal[wavei])
					? samples[idx]
					: partMaxVal[wavei];
			}

			float lowestVal = float.MaxValue, highestVal = float.MinValue;
			for (var i = 0; i < textureWidth; i++)
			{
				lowestVal = Mathf.Min(lowestVal, partMaxVal[i]);
				highestVal = Mathf.Max(highestVal, partMaxVal[i]);
			}
			var maxVal = Mathf.Max(Mathf.Abs(lowestVal), Mathf.Abs(highestVal));
			var half = textureHeight / 2;
			// Zero for a silent clip, which avoids a division by zero and draws every column as
			// the centre line.
			var totalHeightScale = maxVal > 0 ? half * 1f / maxVal : 0f;
			var audioTexture = new Texture2D(textureWidth, textureHeight);
			// Default Color is transparent, so pixels outside the bars stay see-through.
			var emptyColors = new Color[textureWidth * textureHeight];
			audioTexture.SetPixels(emptyColors, 0);
			for (var i = 0; i < textureWidth; i++)
			{
				// For example, height 50 (half 25) and a scaled value of 10 give barHeight 15 and
				// hd 10, so rows 15 to 35 are filled. A negative value yields the same span.
				var barHeight = Mathf.RoundToInt(half - partMaxVal[i] * totalHeightScale);

				var hd = Mathf.Abs(half - barHeight);
				var minBarIdx = barHeight >= half ? half - hd : barHeight;
				var maxBarIdx = barHeight >= half ? barHeight : minBarIdx + 2 * hd;
				for (var j = minBarIdx; j <= maxBarIdx; j++)
				{
					audioTexture.SetPixel(i, j, Color.green);
				}
			}
			audioTexture.Apply();
			return audioTexture;
		}
	}
}
