/*
 * Writes sections through a JsonWriteStream and parses the text back with Parser, checking that
 * keys keep the order they were written in and how special values are stored. Values that JSON
 * numbers can't hold exactly, long.MaxValue and NaN, come back as objects under "_@long" or
 * "_@number" that hold a string. A second test passes in malformed text and expects
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Base.Serialization.Json;
using Base.Serialization.Streams;
using Xunit;

namespace Tests.Base
{
    public class JsonTests
    {
        [Fact]
        public void WrittenSectionsParseBackInOrderWithWrappedNumbers() {
            var output = new MemoryStream();
            WriteStream stream = new JsonWriteStream();
            Assert.True(stream.Open(output, false));
            stream.OpenSection(true);
            stream.WriteKey(SerializationID.GetID("Name"));
            // The quotes, newline and tab must be escaped on write for the string to parse back
            // unchanged.
            stream.Write("say \"hi\"\n\tbye");
            stream.WriteKey(SerializationID.GetID("Big"));
            stream.Write(long.MaxValue);
            stream.WriteKey(SerializationID.GetID("Ratio"));
            stream.Write(double.NaN);
            stream.WriteKey(SerializationID.GetID("List"));
            stream.OpenSection(false);
            stream.Write(-1.5);
            stream.Write(true);
            stream.WriteEmpty();
            stream.CloseSection();
            stream.CloseSection();
            stream.Dispose();

            // The outer section was opened with true and parses back as a dictionary; the inner
            // one, opened with false, parses back as a List.
            var root = (IDictionary<string, object>)Parser.ParseJsonString(Encoding.UTF8.GetString(output.ToArray()));

            Assert.Equal(new[] { "Name", "Big", "Ratio", "List" }, root.Keys.ToArray());
            Assert.Equal("say \"hi\"\n\tbye", root["Name"]);
            Assert.Equal(long.MaxValue.ToString(), ((IDictionary<string, object>)root["Big"])["_@long"]);
            Assert.Equal("NaN", ((IDictionary<string, object>)root["Ratio"])["_@number"]);
            // WriteEmpty comes back as null in the list.
            Assert.Equal(new object[] { -1.5, true, null }, (List<object>)root["List"]);
        }

        [Theory]
        [InlineData("{\"a\": 1")]
        [InlineData("[1, 2] 3")]
        [InlineData("{\"a\" 1}")]
        [InlineData("\"open")]
        public void MalformedTextIsRejected(string json) {
            Assert.Throws<ArgumentException>(() => Parser.ParseJsonString(json));
        }
    }
}
