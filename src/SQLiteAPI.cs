using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;

// The local database: a SQLite file in Application.persistentDataPath. The where texts are SQL given by
// the callers (empty = every row); the values of SQLiteAPIData go in as parameters. A statement that
// fails is logged and reads as no rows.
public class SQLiteAPI
{
	public static bool databaseCreated = false;

	private string connectionString;

	public SQLiteAPI(string databaseName)
	{
		connectionString = new SqliteConnectionStringBuilder { DataSource = Path.Combine(Application.persistentDataPath, databaseName) }.ToString();
	}

	public List<SQLiteAPIRow> SelectAllFromTable(string table, string where = "", int limit = -1)
	{
		return Query("SELECT * FROM " + table + Where(where) + Limit(limit));
	}

	public List<SQLiteAPIRow> SelectItemFromTable(string table, string columns, string where = "", int limit = -1)
	{
		return Query("SELECT " + columns + " FROM " + table + Where(where) + Limit(limit));
	}

	public int CountLinesFromTable(string table, string column, string where = "", int limit = -1)
	{
		List<SQLiteAPIRow> rows = Query("SELECT COUNT(" + (string.IsNullOrEmpty(column) ? "*" : column) + ") AS n FROM " + table + Where(where) + Limit(limit));
		return rows.Count > 0 ? rows[0]["n"].AsInt : 0;
	}

	public void InsertValues(string table, List<SQLiteAPIData> values)
	{
		InsertValues(table, new List<List<SQLiteAPIData>> { values }, 1);
	}

	public void InsertValues(string table, List<List<SQLiteAPIData>> rows, int batchSize)
	{
		RunBatches(rows, batchSize, row => {
			string[] names = new string[row.Count], parameters = new string[row.Count];
			for (int i = 0; i < row.Count; i++) {
				names[i] = "\"" + row[i].dataName + "\"";
				parameters[i] = "@p" + i;
			}
			return "INSERT INTO " + table + " (" + string.Join(",", names) + ") VALUES (" + string.Join(",", parameters) + ")";
		});
	}

	public void UpdateTable(string table, List<SQLiteAPIData> values, string where)
	{
		RunBatches(new List<List<SQLiteAPIData>> { values }, 1, row => "UPDATE " + table + " SET " + SetList(row) + Where(where));
	}

	// Each row is updated where keyColumn equals that row's own value of keyColumn.
	public void MutlipleUpdateTable(string table, List<List<SQLiteAPIData>> rows, string keyColumn, int batchSize)
	{
		RunBatches(rows, batchSize, row => {
			int key = row.FindIndex(d => d.dataName == keyColumn);
			return "UPDATE " + table + " SET " + SetList(row) + " WHERE \"" + keyColumn + "\" = @p" + key;
		});
	}

	public void DeleteFromWhere(string table, string where)
	{
		ExecuteNonQuery("DELETE FROM " + table + Where(where));
	}

	public void ExecuteNonQuery(string sql)
	{
		RunBatches(new List<List<SQLiteAPIData>> { new List<SQLiteAPIData>() }, 1, row => sql);
	}

	// A script of several statements, run as one transaction.
	public void ExecuteScript(string script)
	{
		ExecuteNonQuery(script);
	}

	private static string Where(string where)
	{
		return string.IsNullOrWhiteSpace(where) ? string.Empty : " WHERE " + where;
	}

	private static string Limit(int limit)
	{
		return limit < 0 ? string.Empty : " LIMIT " + limit;
	}

	private static string SetList(List<SQLiteAPIData> row)
	{
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < row.Count; i++) {
			sb.Append(i > 0 ? "," : string.Empty).Append('"').Append(row[i].dataName).Append("\" = @p").Append(i);
		}
		return sb.ToString();
	}

	private SqliteConnection Open()
	{
		SqliteConnection connection = new SqliteConnection(connectionString);
		connection.Open();
		return connection;
	}

	private List<SQLiteAPIRow> Query(string sql)
	{
		List<SQLiteAPIRow> rows = new List<SQLiteAPIRow>();
		try {
			using (SqliteConnection connection = Open())
			using (SqliteCommand command = new SqliteCommand(sql, connection))
			using (SqliteDataReader reader = command.ExecuteReader()) {
				while (reader.Read()) {
					SQLiteAPIRow row = new SQLiteAPIRow();
					for (int i = 0; i < reader.FieldCount; i++) {
						row.datas[reader.GetName(i)] = new SQLiteAPIData(reader.GetName(i), Value(reader.GetValue(i)));
					}
					rows.Add(row);
				}
			}
		} catch (SqliteException e) {
			Debug.LogError("SQLite: " + e.Message + "\n" + sql);
			rows.Clear();
		}
		return rows;
	}

	// INTEGER as int (long only past int's range), REAL as double, TEXT as string, NULL as null.
	private static object Value(object value)
	{
		if (value is DBNull) return null;
		if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue) return (int)(long)value;
		return value;
	}

	// Runs the statement that makeSql gives for each row, with the row's values as @p0, @p1, ...;
	// batchSize rows to a transaction. A failing batch is rolled back and logged.
	private void RunBatches(List<List<SQLiteAPIData>> rows, int batchSize, Func<List<SQLiteAPIData>, string> makeSql)
	{
		using (SqliteConnection connection = Open()) {
			for (int start = 0; start < rows.Count; start += Math.Max(batchSize, 1)) {
				string sql = null;
				using (SqliteTransaction transaction = connection.BeginTransaction()) {
					try {
						for (int r = start; r < Math.Min(start + Math.Max(batchSize, 1), rows.Count); r++) {
							sql = makeSql(rows[r]);
							using (SqliteCommand command = new SqliteCommand(sql, connection, transaction)) {
								for (int i = 0; i < rows[r].Count; i++) {
									command.Parameters.AddWithValue("@p" + i, rows[r][i].dataValue ?? DBNull.Value);
								}
								command.ExecuteNonQuery();
							}
						}
						transaction.Commit();
					} catch (SqliteException e) {
						Debug.LogError("SQLite: " + e.Message + "\n" + sql);
						transaction.Rollback();
					}
				}
			}
		}
	}
}
