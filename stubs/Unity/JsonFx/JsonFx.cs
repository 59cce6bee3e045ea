// Stand-in for JsonFx.Json's JsonReader/JsonWriter: hands the work on to Newtonsoft.Json (public fields by name, missing members ignored).
using System;
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonReader
	{
		internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			MissingMemberHandling = MissingMemberHandling.Ignore,
			NullValueHandling = NullValueHandling.Include,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
		};

		public static T Deserialize<T>(string value)
		{
			return string.IsNullOrEmpty(value) ? default(T) : JsonConvert.DeserializeObject<T>(value, Settings);
		}

		public static object Deserialize(string value, Type type)
		{
			return string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject(value, type, Settings);
		}
	}

	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, JsonReader.Settings);
		}
	}
}
