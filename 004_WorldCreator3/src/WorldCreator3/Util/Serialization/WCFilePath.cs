/*
 * Holds one settable file path string and has no other behaviour.
 */
namespace WorldCreator3.Util.Serialization {
	using Newtonsoft.Json;

	public class WCFilePath {
		public string Path { get; set; }
	}
}
