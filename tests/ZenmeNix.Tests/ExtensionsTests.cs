/*
 * Tests the extension helpers: decimal parsing with a comma, integer parsing of text, booleans and
 * hex, hex-to-decimal text, column name and index conversion, exception text, and the process
 * session id.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Xunit;

namespace ZenmeNix.Tests;

public class ExtensionsTests
{
    [Theory]
    [InlineData("1,5", 1.5)]
    [InlineData("1,234.5", 0)]
    [InlineData(null, 0)]
    public void ToDoubleTakesACommaForTheDecimalPoint(string value, double expected)
    {
        Assert.Equal(expected, Extensions.ToDouble(value));
    }

    [Theory]
    [InlineData(" 12 ", 12)]
    [InlineData("TRUE", 1)]
    [InlineData("false", 0)]
    [InlineData("0x1F", 31)]
    [InlineData("0xZZ", -1)]
    [InlineData("abc", -1)]
    [InlineData(null, -1)]
    public void ToInt32ReadsNumbersBooleansAndHex(string value, int expected)
    {
        Assert.Equal(expected, value.ToInt32());
        // The object overload must give the same result as the string overload.
        Assert.Equal(expected, Extensions.ToInt32((object)value));
    }

    [Fact]
    public void HexToDecConvertsOnlyPrefixedHex()
    {
        // Input is trimmed, and only a "0x" prefix is converted: " 0xff " gives "255", " 12 "
        // gives "12", and "abc" comes back upper-cased as "ABC".
        Assert.Equal(("255", "12", "ABC"), (Extensions.HexToDec(" 0xff "), Extensions.HexToDec(" 12 "), Extensions.HexToDec("abc")));
    }

    [Fact]
    public void ColumnNamesAreZeroBasedAndIndexesOneBased()
    {
        // Zero-based names: 25 is Z, 26 is AA, 701 is ZZ (26+676−1) and 702 is AAA. "BD" is 2×26+4
        // = 56, counted from 1.
        Assert.Equal(new[] { "A", "Z", "AA", "ZZ", "AAA" }, new[] { 0, 25, 26, 701, 702 }.Select(index => index.ToColumnName()));
        Assert.Equal(56, "BD".ToColumnIndex());
        // Names and indexes must round-trip for every column from 0 to 19999.
        Assert.All(Enumerable.Range(0, 20000), index => Assert.Equal(index + 1, index.ToColumnName().ToColumnIndex()));
    }

    [Fact]
    public void ExceptionTextJoinsInnerMessageAndStackTrace()
    {
        // With no inner exception, the text is the message alone.
        Assert.Equal("plain", new Exception("plain", null).toString());
        try
        {
            throw new InvalidOperationException("outer", new Exception("inner"));
        }
        catch (Exception exception)
        {
            // The outer message, then the inner one, then the stack trace, joined with " : ".
            Assert.StartsWith("outer : inner : ", exception.toString());
            Assert.Contains(nameof(ExceptionTextJoinsInnerMessageAndStackTrace), exception.toString());
        }
    }

    [Fact]
    public void ProcessSessionIdIsTheSumOfTheOwnersName()
    {
        // The id is the sum of the byte values of the user name's characters.
        Assert.Equal(Environment.UserName.Sum(character => (byte)character), Process.GetCurrentProcess().GetProcSID());
    }
}
