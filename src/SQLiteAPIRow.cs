using System;
using System.Collections.Generic;

// One row of a result, its values keyed by column name (or by the expression's text, e.g. "MAX(numLevel)").
public class SQLiteAPIRow
{
	public Dictionary<string, SQLiteAPIData> datas = new Dictionary<string, SQLiteAPIData>(StringComparer.OrdinalIgnoreCase);

	public SQLiteAPIData FindData(string column)
	{
		SQLiteAPIData data;
		datas.TryGetValue(column, out data);
		return data;
	}

	public SQLiteAPIData this[string column] { get { return FindData(column); } }
}
