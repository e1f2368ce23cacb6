// Stand-in for the studio's JSON library (AlreNor.Libs.JSON), handing on to Newtonsoft's JToken.
using Newtonsoft.Json.Linq;

namespace AlreNor.Libs.JSON
{
	public class JSONNode
	{
		internal JToken token;

		public JSONNode(JToken token) { this.token = token ?? JValue.CreateNull(); }

		public JSONNode this[string key]
		{
			get { var t = token is JObject ? token[key] : null; return t == null ? null : new JSONNode(t); }
			set { token[key] = value == null ? JValue.CreateNull() : value.token; }
		}

		public bool Has(string key) { return token is JObject && ((JObject)token).ContainsKey(key); }

		public void Remove(string key) { if (token is JObject) ((JObject)token).Remove(key); }

		public int AsInt { get { int i; return token.Type == JTokenType.Integer || token.Type == JTokenType.Float ? (int)token : int.TryParse((string)token, out i) ? i : 0; } }

		public bool AsBool { get { bool b; return token.Type == JTokenType.Boolean ? (bool)token : bool.TryParse((string)token, out b) && b; } }

		public string AsString { get { return token.Type == JTokenType.Null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(); } }

		public override string ToString() { return token.ToString(); }

		public static implicit operator JSONNode(int i) { return new JSONNode(new JValue(i)); }
		public static implicit operator JSONNode(bool b) { return new JSONNode(new JValue(b)); }
		public static implicit operator JSONNode(string s) { return new JSONNode(new JValue(s)); }
		public static implicit operator int(JSONNode n) { return n == null ? 0 : n.AsInt; }
		public static implicit operator string(JSONNode n) { return n == null ? null : n.AsString; }

		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, null)) return b == null;
			if (b == null) return false;
			var other = b as JSONNode;
			return JToken.DeepEquals(a.token, other != null ? other.token : new JValue(b));
		}

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }

		public override bool Equals(object o) { return this == o; }

		public override int GetHashCode() { return token.ToString().GetHashCode(); }
	}

	public class JSONObject : JSONNode
	{
		public JSONObject() : base(new JObject()) { }

		public JSONObject(JObject o) : base(o) { }
	}

	public class JSONString : JSONNode
	{
		public JSONString(string s) : base(new JValue(s)) { }
	}
}
