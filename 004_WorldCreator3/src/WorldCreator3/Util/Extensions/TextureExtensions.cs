/*
 * Both methods create a texture with t's full description through Renderer.Graphics. Copy also
 * records a copy into cl, so the data arrives only when cl runs, and the caller owns the new
 * texture.
 */
using System;
using Veldrid;
using static WorldCreator3.WorldCreator;

namespace WorldCreator3.Util.Extensions
{
	public static class TextureExtensions
	{
		public static Texture Copy(this Texture t, CommandList cl)
		{
			var gd = Renderer.Graphics;
			var newTex = gd.ResourceFactory.CreateTexture(new TextureDescription(t.Width, t.Height, t.Depth, t.MipLevels, t.ArrayLayers, t.Format, t.Usage, t.Type));
			cl.CopyTexture(t, newTex);
			return newTex;
		}

		public static Texture CreateNew(this Texture t)
		{
			var gd = Renderer.Graphics;
			var newTex = gd.ResourceFactory.CreateTexture(new TextureDescription(t.Width, t.Height, t.Depth, t.MipLevels, t.ArrayLayers, t.Format, t.Usage, t.Type));
			return newTex;
		}
	}
}
