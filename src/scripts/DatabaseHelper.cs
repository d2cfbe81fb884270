/*
 * Opens the SQLite file "main.db" on first use and creates any missing tables (world,
 * world_updates, meta). Every query goes through the lazy db property, so the first call of any
 * helper sets up the schema.
 */
using UnityEngine;

public class DatabaseHelper {
	static SqliteDatabase _db;
	
	static SqliteDatabase db {
		get {
			if (_db == null) {
				_db = new SqliteDatabase("main.db");
				// _db is assigned before CreateTables runs, so the queries inside it reuse this
				// connection instead of entering this branch again.
				CreateTables();
			}
			
			return _db;
		}
	}
	
	static void CreateTables () {
		if (!TableExists("world")) {
			DatabaseHelper.ExecuteNonQuery(@"CREATE TABLE world (
				id INTEGER PRIMARY KEY AUTOINCREMENT,
				seed INTEGER NOT NULL,
				type INTEGER NOT NULL DEFAULT 0,
				title VARCHAR(255),
				hour REAL DEFAULT 12.0
			)");
			// A default world is inserted only when the world table is created, so a fresh
			// database starts with one world.
			CreateWorld("My iLand", WorldType.Normal);
		}
		if (!TableExists("world_updates")) {
			DatabaseHelper.ExecuteNonQuery(@"CREATE TABLE IF NOT EXISTS world_updates (
				world_id INTEGER NOT NULL,
				x INTEGER NOT NULL,
				y INTEGER NOT NULL,
				z INTEGER NOT NULL,
				block_type INTEGER NOT NULL,
				PRIMARY KEY (world_id, x, y, z)
			)");
		}
		if (!TableExists("meta")) {
			DatabaseHelper.ExecuteNonQuery(@"CREATE TABLE IF NOT EXISTS meta (
				id INTEGER PRIMARY KEY AUTOINCREMENT,
				key VARCHAR(255)
			)");
			// Seeds meta with a single row whose id is 1.
			DatabaseHelper.ExecuteNonQuery("INSERT INTO meta (id) VALUES (1)");
		}
	}

	static bool TableExists (string tableName) {
		// A table exists when sqlite_master returns a row, which makes ExecuteScalar return a
		// non-null value.
		string sql = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = '" + tableName + "'";
		
		if (DatabaseHelper.ExecuteScalar(sql) == null) {
			return false;
		}
		
		return true;
	}

	public static void CreateWorld (string title, WorldType type) {
		// Random.Range with int bounds excludes the upper bound, so the seed is 1 to 9999.
		int seed = Random.Range(1, 10000);
		// Doubles single quotes so the title fits inside a SQL string literal; e.g. Bob's becomes
		// Bob''s.
		string escapedTitle = (title == null) ? null : title.Replace("'", "''");
		DatabaseHelper.ExecuteNonQuery("INSERT INTO world (seed, title, type) VALUES (" + seed + ",'" + escapedTitle + "'," + ((byte) type) + ")");
	}
	
	public static void ExecuteNonQuery (string sql) {
		db.ExecuteNonQuery(sql);
	}
	
	public static DataTable ExecuteQuery (string sql) {
		return db.ExecuteQuery(sql);
	}
	
	/// <summary>
	/// Returns the first column of the first row, or null when the query returns no rows or that
	/// value can't be read.
	/// </summary>
	public static object ExecuteScalar (string sql) {
		DataTable dataTable = DatabaseHelper.ExecuteQuery(sql);
		
		if (dataTable.Rows.Count > 0) {
			DataRow row = dataTable.Rows[0];
			string column = dataTable.Columns[0];
			object value;
			
			if (row.TryGetValue(column, out value)) {
				return value;
			}
		}
		
		return null;
	}
}
