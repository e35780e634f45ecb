/*
 * Writes a small graph of GuineaPig objects with Serializer and reads it back for each savegame
 * extension. It checks that the values come back and that shared and cyclic references return as
 * the same instances. All three extensions run through the same write-then-read path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base.Core;
using Base.Serialization.General;
using Base.Serialization.Tests;
using Base.Utils;
using Xunit;

namespace Tests.Base
{
    [Collection("EngineLoop")]
    public class SerializationTests
    {
        /// <summary>
        /// Write and Read are coroutines run to the end by Timing.RunUntilComplete, each given a
        /// TimeSlice(10f); they hand back their results through ByRef holders, which are read only
        /// after completion.
        /// </summary>
        private static List<object> RoundTrip(string extension, params object[] objects) {
            var serializer = new Serializer(null);
            var data = new ByRef<byte[]>(null);
            Timing.RunUntilComplete(serializer.Write(objects, extension, data, new TimeSlice(10f)));
            // Write must have produced bytes before the read is tried.
            Assert.NotNull(data.Value);
            var read = new ByRef<IEnumerable<object>>(null);
            Timing.RunUntilComplete(serializer.Read(read, new TimeSlice(10f), extension, data.Value));
            return read.Value.ToList();
        }

        [Theory]
        [InlineData(".sav")]
        [InlineData(".j")]
        [InlineData(".zj")]
        public void SavegameObjectsComeBackWithValuesAndSharedReferences(string extension) {
            var pig = new GuineaPig { Junior = new Piglet { J = 6 }, Breed = Breed.BulgarianWhite };
            pig.List.AddRange(new[] { 3, 1, 4 });
            pig.Dict = new Dictionary<string, string> { { "1", "One" }, { "2", "Two" } };
            pig.Other = new GuineaPig { Name = null, Field = 77, ChProp = 'O', Long = long.MinValue };
            // This closes a cycle pig → Other → pig, and pig.Other is also passed as a second root
            // object.
            pig.Other.Other = pig;

            var read = RoundTrip(extension, pig, pig.Other);

            Assert.Equal(2, read.Count);
            var readPig = Assert.IsType<GuineaPig>(read[0]);
            // The second root and readPig.Other must be one instance, not two copies made by
            // reading the same object twice.
            Assert.Same(read[1], readPig.Other);
            Assert.Same(readPig, readPig.Other.Other);
            Assert.Null(readPig.Other.Name);
            Assert.Equal(77, readPig.Other.Field);
            Assert.Equal('O', readPig.Other.ChProp);
            Assert.Equal(long.MinValue, readPig.Other.Long);
            // Float, Double and ULong keep their default values and are only compared with the
            // originals.
            Assert.Equal(pig.Float, readPig.Float);
            Assert.Equal(pig.Double, readPig.Double);
            Assert.Equal(pig.ULong, readPig.ULong);
            Assert.Equal(Breed.BulgarianWhite, readPig.Breed);
            Assert.Equal(6, readPig.Junior.J);
            Assert.Equal(new[] { 3, 1, 4 }, readPig.List);
            // An empty list reads back empty and a dict that was never set reads back null, so the
            // two cases stay distinct.
            Assert.Empty(readPig.Other.List);
            Assert.Equal(pig.Dict, readPig.Dict);
            Assert.Null(readPig.Other.Dict);
        }
    }
}
