/*
 * Resamples a texture's pixels bilinearly to a new size and writes them back into the same
 * texture.
 */
using System;
using UnityEngine;

namespace IXNOTOR
{
	/// <summary>
	/// Resizes a texture in place, each new pixel mixed from the four nearest old ones.
	/// </summary>
	public static class CTextureScale
	{
		public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
		{
			Color[] src = tex.GetPixels();
			int w = tex.width, h = tex.height;
			Color[] dst = new Color[newWidth * newHeight];
			// Corners map to corners: 4 pixels scaled to 7 gives rx = 3/6 = 0.5, so x = 6 samples
			// 3.0; a target size of 1 samples only column 0.
			float rx = newWidth > 1 ? (w - 1f) / (newWidth - 1) : 0f;
			float ry = newHeight > 1 ? (h - 1f) / (newHeight - 1) : 0f;
			for (int y = 0; y < newHeight; y++)
			{
				// y1 is clamped so the last row blends with itself instead of reading past the
				// image.
				int y0 = (int)(y * ry), y1 = Math.Min(y0 + 1, h - 1);
				float ty = y * ry - y0;
				for (int x = 0; x < newWidth; x++)
				{
					int x0 = (int)(x * rx), x1 = Math.Min(x0 + 1, w - 1);
					float tx = x * rx - x0;
					Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], tx);
					Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], tx);
					dst[y * newWidth + x] = Color.Lerp(bottom, top, ty);
				}
			}
			tex.Resize(newWidth, newHeight);
			tex.SetPixels(dst);
			tex.Apply();
		}
	}
}
