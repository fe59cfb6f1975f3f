/*
 * Reads SDL's last error message as a managed string.
 */
namespace WorldCreator3.Util.Platform {
	using Veldrid.Sdl2;
	using SkiaSharp;

	public class OpenGLGraphics {
		public static unsafe string GetOpenGLError() {
			return GetString(Sdl2Native.SDL_GetError());
		}

		public static unsafe string GetString(byte* data) {
			string text;

			// A null pointer gives an empty string. Otherwise bytes up to the first zero are
			// decoded as UTF-8, so o, k, 0 gives length 2.
			if ((nint) data == 0)
				text = "";
			else {
				var i = 0;

				while (*(data + i) != 0)
					i++;

				text = StringUtilities.GetString((nint) data, i, SKTextEncoding.Utf8);
			}

			return text;
		}
	}
}
