/*
 * Unit tests for configuration and update models: stepping a date by a time interval, equality
 * comparers for transport contracts and repository items, validation and SQL grouping text for
 * query models, and binary serialization and connection strings for update models. Local helper
 * functions build each test's objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Comparers;
using VALRITO.Libraries.Models.Update.Types;
using Xunit;
using Update = VALRITO.Libraries.Models.Update.Base;

namespace Backend.Tests.Model
{
    public class TimeIntervalTests
    {
        /// <summary>
        /// Every case starts from 2024-01-31. One month lands on 2024-02-29 because February has no
        /// 31st and 2024 is a leap year.
        /// </summary>
        [Theory]
        [InlineData(TimeUnit.Weeks, 2, "2024-02-14")]
        [InlineData(TimeUnit.Months, 1, "2024-02-29")] // calendar month from Jan 31
        [InlineData(TimeUnit.Years, 1, "2025-01-31")]
        public void Add_FollowsTheUnit(TimeUnit unit, int quantity, string expected)
        {
            var interval = new TimeInterval { Quantity = quantity, Unit = unit };
            Assert.Equal(DateTime.Parse(expected), interval.Add(new DateTime(2024, 1, 31)));
        }

        [Fact]
        public void ToTimeSpan_AndUnknownUnit()
        {
            // Three hours is checked within one second either way of 10800 seconds.
            Assert.InRange(new TimeInterval { Quantity = 3, Unit = TimeUnit.Hours }.ToTimeSpan().TotalSeconds, 3 * 3600 - 1, 3 * 3600 + 1);
            // An undefined unit value, 99, makes Add throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new TimeInterval { Quantity = 1, Unit = (TimeUnit)99 }.Add(DateTime.Now));
        }
    }

    public class ComparerTests
    {
        [Fact]
        public void TransportContract_EndPointsMatchOnTheirUniqueKey()
        {
            // Each contract holds one end point whose name and direction vary, while the URI stays
            // the same.
            TransportContract Contract(string name, Direction direction) => new TransportContract
            {
                Name = "TC",
                MessageTypes = new List<MessageType>(),
                EndPoints = new List<EndPoint> { new EndPoint { Name = name, URI = "file://in", DirectionId = direction } }
            };

            var comparer = new TransportContract_Data_Comparer();
            // Names that differ only in case still match, but a different direction does not.
            Assert.True(comparer.Equals(Contract("Port", Direction.Receive), Contract("PORT", Direction.Receive)));
            Assert.False(comparer.Equals(Contract("Port", Direction.Receive), Contract("Port", Direction.Send)));
        }

        [Fact]
        public void Repository_CustomFieldValuesCompareAsSets()
        {
            // Each integration has one custom field, id 7, whose values come in the given order.
            Integration Item(params string[] values) => new Integration
            {
                Name = "I",
                CustomFields = new List<CustomField> { new CustomField { CustomFieldId = 7, CustomValues = values.Select(v => new CustomValue { Value = v }).ToList() } },
                CustomMetaDatas = new List<CustomMetaData>()
            };

            var comparer = new Repository_Data_Comparer(false);
            // The same values in another order compare equal, while a changed value does not.
            Assert.True(comparer.Equals(Item("a", "b"), Item("b", "a")));
            Assert.False(comparer.Equals(Item("a", "b"), Item("a", "c")));
        }
    }

    public class QueryTests
    {
        [Fact]
        public void CustomValue_FileRequiredOnlyWhenChanged()
        {
            // With validateAllProperties set to true, every property's validation attributes are
            // checked, not only Required ones.
            bool Valid(CustomValue cv) => Validator.TryValidateObject(cv, new ValidationContext(cv), new List<ValidationResult>(), true);

            Assert.True(Valid(new CustomValue { Value = "v" }));
            // Marking the file as changed without FileBase64 fails validation, and supplying
            // FileBase64 makes it pass.
            Assert.False(Valid(new CustomValue { Value = "v", FileChanged = true }));
            Assert.True(Valid(new CustomValue { Value = "v", FileChanged = true, FileBase64 = "AA==" }));
        }

        [Fact]
        public void SearchData_OrdersByEachGroupingField()
        {
            SearchFieldConfiguration Field(int id) => new SearchFieldConfiguration { SearchField = new SearchField { SearchFieldId = id, SearchFieldDataType = new SearchFieldDataType { Name = "Text" } } };

            var search = new SearchData { GroupingFields = new List<SearchFieldConfiguration> { Field(1), Field(2) } };
            // Fields 1 and 2 each give a descending MAX over their own UDFV alias, in list order.
            // Splitting on commas and trimming makes the spacing irrelevant.
            Assert.Equal(new[] { "MAX(UDFV1.[Value]) DESC", "MAX(UDFV2.[Value]) DESC" }, search.GroupingByPart.Split(',').Select(p => p.Trim()));
        }
    }

    public class UpdateModelTests
    {
        [Fact]
        public void StringValues_SurviveBinarySerialization()
        {
            var stream = new MemoryStream();
            // Each string becomes its update type through an explicit conversion before
            // serialization.
            new BinaryFormatter().Serialize(stream, new object[] { (Update.Environment)"Test", (Update.Password)"secret", (Update.ServerInstance)@"sql01\prod" });
            stream.Position = 0;

            var values = (object[])new BinaryFormatter().Deserialize(stream);

            // ToString on each deserialized value gives back the original string.
            Assert.Equal(new[] { "Test", "secret", @"sql01\prod" }, values.Select(v => v.ToString()));
        }

        [Fact]
        public void Database_ValidatesTheServerCertificateByDefault()
        {
            // The connection string built with false does not contain TrustServerCertificate.
            Assert.DoesNotContain("TrustServerCertificate", new Database { Server = "sql01", Name = "Gallerel" }.GetConnectionString(false));
        }
    }
}
