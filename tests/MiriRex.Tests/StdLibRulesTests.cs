/*
 * Checks the rules the StdLib jobs rest on: the formula evaluator's arithmetic and its refusal of
 * bad input, and how each standard cell type turns a value into its Value, SqlString and ToString.
 * Each cell test builds a data type from its factory and a parameter dictionary through Type, asks
 * it for a handler, and sets Value before reading the results. The enum type also needs the
 * two-entry value list from EnumValues.
 */
using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;
using LorleRen.MiriRex.StdLib.CellTypes;
using LorleRen.MiriRex.StdLib.DataTypes;
using MathAddin;
using Xunit;

namespace MiriRex.Tests
{
    // The rules the StdLib jobs rest on: formula evaluation and the cells' Value/SqlString for NULL and empty values.
    public class StdLibRulesTests
    {
        [Theory]
        [InlineData("7", "7")]
        [InlineData("(1+2)*3", "9")]
        [InlineData("10-4/2", "8")]
        [InlineData("-3+5", "2")]
        [InlineData("2*(3+4)-1", "13")]
        [InlineData("1'000 + 1", "1001")]
        public void Formula_EvaluatesArithmetic(string input, string expected)
        {
            // result is passed as the assertion's message, so whatever calculate left in it is
            // shown if it returns false; the '1'000' case shows that an apostrophe between digits
            // is accepted, 1000 + 1 giving 1001.
            string result = "";
            Assert.True(new LengyelFormula().calculate(input, ref result), result);
            Assert.Equal(expected, result);
        }

        [Theory]
        [InlineData("")]
        [InlineData("(1+2")]
        [InlineData("abc")]
        public void Formula_RejectsWrongInput(string input)
        {
            // An empty string, an unclosed bracket and plain letters must each make calculate
            // return false; what it leaves in result is not checked here.
            string result = "";
            Assert.False(new LengyelFormula().calculate(input, ref result));
        }

        static IDataType Type(IDataTypeFactory factory, Dictionary<string, object> parameters = null)
        {
            // A null parameter dictionary becomes an empty one, so factories that need no settings
            // never receive null.
            return factory.CreateDataType(parameters ?? new Dictionary<string, object>());
        }

        static Dictionary<string, object> EnumValues()
        {
            // The enum type reads its entries from the "values" parameter as a key-to-text map:
            // key "1" shows as Low and "2" as High, which ListCell_ShowsTheTextOfItsKey relies on.
            return new Dictionary<string, object> { { "values", new Dictionary<string, string> { { "1", "Low" }, { "2", "High" } } } };
        }

        // A NULL from the database and an empty value both give SQL NULL
        [Theory]
        [InlineData("int")]
        [InlineData("id")]
        [InlineData("date")]
        [InlineData("datetime")]
        [InlineData("time")]
        [InlineData("file")]
        [InlineData("enum")]
        [InlineData("slider")]
        public void Cells_NullAndEmptyGiveSqlNull(string type)
        {
            // Maps the theory's name to a factory, and any name not matched before falls to
            // Slider. DateTime and Enum are written with full names because the System types of
            // the same names are also in scope.
            IDataTypeFactory factory = type == "int" ? (IDataTypeFactory)new Int() : type == "id" ? new Id() : type == "date" ? new Date()
                : type == "datetime" ? new LorleRen.MiriRex.StdLib.DataTypes.DateTime() : type == "time" ? new Time() : type == "file" ? new File()
                : type == "enum" ? new LorleRen.MiriRex.StdLib.DataTypes.Enum() : (IDataTypeFactory)new Slider();
            IDataType dataType = Type(factory, type == "enum" ? EnumValues() : null);
            // null, DBNull.Value and the empty string must all leave Value null and give the
            // unquoted literal NULL; a new handler for each value keeps one case from depending on
            // the one before.
            foreach (object empty in new object[] { null, DBNull.Value, "" })
            {
                IDataHandler cell = dataType.CreateHandler();
                cell.Value = empty;
                Assert.Null(cell.Value);
                Assert.Equal("NULL", cell.SqlString);
            }
        }

        [Fact]
        public void Cells_ValuesGiveTheirSqlStrings()
        {
            IDataHandler cell = Type(new Int()).CreateHandler();
            cell.Value = 42;
            Assert.Equal(42, cell.Value);
            Assert.Equal("42", cell.SqlString);

            cell = Type(new Id()).CreateHandler();
            // Text is quoted and an embedded apostrophe is doubled, so a name containing an
            // apostrophe still gives a valid SQL string literal.
            cell.Value = "O'Brien";
            Assert.Equal("'O''Brien'", cell.SqlString);

            cell = Type(new Date()).CreateHandler();
            // A date drops the time of day: 14:30 on 2024-03-05 gives '2024-03-05' in SQL and the
            // same text without quotes from ToString.
            cell.Value = new System.DateTime(2024, 3, 5, 14, 30, 0);
            Assert.Equal("'2024-03-05'", cell.SqlString);
            Assert.Equal("2024-03-05", cell.ToString());

            cell = Type(new LorleRen.MiriRex.StdLib.DataTypes.DateTime()).CreateHandler();
            cell.Value = new System.DateTime(2024, 3, 5, 14, 30, 0);
            // A datetime keeps hours and minutes but writes no seconds.
            Assert.Equal("'2024-03-05 14:30'", cell.SqlString);

            cell = Type(new Time()).CreateHandler();
            cell.Value = new System.DateTime(2024, 3, 5, 14, 30, 0);
            Assert.Equal("14:30", cell.ToString());

            // Min, max and step are given as strings; setting 4 gives the plain number without
            // quotes.
            cell = Type(new Slider(), new Dictionary<string, object> { { "min", "0" }, { "max", "10" }, { "step", "1" } }).CreateHandler();
            cell.Value = 4;
            Assert.Equal("4", cell.SqlString);
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so this checks that SqlString still
            // writes 12.5 with a point, and that 12.5 is not held to the max of 10. The old
            // culture is put back in finally so later tests on this thread see it unchanged.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                cell.Value = 12.5;
                Assert.Equal("12.5", cell.SqlString);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ListCell_ShowsTheTextOfItsKey()
        {
            IDataHandler cell = Type(new LorleRen.MiriRex.StdLib.DataTypes.Enum(), EnumValues()).CreateHandler();
            // Key 2 shows its text High, while SQL gets the key 2 itself.
            cell.Value = 2;
            Assert.Equal("High", cell.ToString());
            Assert.Equal("2", cell.SqlString);
            // The quoted string '1' comes back as the int 1, so the quotes are stripped and the
            // key converted; Contains matches lo against the shown text Low, ignoring case.
            cell.Value = "'1'";
            Assert.Equal(1, cell.Value);
            Assert.True(cell.Contains("lo"));
        }
    }
}
