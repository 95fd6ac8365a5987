/*
 * Checks that QProperties keeps names in the order they were added, that lookups are
 * case-sensitive, and that ClearValues empties the values but keeps the names.
 */
using Xunit;

namespace AlbeTec.Tests
{
    public class QPropertiesTests
    {
        [Fact]
        public void KeepsTheOrderOfAdding_AndFindsByName()
        {
            var props = new QProperties();
            props.Add("File Name", "a.txt");
            props.AddInt64("Size", 12345678901L);
            props.AddInt("Count", 3);
            // Size already exists, so its value is replaced in place. Extra is new, so it is
            // appended and the count becomes 4.
            props.SetAt("Size", 5L);
            props.SetAt("Extra", "x");

            Assert.Equal(4, props.Count);
            Assert.Equal(new[] { "File Name", "Size", "Count", "Extra" },
                new[] { props.get_NameAt(0), props.get_NameAt(1), props.get_NameAt(2), props.get_NameAt(3) });
            Assert.Equal("5", props.get_Value("Size"));
            Assert.True(props.Exists("Count"));
            Assert.False(props.Exists("count"));

            props.ClearValues();
            Assert.Equal(4, props.Count);
            Assert.Equal("", props.get_ValueAt(0));
        }
    }
}
