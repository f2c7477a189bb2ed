/*
 * Checks TElStringList's text splitting and joining, its case rules for search and name=value
 * lookup, and how objects stay paired with their strings. It also checks the numbered, indented
 * line format that TElDumper writes to a file.
 */
using System;
using System.Collections;
using System.IO;
using SBStringList;
using Xunit;

namespace ZalreNo.Tests
{
	// TElStringList's rules and the dumper's file format
	public class StringListTests
	{
		[Theory]
		[InlineData("a\r\nb\nc\rd", new[] { "a", "b", "c", "d" })]
		[InlineData("a\n\nb\r\n", new[] { "a", "", "b" })]
		[InlineData("", new string[0])]
		public void TextSplitsOnEachLineBreak(string Text, string[] Lines)
		{
			// A trailing break adds no empty last line, and empty text gives no lines at all. The
			// getter ends every line with "\r\n", so "a\n\nb\r\n" reads back as "a\r\n\r\nb\r\n".
			var L = new TElStringList();
			int Changes = 0;
			L.OnChange += Sender => Changes++;
			L.Text = Text;
			Assert.Equal(Lines, L.ToArray());
			// Setting Text raises OnChange exactly once, not once for each line added.
			Assert.Equal(1, Changes);
			Assert.Equal(string.Concat(Array.ConvertAll(Lines, S => S + "\r\n")), L.Text);
		}

		[Fact]
		public void SearchFollowsCaseSensitivity()
		{
			var L = new TElStringList();
			L.Text = "Alpha\nbeta\nALPHA\nKey=Value=2";
			// Search ignores case until CaseSensitive is set, so "alpha" matches "Alpha" first and
			// "ALPHA" last.
			Assert.Equal(0, L.IndexOf("alpha"));
			Assert.Equal(2, L.LastIndexOf("alpha"));
			Assert.Equal(3, L.IndexOfName("KEY"));
			// The name ends at the first '=', and the value is everything after it, including any
			// later '='.
			Assert.Equal("Value=2", L.Value("key"));
			Assert.Equal("Key", L.Name(3));
			// A line with no '=' has an empty value.
			Assert.Equal("", L.Value(1));
			L.CaseSensitive = true;
			Assert.Equal(-1, L.IndexOf("alpha"));
			Assert.Equal(2, L.IndexOf("ALPHA"));
			Assert.Equal(-1, L.IndexOfName("KEY"));
			Assert.Equal("", L.Value("key"));
		}

		// the objects stay with their strings through sort, exchange, insert, remove, clone, add range and reverse
		[Fact]
		public void ObjectsFollowTheirStrings()
		{
			var L = new TElStringList();
			L.AddObject("pear", 3);
			L.AddObject("Apple", 1);
			L.AddObject("fig", 2);
			L.Sort();
			Assert.Equal(new object[] { "Apple", "fig", "pear" }, L.ToArray());
			// A count past the end yields only the objects that exist.
			Assert.Equal(new object[] { 1, 2, 3 }, L.GetObjectsRange(0, 10).ToArray());
			L.Exchange(0, 2);
			Assert.Equal(3, L.get_Objects(0));
			L.InsertObject(1, "kiwi", 9);
			Assert.Equal(1, L.IndexOfObject(9));
			// Removal ignores case, and removing a missing string leaves the list unchanged.
			L.Remove("FIG");
			L.Remove("none");
			Assert.Equal(new object[] { "pear", "kiwi", "Apple" }, L.ToArray());
			Assert.Equal(2, L.LastIndexOfObject(1));

			var C = (TElStringList)L.Clone();
			// The clone keeps its own objects, so this change shows only in L.
			L.set_Objects(0, 7);
			Assert.Equal(new object[] { "pear", "kiwi", "Apple" }, C.ToArray());
			Assert.Equal(3, C.get_Objects(0));

			L.AddRange(new[] { "fig" });
			L.Reverse();
			Assert.Equal(new object[] { "fig", "Apple", "kiwi", "pear" }, L.ToArray());
			// Strings added by AddRange carry a null object.
			Assert.Equal(new object[] { null, 1, 9, 7 }, L.GetObjectsRange(0, 10).ToArray());
			// Add returns the new item's index, here 4 after four strings.
			Assert.Equal(4, L.Add(new byte[] { 0x41 }));
		}

		[Fact]
		public void DumperWritesNumberedIndentedLines()
		{
			string File = Path.GetTempFileName();
			var D = new SBDumper.TElDumper(File, true);
			D.WriteString("start");
			D.BeginSubsection();
			D.WriteBinary(new byte[] { 0x0a, 0xff, 0x10 }, 1, 2);
			D.EndSubsection();
			D.EndSubsection();
			D.WriteBinary(new uint[] { 0x01020304, 0x0a0b0c0d }, 1, 1);
			SBDumper.__Global.WriteStringToFile("tail", File);
			// Each line starts with an 8-digit counter and a space, and each subsection level adds
			// one more space. The extra EndSubsection does not indent below zero. Bytes print as
			// unpadded hex, each followed by a space. A uint prints low byte first, so 0x0a0b0c0d
			// gives "d c b a". WriteStringToFile appends a line with no counter.
			Assert.Equal("00000000 start\r\n00000001  ff 10 \r\n00000002 d c b a \r\ntail\r\n", System.IO.File.ReadAllText(File));
			System.IO.File.Delete(File);
		}
	}
}
