/*
 * Command-line tool that annotates a JSON configuration with the paths and keys of files listed in
 * an index. Main first loads the index (second argument) into the static fileList through
 * ParsefileList. It then passes the configuration (first argument) to ParseConfigs, which must run
 * second because it matches against that dictionary. ParseConfigs compares the file name of every
 * index path with the names given in each book and in each AR content entry under the book's
 * languages, and adds a key field and a path field beside each match. The annotated tree is kept
 * in configuration and written, tab-indented, to the third argument.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace taldenex
{
	class MainClass
	{
		/// <summary>
		/// These name the fields looked up in each book and AR entry; the fields added on a match
		/// are these names with "_md5" or "_file" appended, written out as literals below.
		/// </summary>
		public const string DATA_SET_DAT_KEY = "dataset_dat";
		public const string DATA_SET_XML_KEY = "dataset_xml";
		public const string FIRST_PAGE_DAT_KEY = "first_page_dat";
		public const string FIRST_PAGE_XML_KEY = "first_page_xml";
		public const string IMAGE_KEY = "image";
		public const string BUNDLE_ANDROID_URL_KEY = "bundle_android";
		public const string BUNDLE_IOS_URL_KEY = "bundle_ios";

		/// <summary>
		/// Maps each index entry's key, given a "#n" suffix when repeated, to its path; it is
		/// static, so it keeps growing if ParsefileList runs more than once.
		/// </summary>
		public static Dictionary<string, string> fileList = new Dictionary<string, string>();
		public static SimpleJSON.JSONNode configuration = null;

		public static void Main(string[] args)
		{
			// With fewer than three arguments only the usage line is printed; nothing is read or
			// written.
			if(args.Length < 3)
			{
				Console.WriteLine("ERROR! Format - \"server.exe configuration.json fileindex.json out.json\"");
			}
			else
			{
				foreach (string value in args) {
					Console.WriteLine (value);
				}

				// An empty index file leaves fileList empty, so the configuration is still written
				// but gains no fields.
				string jsonStringFileIndex = File.ReadAllText(args[1]);
				if(!string.IsNullOrEmpty(jsonStringFileIndex))
				{
					Console.WriteLine("Parse jsonString.Length: " + jsonStringFileIndex.Length + " " + args[1]);
					ParsefileList(jsonStringFileIndex);
				}

				string jsonStringConfiguration = File.ReadAllText(args[0]);
				if(!string.IsNullOrEmpty(jsonStringConfiguration))
				{
					Console.WriteLine("Parse jsonString.Length: " + jsonStringConfiguration.Length + " " + args[0]);
					configuration = ParseConfigs(jsonStringConfiguration);

					// Output is written only when the configuration file is non-empty; the tree is
					// serialised and then re-indented with tabs.
					File.WriteAllText(args[2], SimpleJSON.JSONNode.FormatJson(configuration.ToString(), "\t"));
				}
			}
		}

		/// <summary>
		/// One counter serves all repeated keys, so suffixes are numbered across the whole index
		/// rather than per key.
		/// </summary>
		private static int repeatCounter = 0;

		public static bool compareString(string a, string b)
		{
			// A field or file name that is missing matches nothing.
			if(a == null || b == null)
			{
				return false;
			}
			// Dots and spaces become underscores and case is ignored, so "Cover Page.PNG" and
			// "cover_page_png" both give "cover_page_png" and match.
			string aClean = a.Replace(".", "_").Replace(" ", "_").ToLower();
			string bClean = b.Replace(".", "_").Replace(" ", "_").ToLower();
			bool result = (aClean == bClean) && (aClean.Length == bClean.Length);
			if(result)
			{
				Console.WriteLine("A:" + a + " B:" + b + " A:" + aClean + " B:" + bClean);
			}
			return result;
		}

		public static SimpleJSON.JSONNode ParseConfigs(string jsonString)
		{
			SimpleJSON.JSONNode resultNode = SimpleJSON.JSONNode.Parse(jsonString);

			foreach(SimpleJSON.JSONNode node in resultNode["books"].AsArray)
			{
				if(node != null)
				{
					string imageUrl = (string) node[IMAGE_KEY];
					string datasetDatUrl = (string) node[DATA_SET_DAT_KEY];
					string datasetXmlUrl = (string) node[DATA_SET_XML_KEY];
					string firstPageXmlUrl = (string) node[FIRST_PAGE_XML_KEY];
					string firstPageDatUrl = (string) node[FIRST_PAGE_DAT_KEY];

					foreach(KeyValuePair<string, string> pair in fileList)
					{
						string filePath = pair.Value;
						// Only the last path segment is compared, so "assets/img/cover.png"
						// matches a book value of "cover.png".
						string fileName = Path.GetFileName(filePath);
						string fileMD5 = pair.Key.Split('#')[0];

						// A match sets keys with node.Add; a second index entry with the same
						// name sets them again, and the later values stand.
						if(compareString(fileName, imageUrl))
						{
							node.Add("image_md5", new SimpleJSON.JSONData(fileMD5));	
							node.Add("image_file", new SimpleJSON.JSONData(filePath));	
						}

						if(compareString(fileName, datasetDatUrl))
						{
							node.Add("dataset_dat_md5", new SimpleJSON.JSONData(fileMD5));
							node.Add("dataset_dat_file", new SimpleJSON.JSONData(filePath));
						}

						if(compareString(fileName, datasetXmlUrl))
						{
							node.Add("dataset_xml_md5", new SimpleJSON.JSONData(fileMD5));
							node.Add("dataset_xml_file", new SimpleJSON.JSONData(filePath));
						}


						if(compareString(fileName, firstPageXmlUrl))
						{
							node.Add("first_page_xml_md5", new SimpleJSON.JSONData(fileMD5));	
							node.Add("first_page_xml_file", new SimpleJSON.JSONData(filePath));	
						}

						if(compareString(fileName, firstPageDatUrl))
						{
							node.Add("first_page_dat_md5", new SimpleJSON.JSONData(fileMD5));
							node.Add("first_page_dat_file", new SimpleJSON.JSONData(filePath));
						}
					}

					// A book without "Languages" iterates an empty array, so no AR entries are
					// processed for it.
					foreach(SimpleJSON.JSONNode lang in node["Languages"]?.AsArray ?? new SimpleJSON.JSONArray())
					{
						if(lang != null && lang["ARContent"] != null)
						{
							foreach(SimpleJSON.JSONNode ar in lang["ARContent"].AsArray)
							{
								string bundleAndroidUrl = (string) ar[BUNDLE_ANDROID_URL_KEY];
								string bundleIOSUrl = (string) ar[BUNDLE_IOS_URL_KEY];

								foreach(KeyValuePair<string, string> pair in fileList)
								{
									string filePath = pair.Value;
									string fileName = Path.GetFileName(filePath);
									string fileMD5 = pair.Key.Split('#')[0];

									if(compareString(fileName, bundleIOSUrl))
									{
										ar.Add("bundle_ios_md5", new SimpleJSON.JSONData(fileMD5));
										ar.Add("bundle_ios_file", new SimpleJSON.JSONData(filePath));
									}

									if(compareString(fileName, bundleAndroidUrl))
									{
										ar.Add("bundle_android_md5", new SimpleJSON.JSONData(fileMD5));
										ar.Add("bundle_android_file", new SimpleJSON.JSONData(filePath));
									}
								}
							}
						}
					}
				}	
			}

			return resultNode;
		}

		public static void ParsefileList(string jsonString)
		{
			SimpleJSON.JSONNode resultNode = SimpleJSON.JSONNode.Parse(jsonString);

			// Entries lacking "key" or "patch" are skipped; the rest are added in array order,
			// which decides which repeat keeps the plain key.
			foreach(SimpleJSON.JSONNode node in resultNode["filesdata"].AsArray)
			{
				if(node != null && node["key"] != null && node["patch"] != null)
				{
					string md5 = (string) node["key"];
					// A repeated checksum gets "#" and the running counter appended so Dictionary.Add
					// does not throw; e.g. a second "abc" becomes "abc#0", the next repeat anywhere
					// "abc#1". ParseConfigs writes only the part before the "#".
					if(fileList.ContainsKey(md5))
					{
						fileList.Add(md5 + "#" + repeatCounter.ToString(), (string) node["patch"]);
						repeatCounter += 1;
					}
					else
					{
						fileList.Add(md5, (string) node["patch"]);
					}

				}
			}
		}
	}

}
