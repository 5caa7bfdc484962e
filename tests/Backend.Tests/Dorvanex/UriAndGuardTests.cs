using System;
using System.IO;
using Autodesk.Dorvanex;
using Xunit;

namespace Backend.Tests.Dorvanex
{
    public class UriAndGuardTests
    {
        [Fact]
        public void UriStringBuilderParsesAndRebuildsPathAndQuery()
        {
            // The doubled slash and the trailing slash yield no empty components, so Path is
            // "/a/b".
            var builder = new UriStringBuilder("https://example.test:8443/a//b/?x=1&y=2");

            Assert.Equal(new[] { "a", "b" }, builder.PathComponents);
            Assert.Equal("/a/b", builder.Path);
            Assert.Contains("1", builder.QueryComponents["x"]);

            builder.PathComponents.Add("c");
            builder.QueryComponents["x"].Add("3");
            // The added value is written next to the other values for its key, and keys keep their
            // order, so x=3 comes before y.
            Assert.Equal("https://example.test:8443/a/b/c?x=1&x=3&y=2", builder.ToString());

            // A port of -1 leaves the port out of the output. The query is passed with its leading
            // "?".
            var fromParts = new UriStringBuilder("http", "localhost", -1, "models/m1", "?v=2");
            Assert.Equal(new Uri("http://localhost/models/m1?v=2"), fromParts.ToUri());
            // With no path given, Path is null rather than empty.
            Assert.Null(new UriStringBuilder("http", "localhost").Path);
        }

        [Fact]
        public void QueryPairsWithoutValueOrWithEqualsInTheValueAreKept()
        {
            // A key with no "=" gets an empty value. Only the first "=" splits a pair, so "ab=="
            // stays whole.
            var query = UriStringBuilder.ParseQuery("?flag&token=ab==&x=1");

            Assert.Contains(string.Empty, query["flag"]);
            Assert.Contains("ab==", query["token"]);
            Assert.Contains("1", query["x"]);
        }

        [Fact]
        public void GuardsThrowTheDocumentedExceptions()
        {
            Assert.Throws<ArgumentNullException>(() => Guard.IsNull(null, "value"));
            Assert.Throws<ArgumentException>(() => Guard.IsNullOrWhiteSpace(" ", "value"));
            Assert.Throws<ArgumentException>(() => Guard.IsEmpty(Guid.Empty, "id"));
            Assert.Throws<ArgumentException>(() => Guard.IsEmpty(new int[0], "list"));
            Assert.Throws<ArgumentException>(() => Guard.AnyNullElements(new object[] { 1, null }, "list"));
            Assert.Throws<ArgumentException>(() => Guard.MatchesPattern("abc", "^x", "value"));
            Assert.Throws<ArgumentException>(() => Guard.DoesNotMatchPattern("abc", "b", "value"));
            Assert.ThrowsAny<ArgumentException>(() => Guard.PositiveValue(1, "n"));
            Assert.ThrowsAny<ArgumentException>(() => Guard.NonNegativeValue(0, "n"));
            // 42 is not a member of DayOfWeek.
            Assert.ThrowsAny<ArgumentException>(() => Guard.UndefinedEnum(typeof(DayOfWeek), 42, "day"));

            Guard.IsNull("x", "value");
            Guard.MatchesPattern("abc", "b", "value");
            Guard.UndefinedEnum(typeof(DayOfWeek), DayOfWeek.Monday, "day");
        }

        [Fact]
        public void ExceptionFactoriesBuildTheirTypes()
        {
            Assert.Equal("name", Exceptions.Argument("name").Message);
            // Argument uses the name as its message, while ArgumentNull puts it into ParamName.
            Assert.Equal("name", ((ArgumentNullException)Exceptions.ArgumentNull("name")).ParamName);
            Assert.IsType<ArgumentOutOfRangeException>(Exceptions.ArgumentOutOfRange("n"));
            Assert.IsType<InvalidOperationException>(Exceptions.InvalidOperation("m"));
            var missing = (FileNotFoundException)Exceptions.FileNotFound("a.txt");
            Assert.Equal("a.txt", missing.FileName);
            // The message is fixed; the path goes only into FileName.
            Assert.Equal("File missing.", missing.Message);
        }
    }
}
