// Replacement for the SmartFoxServer 2X client's data classes: SFSObject holds typed values and travels as JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities.Variables
{
	// The tag that travels with each value, so that a Get of another type fails as it does on the server's data.
	public enum VariableType { BOOL, INT, FLOAT, UTF_STRING }
}

namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
		void PutUtfString(string key, string value);
		void PutInt(string key, int value);
		void PutBool(string key, bool value);
		void PutFloat(string key, float value);
		string GetUtfString(string key);
		int GetInt(string key);
		bool GetBool(string key);
		float GetFloat(string key);
		bool ContainsKey(string key);
		string GetDump(bool format = true);
		JsonObject ToJson();
	}

	/// <summary>
	/// This stub holds only four value types; the SmartFoxServer client's SFSObject also holds
	/// longs, doubles, arrays and nested objects.
	/// </summary>
	public class SFSObject : ISFSObject
	{
		readonly Dictionary<string, (VariableType type, object value)> data = new Dictionary<string, (VariableType, object)>();

		public void PutUtfString(string key, string value) { data[key] = (VariableType.UTF_STRING, value); }
		public void PutInt(string key, int value) { data[key] = (VariableType.INT, value); }
		public void PutBool(string key, bool value) { data[key] = (VariableType.BOOL, value); }
		public void PutFloat(string key, float value) { data[key] = (VariableType.FLOAT, value); }

		T Get<T>(string key, VariableType type)
		{
			if (!data.TryGetValue(key, out var v)) return default(T);
			if (v.type != type) throw new InvalidCastException(key + " holds a " + v.type + ", not a " + type);
			return (T)v.value;
		}

		public string GetUtfString(string key) { return Get<string>(key, VariableType.UTF_STRING); }
		public int GetInt(string key) { return Get<int>(key, VariableType.INT); }
		public bool GetBool(string key) { return Get<bool>(key, VariableType.BOOL); }
		public float GetFloat(string key) { return Get<float>(key, VariableType.FLOAT); }
		public bool ContainsKey(string key) { return data.ContainsKey(key); }

		public string GetDump(bool format = true)
		{
			return string.Join(format ? "\n" : "; ", data.Select(d => "(" + d.Value.type + ") " + d.Key + ": " + d.Value.value));
		}

		// {"key": ["TYPE", value], ...}
		public JsonObject ToJson()
		{
			var o = new JsonObject();
			foreach (var d in data) o[d.Key] = new JsonArray(d.Value.type.ToString(), JsonValue.Create(d.Value.value));
			return o;
		}

		public static SFSObject FromJson(JsonObject json)
		{
			var o = new SFSObject();
			foreach (var p in json)
			{
				VariableType t = Enum.Parse<VariableType>((string)p.Value[0]);
				JsonNode v = p.Value[1];
				o.data[p.Key] = (t, t == VariableType.BOOL ? v.GetValue<bool>() : t == VariableType.INT ? v.GetValue<int>() : t == VariableType.FLOAT ? v.GetValue<float>() : (object)v.GetValue<string>());
			}
			return o;
		}
	}
}
