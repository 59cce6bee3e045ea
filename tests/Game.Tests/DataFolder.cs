using System;
using System.IO;
using Microsoft.Data.Sqlite;

/// <summary>
/// The repository's data/ folder, and the one step the data server also takes: a .sql file run
/// as a script into a fresh .db.
/// </summary>
static class DataFolder
{
	public static string Path
	{
		get
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(System.IO.Path.Combine(dir, "Game.sln")))
				dir = System.IO.Path.GetDirectoryName(dir);
			return System.IO.Path.Combine(dir, "data");
		}
	}

	public static void BuildDb(string sqlFile, string dbFile)
	{
		File.Delete(dbFile);
		using (var connection = new SqliteConnection("Data Source=" + dbFile + ";Pooling=False"))
		{
			connection.Open();
			using (var command = connection.CreateCommand())
			{
				command.CommandText = File.ReadAllText(sqlFile);
				command.ExecuteNonQuery();
			}
		}
	}

	/// <summary>Each data/*.sql built into its .db in a new folder; the .db paths.</summary>
	public static string[] BuildDbs()
	{
		string dir = NewDir();
		return Array.ConvertAll(Directory.GetFiles(Path, "*.sql"), sql =>
		{
			string db = System.IO.Path.Combine(dir, System.IO.Path.GetFileNameWithoutExtension(sql) + ".db");
			BuildDb(sql, db);
			return db;
		});
	}

	public static string NewDir()
	{
		string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}
