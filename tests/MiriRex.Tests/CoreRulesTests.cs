/*
 * Checks how the registry evaluates $[key] expressions and their suffixes, how parameters and
 * functions are read from XML, how the executor looks functions up, and the table definitions
 * loaded from the sample. The constructor seeds registry keys before each test, so every case
 * starts from the same values. The XML is built inline with Xml, and the functions and tables are
 * read from Program.globalState after Sample.Start.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using LorleRen.MiriRex.Core;
using LorleRen.MiriRex.Core.Config;
using LorleRen.MiriRex.MvInterface;
using Xunit;

namespace MiriRex.Tests
{
    // The rules of the registry ($[key] and its suffixes) and of the configuration readers.
    public class CoreRulesTests
    {
        public CoreRulesTests()
        {
            Sample.Start();
            // The apostrophe tests _db quoting; the already quoted value tests that quotes are not
            // added twice; the null value tests NULL.
            Program.globalState["t.name"] = "O'Brien";
            Program.globalState["t.quoted"] = "'abc'";
            Program.globalState["t.number"] = "3.7";
            Program.globalState["t.empty"] = null;
            // The key contains "_db" inside its name, so only a trailing suffix may be split off:
            // $[a_dbname_db] must find a_dbname and give 'v'.
            Program.globalState["a_dbname"] = "v";
        }

        /// <summary>
        /// Keys match case-insensitively; _db quotes the value and doubles apostrophes (O'Brien to
        /// 'O''Brien'), leaves 'abc' as it is, and gives NULL for a null or missing key; _text
        /// strips the quotes; _asint truncates 3.7 to 3; a missing key without a suffix gives "".
        /// </summary>
        [Theory]
        [InlineData("$[t.name]", "O'Brien")]
        [InlineData("Hello $[T.NAME]!", "Hello O'Brien!")]
        [InlineData("$[t.name_db]", "'O''Brien'")]
        [InlineData("$[t.quoted_db]", "'abc'")]
        [InlineData("$[t.quoted_text]", "abc")]
        [InlineData("$[t.number_asint]", "3")]
        [InlineData("$[t.empty_db]", "NULL")]
        [InlineData("$[t.missing_db]", "NULL")]
        [InlineData("a$[t.missing]b", "ab")]
        [InlineData("$[a_dbname_db]", "'v'")]
        [InlineData("$[t.name] $[t.number]", "O'Brien 3.7")]
        public void Registry_EvaluatesKeysAndSuffixes(string expression, string expected)
        {
            Assert.Equal(expected, GS.RegistryHandler.Eval(expression));
        }

        [Fact]
        public void Registry_DateForTheDatabase()
        {
            // date_db gives today as yyyy-MM-dd inside single quotes.
            Assert.Equal("'" + DateTime.Now.ToString("yyyy-MM-dd") + "'", GS.RegistryHandler.Eval("$[date_db]"));
        }

        static XmlElement Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void Parameters_ValueListAndDictionary()
        {
            // The param name "SQL" must come back as "sql", and comments are skipped; entries with
            // only a value give a List<string>, entries with a key give a Dictionary<string,
            // string>, and a bare param gives "".
            Dictionary<string, object> p = GenericReaders.ReadParameters(Xml(
                "<action><param name='SQL' value='select 1'/><!-- c -->" +
                "<param name='list'><entry value='a'/><entry value='b'/></param>" +
                "<param name='map'><entry key='1' value='one'/></param><param name='empty'/></action>"));

            Assert.Equal("select 1", p["sql"]);
            Assert.Equal(new List<string> { "a", "b" }, p["list"]);
            Assert.Equal("one", ((Dictionary<string, string>)p["map"])["1"]);
            Assert.Equal("", p["empty"]);
        }

        [Fact]
        public void Functions_ReadWithTheirActions()
        {
            // A null element gives an empty list; function names are matched case-insensitively,
            // so F1 is found as "f1".
            FunctionList none = FunctionReader.GetFunctionList(null, Program.globalState.Actions);
            FunctionList list = FunctionReader.GetFunctionList(Xml(
                "<functions><function name='F1'><action type='std.execute_sql'><param name='sql' value='x'/></action>" +
                "<action type='nolib.none'/></function><!-- c --></functions>"), Program.globalState.Actions);

            Assert.False(none.IsFunction("f1"));
            Function f = list.GetFunction("f1");
            Assert.Equal(2, f.Actions.Count);
            Assert.Same(Program.globalState.Actions["std.execute_sql"], f.Actions[0].Action);
            // The unknown type "nolib.none" still gives an action entry, but with a null Action.
            Assert.Null(f.Actions[1].Action);
            Assert.Single(list.GetFunctionNames());
        }

        [Fact]
        public void Executor_LocalFunctionBeforeGlobalOne()
        {
            Function local = null, global = null, onlyGlobal = null;
            // While the main menu is shown, "about" must come from the menu's own functions and
            // "count_items" from the global ones; "main" is looked up outside the menu.
            Sample.InMainMenu(() =>
            {
                local = GS.Executor.GetFunction("about");
                onlyGlobal = GS.Executor.GetFunction("count_items");
            });
            global = GS.Executor.GetFunction("main");

            Assert.Equal("std.message_box", local.Actions[0].Name);
            Assert.Equal("std.execute_sql", onlyGlobal.Actions[0].Name);
            Assert.Equal("std.show_menu", global.Actions[0].Name);
        }

        [Fact]
        public void Tables_ReadFromTabledef()
        {
            // Reads the sample's tabledef for items: field order id, name, quantity; the first
            // field is the key; the first page is "main"; Program.databaseExists is set after
            // start.
            TableDescriptor items = Program.globalState.Tables["items"];

            Assert.Equal("items", items.DbTable);
            Assert.True(items.AutoInsert);
            Assert.Equal(new[] { "id", "name", "quantity" }, items.Fields.ConvertAll(f => f.Name));
            Assert.True(items.Fields[0].Key);
            Assert.Equal("main", items.Pages[0].Name);
            Assert.True(Program.databaseExists);
        }

        [Fact]
        public void Tables_ConditionOnAnotherFieldMakesItsParent()
        {
            // tasks.subcategory: condition "category_id = $[tasks.category]"
            List<FieldDescriptor> fields = Program.globalState.Tables["tasks"].Fields;
            FieldDescriptor category = fields.Find(f => f.Name == "category");
            FieldDescriptor subcategory = fields.Find(f => f.Name == "subcategory");

            // The link is recorded in both directions, and a field without such a condition
            // (priority) gets no children.
            Assert.Equal(new[] { subcategory }, category.DependencyChildList);
            Assert.Equal(new[] { category }, subcategory.DependencyParentList);
            Assert.Empty(fields.Find(f => f.Name == "priority").DependencyChildList);
        }
    }
}
