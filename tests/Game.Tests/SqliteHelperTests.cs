/*
 * Checks that the Sqlite wrapper's table readers build one object per row by matching column names
 * to public field names. Each test makes its own database through Open, reads it with
 * GetTableToList or GetTableToDictionary, and closes the connection before asserting.
 */
using System;
using System.IO;
using Xunit;

public class SqliteHelperTests
{
	public class Row
	{
		public bool flag;
		public int count;
		public string name;
		public string notInTable;
	}

	public class RatioRow
	{
		public double ratio;
	}

	/// <summary>
	/// Each call gets a fresh directory from DataFolder.NewDir, so tests never share a database
	/// file.
	/// </summary>
	static Sqlite Open(string script)
	{
		string file = Path.Combine(DataFolder.NewDir(), "t.db");
		var db = new Sqlite();
		db.OpenSqlite("URI=file:" + file);
		db.ExecuteNonQuery(script);
		return db;
	}

	[Fact]
	public void BindsBoolIntAndStringColumnsByFieldName()
	{
		// Inside the SQL literal the name holds backslash-n, backslash-t and a doubled apostrophe,
		// which the reader must turn into a newline, a tab and one apostrophe. Column other has no
		// field and field notInTable has no column.
		var db = Open("CREATE TABLE t (name TEXT, count INTEGER, flag INTEGER, other TEXT);" +
			"INSERT INTO t VALUES ('two\\nlines\\tand it''''s', 7, 1, 'x');" +
			"INSERT INTO t VALUES ('plain', -3, 0, 'y');");
		var list = db.GetTableToList<Row>("t");
		db.CloseSqlite();

		Assert.Equal(2, list.Count);
		Assert.True(list[0].flag);
		Assert.Equal(7, list[0].count);
		Assert.Equal("two\nlines\tand it's", list[0].name);
		Assert.Null(list[0].notInTable);
		Assert.False(list[1].flag);
		Assert.Equal(-3, list[1].count);
		Assert.Equal("plain", list[1].name);
	}

	[Fact]
	public void DictionaryIsKeyedByTheKeyColumn()
	{
		var db = Open("CREATE TABLE t (name TEXT, count INTEGER, flag INTEGER);" +
			"INSERT INTO t VALUES ('a', 1, 0); INSERT INTO t VALUES ('b', 2, 1); INSERT INTO t VALUES ('', 3, 1);");
		var byCount = SqliteHelper.GetTableToDictionary<int, Row>(db, "t", "count");
		var byName = db.GetTableToDictionary<string, Row>("t", "name");
		db.CloseSqlite();

		Assert.Equal("b", byCount[2].name);
		Assert.Equal(3, byCount.Count);
		Assert.Equal(2, byName.Count);
		Assert.True(byName["b"].flag);
	}

	[Fact]
	public void EmptyTableGivesNull()
	{
		var db = Open("CREATE TABLE t (name TEXT, count INTEGER, flag INTEGER);");
		Assert.Null(db.GetTableToList<Row>("t"));
		Assert.Null(db.GetTableToDictionary<string, Row>("t", "name"));
		db.CloseSqlite();
	}

	[Fact]
	public void ColumnOfAnotherTypeThanTheFieldThrows()
	{
		var db = Open("CREATE TABLE t (ratio TEXT); INSERT INTO t VALUES ('0.5');");
		// A TEXT column is not converted into a double field, even when its text reads as a
		// number.
		Assert.Throws<ArgumentException>(() => db.GetTableToList<RatioRow>("t"));
		db.CloseSqlite();
	}
}
