/*
 * Runs MainClass.Main on JSON files in a temp folder and checks both the output file and the usage
 * message. xUnit builds a new test class instance for each test, so each test gets its own empty
 * folder. JSONNodeTests checks reading, writing back, layout and rejection of malformed text.
 */
using System;
using System.IO;
using SimpleJSON;
using taldenex;
using Xunit;

namespace taldenex.Tests
{
	/// <summary>
	/// Runs the program through MainClass.Main on files in a temp folder.
	/// </summary>
	public class MainClassTests
	{
		readonly string folder = Directory.CreateTempSubdirectory().FullName;

		[Fact]
		public void AnnotatesMatchedFieldsAndWritesTabIndentedJson()
		{
			// fileList is static, so it is cleared before Main runs.
			MainClass.fileList.Clear();
			string books = """{"books":[{"image":"Cover Page.PNG","dataset_dat":"a.dat","dataset_xml":"-","first_page_dat":"-","first_page_xml":"-","n":1.50,"Languages":[{"ARContent":[{"bundle_android":"r.apk"}]},{"code":"fr"}]},null,{"image":"-","dataset_dat":"-","first_page_dat":"-","first_page_xml":"b.xml"}]}""";
			File.WriteAllText(Path.Combine(folder, "c.json"), books);
			File.WriteAllText(Path.Combine(folder, "i.json"), """{"filesdata":[{"key":"m1","patch":"f/cover_page_png"},{"key":"m2","patch":"f/A.DAT"},{"key":"m2","patch":"f/b.xml"},{"key":"m3","patch":"f/r.apk"},{"key":"m4","patch":"g/a.dat"}]}""");
			MainClass.Main(new[] { Path.Combine(folder, "c.json"), Path.Combine(folder, "i.json"), Path.Combine(folder, "o.json") });
			string written = File.ReadAllText(Path.Combine(folder, "o.json"));
			// The expected text adds name_md5 and name_file members at the end of the object that
			// holds a matched file field, including the nested ARContent object. Fields set to "-"
			// and the null book stay unchanged, and "n":1.50 keeps its text. Both "f/A.DAT" and
			// "g/a.dat" appear in the index, yet dataset_dat is expected to get m4 and g/a.dat.
			Assert.Equal(books
				.Replace("\"fr\"}]", "\"fr\"}],\"image_md5\":\"m1\",\"image_file\":\"f/cover_page_png\",\"dataset_dat_md5\":\"m4\",\"dataset_dat_file\":\"g/a.dat\"")
				.Replace("\"r.apk\"}", "\"r.apk\",\"bundle_android_md5\":\"m3\",\"bundle_android_file\":\"f/r.apk\"}")
				.Replace("\"b.xml\"}", "\"b.xml\",\"first_page_xml_md5\":\"m2\",\"first_page_xml_file\":\"f/b.xml\"}"), JSONNode.Parse(written).ToString());
			// The written file is laid out with one tab per level.
			Assert.StartsWith("{\n\t\"books\": [\n\t\t{\n\t\t\t\"image\": \"Cover Page.PNG\",\n", written);
		}

		[Fact]
		public void PrintsUsageWithFewerThanThreeArguments()
		{
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			MainClass.Main(new[] { Path.Combine(folder, "c.json"), Path.Combine(folder, "i.json") });
			Assert.Equal("ERROR! Format - \"server.exe configuration.json fileindex.json out.json\"\n", output.ToString());
			// The folder is new and empty, so no output file may have been created.
			Assert.Empty(Directory.GetFiles(folder));
		}
	}

	/// <summary>
	/// The JSON rules the program rests on: reading, writing back and laying out.
	/// </summary>
	public class JSONNodeTests
	{
		[Fact]
		public void ReadsWritesAndFormatsJson()
		{
			JSONNode node = JSONNode.Parse(""" {"s" : "q\"b\\s\/\n\u00e9", "n": [-1.5e3, true, false, null], "o": {}} """);
			Assert.Equal("q\"b\\s/\n\u00e9", (string) node["s"]);
			Assert.Null(node["missing"]);
			// On output '/' is not escaped, é is written as itself because it is not below a
			// space, and the number keeps its text.
			Assert.Equal("""{"s":"q\"b\\s/\né","n":[-1.5e3,true,false,null],"o":{}}""", node.ToString());
			// The comma and bracket inside "x\",]" stay on their line, and the empty array stays
			// as "[]".
			Assert.Equal("{\n\t\"a\": [\n\t\t1,\n\t\t\"x\\\",]\"\n\t],\n\t\"e\": []\n}", JSONNode.FormatJson("""{"a":[1,"x\",]"],"e":[]}""", "\t"));
			foreach(string malformed in new[] { "{", "[1,]", "\"abc", "{\"a\" 1}", "tru", "1 2", "\"\\x\"", "\"\\u12\"" })
			{
				Assert.Throws<FormatException>(() => JSONNode.Parse(malformed));
			}
		}
	}
}
