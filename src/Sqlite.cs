using System.Collections.Generic;
using Microsoft.Data.Sqlite;

/// <summary>
/// One open SQLite database file. OpenSqlite takes a "URI=file:path" string. Queries are plain SQL
/// text; ExecuteQuery hands the rows back as a QueryResult.
/// </summary>
public class Sqlite
{
	private SqliteConnection connection;

	public void OpenSqlite(string path)
	{
		// No pooling, so CloseSqlite really releases the file and it can be deleted.
		SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
		builder.DataSource = path.Replace("URI=file:", "");
		builder.Pooling = false;
		connection = new SqliteConnection(builder.ToString());
		connection.Open();
	}

	public void CloseSqlite()
	{
		connection.Close();
	}

	public QueryResult ExecuteQuery(string query)
	{
		SqliteCommand command = connection.CreateCommand();
		command.CommandText = query;
		return new QueryResult(command.ExecuteReader());
	}

	public void ExecuteNonQuery(string query)
	{
		using (SqliteCommand command = connection.CreateCommand())
		{
			command.CommandText = query;
			command.ExecuteNonQuery();
		}
	}

	// MasterData reads its tables through these instance calls; SqliteHelper does the work.
	public List<T> GetTableToList<T>(string tablename) where T : new()
	{
		return SqliteHelper.GetTableToList<T>(this, tablename);
	}

	public Dictionary<T1, T2> GetTableToDictionary<T1, T2>(string tablename, string keyColumnName) where T2 : new()
	{
		return SqliteHelper.GetTableToDictionary<T1, T2>(this, tablename, keyColumnName);
	}
}
