/*
 * Tests the natural-order string comparison in UIServices. It sorts runs of digits by their length
 * and then by their text, ignores case by default, and puts empty or null strings after all
 * others.
 */
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.UI;
using Xunit;

namespace WpfTreeView.Tests
{
    public class UIServicesTests
    {
        [Fact]
        public void NaturalOrderSorterSortsDigitRunsByValueAndEmptiesLast()
        {
            var items = new List<string> { "Item10", "item9", "", "abc" };

            items.Sort(UIServices.NaturalOrderSorter);

            // "item9" comes before "Item10" because case is ignored and the one-digit run 9 is
            // shorter than the two-digit run 10.
            Assert.Equal(new[] { "abc", "item9", "Item10", "" }, items);
        }

        [Fact]
        public void EmptyOrNullSortsAfterNonEmptyAndTwoOfThemAreEqual()
        {
            Assert.Equal(1, UIServices.NaturalOrderSort("", "a"));
            Assert.Equal(-1, UIServices.NaturalOrderSort("a", null));
            Assert.Equal(0, UIServices.NaturalOrderSort(null, ""));
        }

        [Fact]
        public void CaseSensitiveComparesByCharacterCode()
        {
            Assert.Equal(0, UIServices.NaturalOrderSort("File", "file"));
            // With false as the third argument, case counts and 'F' (70) sorts before 'f' (102).
            Assert.True(UIServices.NaturalOrderSort("File", "file", false) < 0);
        }

        [Fact]
        public void DigitRunsCompareByLengthThenByText()
        {
            // "007" has three digits and "10" has two, so the longer run sorts later even though
            // its value is smaller.
            Assert.True(UIServices.NaturalOrderSort("a007", "a10") > 0);
            Assert.True(UIServices.NaturalOrderSort("a12", "a13") < 0);
            Assert.True(UIServices.NaturalOrderSort("a1b", "a1c") < 0);
        }

        [Fact]
        public void ShorterOfOtherwiseEqualStringsComesFirst()
        {
            Assert.True(UIServices.NaturalOrderSort("abc", "abcd") < 0);
            Assert.True(UIServices.NaturalOrderSort("abcd", "abc") > 0);
        }

        [Fact]
        public void ReverseSorterReversesWithEmptiesFirst()
        {
            var items = new[] { "b", "", "a2", "a10" }.OrderBy(s => s, UIServices.ReverseNaturalOrderSorter);

            // The order is fully reversed: the empty string comes first, and "a10" comes before
            // "a2".
            Assert.Equal(new[] { "", "b", "a10", "a2" }, items);
        }

        [Fact]
        public void ObjectOverloadComparesToString()
        {
            // 9 and 10 become "9" and "10", and the one-digit run sorts first.
            Assert.True(UIServices.NaturalOrderSort((object)9, (object)10) < 0);
            Assert.Equal(1, UIServices.NaturalOrderSort(null, (object)"x"));
        }
    }
}
