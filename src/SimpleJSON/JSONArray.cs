using System.Collections.Generic;

namespace SimpleJSON
{
	/// <summary>
	/// A JSON array: its elements in order, walked with foreach.
	/// </summary>
	public class JSONArray : JSONNode
	{
		internal readonly List<JSONNode> items = new List<JSONNode>();

		public List<JSONNode>.Enumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public override string ToString()
		{
			return "[" + string.Join(",", items.ConvertAll(Write)) + "]";
		}
	}
}
