using System;
using ZALRAZO.Core.Utils.JSON;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	public class JsonTests
	{
		[Fact]
		public void ParseThenPrettyPrintRoundTrips()
		{
			string text = "{\"name\":\"a \\\"b\\\"\\n\",\"count\":3,\"ratio\":0.5,\"ok\":true,\"list\":[1,{\"x\":\"y\"}],\"empty\":{}}";
			JSONNode node = JSON.Parse(text);
			string pretty = node.ToString(JSONFormat.prettyPrint);
			Assert.Equal("{\n    \"name\": \"a \\\"b\\\"\\n\",\n    \"count\": 3,\n    \"ratio\": 0.5,\n    \"ok\": true,\n    \"list\": [\n        1,\n        {\n            \"x\": \"y\"\n        }\n    ],\n    \"empty\": {}\n}", pretty);
			Assert.Equal(text, JSON.Parse(pretty).ToString());
			Assert.Equal("a \"b\"\n", node["name"].value);
			Assert.Equal(3, node["count"].AsInt);
			Assert.Equal("y", (string)node["list"][1]["x"]);
		}

		[Fact]
		public void MissingKeyReadsAsNullAndDefaultUntilWritten()
		{
			JSONNode node = new JSONClass();
			Assert.True(node["date"] == null);
			Assert.True(node["date"] == "");
			Assert.Null((string)node["date"]);
			Assert.Equal(-1, node["version"].GetInt(-1));
			Assert.Equal(0, node.count);

			node["author"]["name"] = "Ann";
			node["author"]["company"] = "Co";
			node["version"].AsInt = 2;
			Assert.Equal("{\"author\":{\"name\":\"Ann\",\"company\":\"Co\"},\"version\":2}", node.ToString());
		}

		[Fact]
		public void StringKeyOnArrayAppendsANewElement()
		{
			JSONNode root = new JSONClass();
			JSONNode urls = root["urls"].AsArray;
			for (int i = 0; i < 3; i++)
				urls["urlData"].AsObject["port"].AsInt = i;
			Assert.Equal(3, urls.count);
			Assert.Equal(2, urls[2]["port"].AsInt);
			Assert.True(urls[5] == null);
		}

		[Fact]
		public void MalformedTextThrows()
		{
			Assert.Throws<FormatException>(() => JSON.Parse("{\"a\":1"));
			Assert.Throws<FormatException>(() => JSON.Parse("{\"a\" 1}"));
			Assert.Throws<FormatException>(() => JSON.Parse("[1,2] x"));
			Assert.Null(JSON.Parse("  "));
		}
	}
}
