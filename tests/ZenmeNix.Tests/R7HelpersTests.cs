using Jint;
using Xunit;

namespace ZenmeNix.Tests;

public class R7HelpersTests
{
    [Theory]
    [InlineData("", "B2:AB12")]
    [InlineData("C3:*10", "C3:AB10")]
    [InlineData("C3:AA*", "C3:AA12")]
    public void RangeScriptEndsAtTheLastUsedCell(string range, string expected)
    {
        // The office host's sheet, whose used range is B2:AB12: 27 columns and 11 rows from
        // column 2, row 2.
        var engine = new Engine().Execute("var sheet = { GetUsedRange: function () { return { Col: 2, Row: 2, Cols: { Count: 27 }, Rows: { Count: 11 } }; } };");

        engine.Execute(R7Helpers.CalculateRange(range));

        Assert.Equal(expected, engine.Evaluate("range").AsString());
    }
}
