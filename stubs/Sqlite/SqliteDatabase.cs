// Stand-in for the Unity SQLite wrapper (SqliteDatabase, DataTable, DataRow): hands each query on to Microsoft.Data.Sqlite.
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class DataRow : Dictionary<string, object> {
}

public class DataTable {
	public List<string> Columns = new List<string>();
	public List<DataRow> Rows = new List<DataRow>();
}

public class SqliteDatabase {
	readonly string connectionString;

	// The file lives in Application.persistentDataPath.
	public SqliteDatabase(string fileName) {
		connectionString = new SqliteConnectionStringBuilder {
			DataSource = Path.Combine(Application.persistentDataPath, fileName),
			Pooling = false
		}.ToString();
	}

	public void ExecuteNonQuery(string query) {
		using (SqliteConnection connection = new SqliteConnection(connectionString))
		using (SqliteCommand command = Command(connection, query)) {
			command.ExecuteNonQuery();
		}
	}

	// Values come as SQLite gives them: long, double, string, byte[] or null.
	public DataTable ExecuteQuery(string query) {
		DataTable table = new DataTable();
		using (SqliteConnection connection = new SqliteConnection(connectionString))
		using (SqliteCommand command = Command(connection, query))
		using (SqliteDataReader reader = command.ExecuteReader()) {
			for (int i = 0; i < reader.FieldCount; i++) {
				table.Columns.Add(reader.GetName(i));
			}
			while (reader.Read()) {
				DataRow row = new DataRow();
				for (int i = 0; i < reader.FieldCount; i++) {
					row[table.Columns[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
				}
				table.Rows.Add(row);
			}
		}
		return table;
	}

	static SqliteCommand Command(SqliteConnection connection, string query) {
		connection.Open();
		SqliteCommand command = connection.CreateCommand();
		command.CommandText = query;
		return command;
	}
}
