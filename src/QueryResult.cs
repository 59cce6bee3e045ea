using System;
using System.Collections;
using System.Data;

/// <summary>
/// The rows of one query: foreach steps the reader one row at a time and hands out the reader
/// itself. Dispose closes the reader.
/// </summary>
public class QueryResult : IEnumerable, IDisposable
{
	public IDataReader reader;

	public QueryResult(IDataReader reader)
	{
		this.reader = reader;
	}

	public IEnumerator GetEnumerator()
	{
		while (reader.Read())
		{
			yield return reader;
		}
	}

	public void Dispose()
	{
		reader.Dispose();
	}
}
