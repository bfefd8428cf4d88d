using System.Collections.Generic;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON object: its members in the order they were read or added, each key once.
	/// </summary>
	public class JSONClass : JSONNode
	{
		readonly OrderedDictionary<string, JSONNode> members = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string key] => members.GetValueOrDefault(key);

		// A key already there keeps its place and takes the new value.
		public override void Add(string key, JSONNode item)
		{
			members[key] = item;
		}

		public override string ToString()
		{
			List<string> parts = new List<string>();
			foreach(KeyValuePair<string, JSONNode> member in members)
			{
				parts.Add(Quote(member.Key) + ":" + Write(member.Value));
			}
			return "{" + string.Join(",", parts) + "}";
		}
	}
}
