using System;
using System.Globalization;

// One column of a row: its name and its value (int, double, string or null as read; any value to write).
public class SQLiteAPIData
{
	public string dataName;
	public object dataValue;

	public SQLiteAPIData(string column, object value)
	{
		dataName = column;
		dataValue = value;
	}

	public string AsString { get { return dataValue == null ? null : Convert.ToString(dataValue, CultureInfo.InvariantCulture); } }
	public int AsInt { get { return dataValue == null ? 0 : Convert.ToInt32(dataValue, CultureInfo.InvariantCulture); } }
	public float AsFloat { get { return dataValue == null ? 0f : Convert.ToSingle(dataValue, CultureInfo.InvariantCulture); } }
	public double AsDouble { get { return dataValue == null ? 0d : Convert.ToDouble(dataValue, CultureInfo.InvariantCulture); } }

	// The text "true", or a non-zero number.
	public bool AsBool {
		get {
			if (dataValue == null) return false;
			if (dataValue is string) return (string)dataValue == "true";
			return Convert.ToDouble(dataValue, CultureInfo.InvariantCulture) != 0;
		}
	}

	public DateTime AsDate { get { return DateTime.Parse(AsString); } }
}
