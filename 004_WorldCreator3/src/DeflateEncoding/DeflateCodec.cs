/*
 * Converts byte arrays to and from raw Deflate data, with optional Base64 text wrapping.
 * DecompressFromBase64 returns null for a null input.
 */
namespace DeflateEncoding {
	using System.IO.Compression;

	internal class DeflateCodec {
		public static string CompressToBase64(byte[] data) => System.Convert.ToBase64String(Compress(data));

		public static byte[] DecompressFromBase64(string base64) => (object) base64 == null ? null : Decompress(System.Convert.FromBase64String(base64));

		public static byte[] Compress(byte[] data) {
			using (var ms = new System.IO.MemoryStream(data)) {
				using (var msOut = new System.IO.MemoryStream()) {
					// leaveOpen is true so msOut stays usable after the DeflateStream is disposed.
					// That disposal writes the final block before ToArray copies the bytes.
					using (var def = new DeflateStream(msOut, CompressionLevel.Optimal, true)) {
						ms.CopyTo(def);
						def.Flush();
					}
					return msOut.ToArray();
				}
			}
		}

		public static byte[] Decompress(byte[] data) {
			using (var ms = new System.IO.MemoryStream(data)) {
				using (var msOut = new System.IO.MemoryStream()) {
					using (var def = new DeflateStream(ms, CompressionMode.Decompress)) {
						def.CopyTo(msOut);
						def.Flush();
						return msOut.ToArray();
					}
				}
			}
		}
	}
}
