/*
 * Unit tests for generic model helpers: merging an artifact into a JSON array string and reading
 * it back, time-of-day intervals and date ranges, an API collection with no items, a colour
 * palette and an auto-fields container. Each test builds its input inline and shares no state with
 * the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Models.Generic.Artifacts.Extensions;
using Newtonsoft.Json;
using VALRITO.Models.Generic.Api.Collection_Json;
using VALRITO.Models.Generic.Base.Time;
using VALRITO.Models.Generic.Metrics.Colors;
using Xunit;

namespace Backend.Tests.Core.Generic
{
    public class ArtifactJsonTests
    {
        [Fact]
        public void SetThenGet_ReplacesSameNameIgnoringCase_AndWritesPlainStrings()
        {
            // Starting from an empty JSON array, the first call adds one artifact. The second
            // call's name differs only in case, and it takes the first one's place, as the
            // single-element array below shows.
            var json = "[]".SetArtifactToJsonString(new Artifact { Name = "LoggingService", Uri = "http://127.0.0.1:8080/old", XApiKey = "k1" });
            json = json.SetArtifactToJsonString(new Artifact { Name = "loggingservice", Uri = "http://127.0.0.1:8080/new", XApiKey = "k2" });

            Assert.Equal("[{\"Name\":\"loggingservice\",\"Uri\":\"http://127.0.0.1:8080/new\",\"XApiKey\":\"k2\"}]", json);
            var artifact = json.GetArtifactFromJsonString("loggingservice");
            Assert.Equal("k2", (string)artifact.XApiKey);
            // Lookup by name is case-sensitive: the first artifact's casing now finds nothing and
            // gives null.
            Assert.Null(json.GetArtifactFromJsonString("LoggingService"));
        }
    }

    public class TimeRangeTests
    {
        [Fact]
        public void Interval_WrapsPastMidnight()
        {
            // A start of 22:00 after an end of 02:00 makes the interval run across midnight, and
            // 02:00 itself counts as inside.
            var night = new Interval(TimeSpan.FromHours(22), TimeSpan.FromHours(2));

            Assert.True(night.Includes(new TimeSpan(23, 30, 0)));
            Assert.True(night.Includes(TimeSpan.FromHours(1)));
            Assert.True(night.Includes(TimeSpan.FromHours(2)));
            Assert.False(night.Includes(TimeSpan.FromHours(12)));
            // 01:00 to 03:00 is refused because it runs one hour past the 02:00 end.
            Assert.False(night.Includes(new Interval(TimeSpan.FromHours(1), TimeSpan.FromHours(3))));
            // From 10:00 the next 09:00 start is on the following day, 23 hours later. From 08:00
            // it is 1 hour away.
            Assert.Equal(TimeSpan.FromHours(23), new Interval(TimeSpan.FromHours(9), TimeSpan.FromHours(17)).NextStart(TimeSpan.FromHours(10)));
            Assert.Equal(TimeSpan.FromHours(1), new Interval(TimeSpan.FromHours(9), TimeSpan.FromHours(17)).NextStart(TimeSpan.FromHours(8)));
        }

        [Fact]
        public void DateTimeRange_IncludesBothEnds()
        {
            var day = new DateTimeRange(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2));

            // Both ends are inclusive, but one second past the end is outside.
            Assert.True(day.Includes(new DateTime(2024, 1, 2)));
            Assert.False(day.Includes(new DateTime(2024, 1, 2, 0, 0, 1)));
            Assert.True(day.Includes(new DateTimeRange(new DateTime(2024, 1, 1, 6, 0, 0), new DateTime(2024, 1, 1, 18, 0, 0))));
            // A range that begins before the start is not included, even though it ends inside.
            Assert.False(day.Includes(new DateTimeRange(new DateTime(2023, 12, 31), new DateTime(2024, 1, 1, 18, 0, 0))));
        }
    }

    public class ApiCollectionTests
    {
        [Fact]
        public void ToObject_ListFromCollectionWithoutItems_IsEmpty()
        {
            var answer = JsonConvert.DeserializeObject<ApiCollection>("{\"Collection\":{\"Version\":\"1.0\",\"Href\":\"http://127.0.0.1:5081/api/actions\"}}");

            // The collection has Version and Href but no Items, and ToObject still gives an empty
            // list.
            Assert.Empty(answer.ToObject<List<string>>());
        }
    }

    public class ColorPalletTests
    {
        [Fact]
        public void GetNext_OneColourList_RepeatsIt()
        {
            // The palette gets a list of just one colour, and two calls to GetNext return the same
            // string, so the single entry repeats.
            var pallet = new ColorPallet(GallerelColor.Gallerel_Primary);
            pallet.SetColors(new List<GallerelColor> { GallerelColor.Gallerel_Danger });

            Assert.Equal("rgba(225,80,70,1)", pallet.GetNext());
            Assert.Equal("rgba(225,80,70,1)", pallet.GetNext());
        }
    }

    public class AutoFieldsTests
    {
        [Fact]
        public void AddSchema_OnANewContainer_AddsIt()
        {
            var container = new VALRITO.Models.Generic.AutoFields.AutoFieldsContainer();

            container.AddSchema(new VALRITO.Models.Generic.AutoFields.Schemas.SchemaInput("Host", VALRITO.Models.Generic.AutoFields.Types.FieldType.text, "Host", "Server name"));

            Assert.Single(container.schema);
        }
    }
}
