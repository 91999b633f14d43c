/*
 * Feeds VariableReader small CSV files written to the temp folder and checks the variables and
 * provider types it builds. Row fills only the columns the reader looks at, so each test row reads
 * as type code, name, bounds and structure type. The last tests check the direct-child test for
 * dotted names and the quoting rules of CsvFileReader.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanbeNo;
using TagSourceLibrary;
using TagSourceLibrary.Data;
using Xunit;

public class VariableReaderTests
{
    static VariableReader NewReader()
    {
        // A tag prefix and an empty structure dictionary are all these tests need from the
        // constructor.
        return new VariableReader("PLC1", new Dictionary<string, Structure>());
    }

    static string WriteCsv(params string[] rows)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, rows);
        return path;
    }

    // A row with the type code, the name, the array bounds (columns 8 and 9) and the structure type (column 17).
    static string Row(string type, string name, string high1 = "", string high2 = "", string structType = "")
    {
        // Eighteen fields, so the bounds land at indexes 8 and 9 and the structure type at index
        // 17.
        return string.Join(",", new[] { type, name, "", "", "", "", "", "", high1, high2, "", "", "", "", "", "", "", structType });
    }

    static string Members(DataType type)
    {
        // Renders members as name:type with dimensions, for example "History:Integer[3,2]", so one
        // string compares a whole structure.
        return string.Join(" ", type.Members.Select(m => m.Name + ":" + m.Type.Name
            + (m.Dimensions == null ? "" : "[" + string.Join(",", m.Dimensions) + "]")));
    }

    [Fact]
    public void ReadsScalarsStructuresAndArrays()
    {
        var reader = NewReader();
        // The comment line and the empty line come before any tag, and the test expects neither to
        // become a variable.
        var variables = reader.ReadCSVFile(WriteCsv(
            "## exported tags",
            "",
            Row("S16-W", "Speed"),
            Row("XYZ-Q", "Odd"),
            Row("USTRUC-S", "Motor", structType: "MotorType"),
            Row("C-B", "Motor.Run"),
            Row("AR1S16-W", "Motor.History()", "2", "1"),
            Row("S16-W", "Motor.History(1)(1)"),
            Row("S16-W", "Motor.History(2)(1)"),
            Row("USTRUC-S", "Motor.Position", structType: "PositionType"),
            Row("F32-R", "Motor.Position.X"),
            Row("F32-R", "Motor.Position.Y"),
            Row("AR1USTRUC-S", "Motor.Axes()", "1", structType: "AxisType"),
            Row("USTRUC-S", "Motor.Axes(0)", structType: "AxisType"),
            Row("USTRUC-S", "Motor.Axes(1)", structType: "AxisType"),
            Row("STR-S", "Motor.Axes.Name"),
            Row("AR1USTRUC-S", "Axis()", "1", structType: "AxisType"),
            Row("USTRUC-S", "Axis(0)", structType: "AxisType"),
            Row("USTRUC-S", "Axis(1)", structType: "AxisType"),
            Row("STR-S", "Axis.Name"),
            Row("AR2C-B", "Flags()", "1", "1")));

        // Only top-level names become variables, in file order; dotted rows and element rows such
        // as Motor.History(1)(1) feed structure members instead, and an unknown type code still
        // yields a variable.
        Assert.Equal(new[] { "Speed", "Odd", "Motor", "Axis", "Flags" }, variables.Keys);
        Assert.Equal(TagType.Int, variables["Speed"].DataType.Type);
        Assert.Null(variables["Speed"].Dimensions);
        Assert.Equal(TagType.Unsupported, variables["Odd"].DataType.Type);
        Assert.Equal("MotorType", variables["Motor"].DataType.Name);
        Assert.Equal(TagType.Struct, variables["Motor"].DataType.Type);
        // Axis() with upper bound 1 holds elements 0 and 1, so Dimensions is [2]: a bound of n
        // gives n+1.
        Assert.Equal(new[] { 2 }, variables["Axis"].Dimensions);
        Assert.Equal(TagType.Bool, variables["Flags"].DataType.Type);

        var types = reader.GetProviderTypes();
        // Base types come first, then PositionType, AxisType and MotorType: the outer structure
        // after the ones nested in it.
        Assert.Equal(new[] { "Boolean", "Integer", "Real", "String", "Unsupported", "PositionType", "AxisType", "MotorType" }, types.Keys);
        // History's bounds 2 and 1 become [3,2], and Axes' bound 1 becomes [2]; the element rows
        // Axes(0) and Axes(1) add no members of their own.
        Assert.Equal("Run:Boolean History:Integer[3,2] Position:PositionType Axes:AxisType[2]", Members(types["MotorType"]));
        Assert.Equal("X:Real Y:Real", Members(types["PositionType"]));
        Assert.Equal("Name:String", Members(types["AxisType"]));
    }

    [Fact]
    public void FileEndingInsideANestedStructureAddsNoVariableForIt()
    {
        // Motor.Position is still open when the file ends, and the expected keys show only Motor.
        var variables = NewReader().ReadCSVFile(WriteCsv(
            Row("USTRUC-S", "Motor", structType: "MotorType"),
            Row("USTRUC-S", "Motor.Position", structType: "PositionType"),
            Row("F32-R", "Motor.Position.X")));

        Assert.Equal(new[] { "Motor" }, variables.Keys);
    }

    [Fact]
    public void IsMemberOfStructTakesOnlyDirectChildren()
    {
        var reader = NewReader();
        Assert.True(reader.IsMemberOfStruct("Motor.Position", "Motor"));
        Assert.False(reader.IsMemberOfStruct("Motor.Position.X", "Motor"));
        // Axis.Name does not start with Motor.Position, and Motor.Position.X is two levels below
        // Motor, so both are false.
        Assert.False(reader.IsMemberOfStruct("Axis.Name", "Motor.Position"));
    }

    [Fact]
    public void QuotedFieldsKeepCommasAndDoubledQuotes()
    {
        // Line one splits into three fields, since the comma inside quotes stays and each doubled
        // quote adds one quote; under Ignore the empty line is skipped, so the second row is d and
        // the third read returns false.
        var reader = new CsvFileReader(WriteCsv("\"a,b\",\"say \"\"hi\"\"\",c", "", "d"), EmptyLineBehavior.Ignore);
        var fields = new List<string>();

        Assert.True(reader.ReadRow(fields));
        Assert.Equal(new[] { "a,b", "say \"hi\"", "c" }, fields);
        Assert.True(reader.ReadRow(fields));
        Assert.Equal(new[] { "d" }, fields);
        Assert.False(reader.ReadRow(fields));
    }
}
