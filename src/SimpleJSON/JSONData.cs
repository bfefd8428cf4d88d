namespace SimpleJSON
{
	/// <summary>
	/// A JSON string, number or boolean; numbers and booleans keep the text they were read as.
	/// </summary>
	public class JSONData : JSONNode
	{
		public readonly string Value;
		readonly bool isString;

		public JSONData(string value) : this(value, true)
		{
		}

		internal JSONData(string value, bool isString)
		{
			Value = value;
			this.isString = isString;
		}

		public override string ToString()
		{
			return isString ? Quote(Value) : Value;
		}
	}
}
