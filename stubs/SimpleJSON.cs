// Stand-in for the SimpleJSON library, which NuGet does not serve: not the real one. Only what UIc
// reads, handing on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON {
	public class JSONNode {
		readonly JsonElement? e;

		public JSONNode(JsonElement? e) { this.e = e; }

		// A key that is not there gives an empty node.
		public JSONNode this[string key] =>
			new JSONNode(e?.ValueKind == JsonValueKind.Object && e.Value.TryGetProperty(key, out var v) ? v : null);

		public string Value => e == null ? "" : e.Value.ValueKind switch {
			JsonValueKind.String => e.Value.GetString(),
			JsonValueKind.Null => "null",
			_ => e.Value.GetRawText()
		};

		public int AsInt => int.TryParse(Value, out var i) ? i : 0;
	}

	public static class JSON {
		public static JSONNode Parse(string text) => new JSONNode(JsonDocument.Parse(text).RootElement);
	}
}
