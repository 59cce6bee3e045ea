using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Static helpers that map SQLite rows to and from plain classes by reflection, using public field
/// names as column names and the class name as the table name.
/// </summary>
public class SqliteHelper
{
	public static Sqlite gamedataDB;

	public SqliteHelper ()
	{

	}

	public static string GetGamedataDBConnStr() {
		string gamedataDbname = "/GameData.db";
		return "URI=file:" + UnityEngine.Application.persistentDataPath + gamedataDbname;
	}	

	/// <summary>
	/// Doubles single quotes so a value can sit inside a '...' SQL literal; null passes through as
	/// null, which string.Format renders as an empty string.
	/// </summary>
	private static string EscapeSqlValue(object value)
	{
		if (value == null) {
			return null;
		}
		return value.ToString().Replace("'", "''");
	}

	/// <summary>
	/// Reader의 정보를 얻어 클래스의 Reflection을 통해서 값을 채워
	/// 클래스 인스턴스로 리턴한다. 필드의 Type에 의존적이다.
	/// 새로운 필드 타입이 추가될 때 SqliteHelper를 수정해 주도록 한다. 
	/// </summary>
	/// <returns>The row to class.</returns>
	/// <param name="reader">Reader.</param>
	public static T BindRowToClass<T>(IDataReader reader,bool convertContents=true)
		where T : new()
	{

		T lhs = new T ();
		Type type = lhs.GetType ();

		FieldInfo[] fields = type.GetFields ();
		foreach (FieldInfo fieldInfo in fields) {
			// Fields with no matching column are skipped, so a class may hold fields the table
			// lacks.
			object rhs = null;
			try{
				rhs = reader [fieldInfo.Name];
			}catch (Exception){
				continue;
			}


			try{
				// SQLite returns integers as long, so bool and int fields unbox to long first; a
				// column stored as another type throws here.
				if(fieldInfo.FieldType == typeof(bool)){
					fieldInfo.SetValue(lhs,((long)rhs!=0));
				}else if (fieldInfo.FieldType == typeof(int)) {
					fieldInfo.SetValue (lhs, (int)(long)rhs);
				}else if (fieldInfo.FieldType == typeof(string)) {

					// convert text => \n  to \n
					string str = null;
					// Undoes the escaping in stored text: a literal backslash-n becomes a newline,
					// backslash-t a tab, and a doubled quote one quote. For example "a\\nb"
					// becomes "a" and "b" on two lines.
					if(convertContents==true){
						str = ((string)rhs).Replace("\\n", "\n");
						str = str.Replace ("\\t","\t");
						str = str.Replace ("''","'"); // escape sql
					}else{
						str = (string)rhs;
					}

					fieldInfo.SetValue(lhs,str);
				}else{
					

					// Any other field type is assigned as read, except that a double read into a
					// float field is narrowed; otherwise the column type must match exactly.
					fieldInfo.SetValue (lhs, (fieldInfo.FieldType == typeof(float) && rhs is double) ? (object)Convert.ToSingle(rhs) : rhs);
				}
			}catch (Exception ex){

				// Only ArgumentException, a type mismatch from SetValue, is logged and rethrown;
				// other failures, such as a failed cast, leave the field at its default and the
				// row is still returned.
				if(ex is ArgumentException){
					Debug.LogError(string.Format("invalid type. {0}.{1} is {2}. excel data is {3}", type.Name, fieldInfo.Name, fieldInfo.FieldType, rhs.GetType().Name));
					throw ex;
				}
			}
		}
		return lhs;
	}

	/// <summary>
	/// 테이블을 읽어 List로 리턴한다.
	/// db컬럼에 새로운 필드가 추가될 때는 .cs 소스파일에 필드를 추가해 주도록 한다.
	/// [SqliteHelper.cs] {
	/// SqliteHelper.bindRowToClass()에 타입별 컬럼 초기화 로직 추가
	/// }
	/// </summary>
	/// <returns>The table list.</returns>
	/// <param name="db">Db.</param>
	/// <param name="tablename">Tablename.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static List<T> GetTableToList<T>(Sqlite db,string tablename) where T : new(){
		if (db==null) {
			throw new System.ArgumentNullException("db connection lost");
		}

		if (string.IsNullOrEmpty(tablename)) {
			throw new System.ArgumentException("invalid table name");
		}

		// The list is created on the first row, so an empty table returns null rather than an
		// empty list.
		List<T> list = null;
		QueryResult qResult = null;
		// The table name is put into the SQL as given, with no escaping.
		string query = string.Format ("select * from {0}", tablename);

		try{
			qResult = db.ExecuteQuery(query);

			foreach (IDataReader reader in qResult) {
				if(list == null){
					list = new List<T>();
				}
				T data = BindRowToClass<T> (reader);
				list.Add (data);
			}

		}catch (Exception ex){
			throw ex;
		}finally 
		{
			// Disposing in finally releases the reader even when binding a row throws.
			if (qResult!=null) {
				qResult.Dispose();
				qResult = null;
			}
		}
		return list;
	}

	/// <summary>
	/// gsheet2sql.py로 컴파일된 sqlite 파일을  C# Dictionary의 key, C# Class로 구성된 여러개의 Collection으로 리턴한다.
	/// </summary>
	/// <returns>The table to dictionary.</returns>
	/// <param name="db">Db.</param>
	/// <param name="tablename">Tablename.</param>
	/// <param name="keyColumnName">Key column name.</param>
	/// <typeparam name="T1">dictionary에 입력될 c# key의 형</typeparam>
	/// <typeparam name="T2">table 열을 바인딩할 c# Class</typeparam>
	public static Dictionary<T1,T2> GetTableToDictionary<T1,T2>(Sqlite db,string tablename,string keyColumnName) where T2 : new(){

		if (db==null) {
			throw new System.ArgumentNullException("db connection lost");
		}

		if (string.IsNullOrEmpty(tablename)) {
			throw new System.ArgumentException("invalid tablename");
		}

		if (string.IsNullOrEmpty(tablename)) {
			throw new System.ArgumentException("invalid keycolumnName");
		}

		// As with the list version, an empty table returns null.
		Dictionary<T1,T2> dictionary = null;
		QueryResult qResult = null;
		string query = string.Format ("select * from {0}", tablename);

		try{
			qResult = db.ExecuteQuery(query);

			foreach (IDataReader reader in qResult) {
				if(dictionary == null){
					dictionary = new Dictionary<T1, T2>();
				}

				T2 data = BindRowToClass<T2> (reader);

				// keyColumnName is dictionary key
				object key = reader[keyColumnName];
        
				// Rows whose key column is an empty string are left out of the dictionary.
				if (key.Equals(string.Empty)) {
					continue;
				}

                // Integer keys come back as long, so for int they are converted before the
                // unboxing cast below, which would otherwise fail.
                if(typeof(T1) == typeof(int))
                {
                    key = Convert.ToInt32(key);
                }

				// A repeated key throws and stops the whole load instead of overwriting the
				// earlier row.
				if(dictionary.ContainsKey((T1)key)){
					throw new ArgumentException(String.Format("An element with same key already exists in the dictionary. Table Name = {0} , key = {1}",
						tablename,
						key));
				}
				
				dictionary.Add ((T1)key, data);
			}

		}catch (Exception ex){
			throw ex;
		}finally 
		{
			if (qResult!=null) {
				qResult.Dispose();
				qResult = null;
			}
		}
		return dictionary;
	}

	/// <summary>
	/// 테이블의 특정 열의 조건으로 행을 조회한다.
	/// </summary>
	/// <returns>The row.</returns>
	/// <param name="db">Db.</param>
	/// <param name="tablename">Tablename.</param>
	/// <param name="columnname">Columnname.</param>
	/// <param name="columnValue">Column value.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T GetRow<T>(Sqlite db,string tablename,string columnname, object columnValue) where T :new(){
		T row = default(T);
		QueryResult qResult = null;
		// The value is escaped and quoted, so it is compared as text; SQLite type affinity lets
		// numeric columns still match.
		string query = string.Format ("select * from {0} where {1} = '{2}'", tablename, columnname, EscapeSqlValue(columnValue));

		try{
			qResult = db.ExecuteQuery(query);

			foreach (IDataReader reader in qResult) {
				// Only the first matching row is bound; with no match the default of T, null for
				// classes, is returned.
				return BindRowToClass<T> (reader); // return first found row
			}

		}catch (Exception ex){
			throw ex;
		}finally 
		{
			if (qResult!=null) {
				qResult.Dispose();
				qResult = null;
			}
		}
		return row;
	}

    /// <summary>
    /// 테이블의 특정 열의 조건으로 row를 조회, 특정 열의 값이 int타입일때 사용
    /// </summary>
    /// <returns>The Int(Column value).</returns>
    /// <param name="db">Db.</param>
    /// <param name="tablename">Tablename.</param>
    /// <param name="columnname">Columnname.</param>
    /// <param name="columnValue">Column value.</param>
    /// <param name="rowValue">Row value.</param>
    public static int GetInt(Sqlite db, string tablename, string columnname, object columnValue, string rowValue)
    {
        QueryResult qResult = null;
        string query = string.Format("select * from {0} where {1} = '{2}'", tablename, columnname, EscapeSqlValue(columnValue));

        try
        {
            qResult = db.ExecuteQuery(query);

            foreach (IDataReader reader in qResult)
            {
                // Returns the column named by rowValue from the first matching row as int. Text is
                // parsed, and -1 is returned for no row or any other stored type, so -1 cannot
                // tell a missing row from a real -1.
                if (reader[rowValue] is Int64)
                {
                    return Convert.ToInt32(reader[rowValue]); // return first found row
                }
                    
                else if (reader[rowValue] is string)
                {
                    return Convert.ToInt32(reader[rowValue]);
                }
                else
                {
                    return -1;
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            if (qResult != null)
            {
                qResult.Dispose();
                qResult = null;
            }
        }
        return -1;
    }

	/// <param name="db">Db.</param>
	/// <param name="tablename">Tablename.</param>
	/// <param name="columnname">Columnname.</param>
	/// <param name="columnValue">Column value.</param>
	public static List<T> GetRows<T>(Sqlite db,string tablename,string columnname, object columnValue) where T :new(){
		// Returns null, not an empty list, when no row matches.
		List<T> list = null;
		QueryResult qResult = null;
		string query = string.Format ("select * from {0} where {1} = '{2}'", tablename, columnname, EscapeSqlValue(columnValue));
		try{
			qResult = db.ExecuteQuery(query);

			foreach (IDataReader reader in qResult) {
				if(list==null){
					list = new List<T>();
				}
				T data = BindRowToClass<T> (reader);
				list.Add (data);
			}


		}catch (Exception ex){
			throw ex;
		}finally 
		{
			if (qResult!=null) {
				qResult.Dispose();
				qResult = null;
			}
		}
		return list;
	}

	public static List<T> GetRowsByLike<T>(Sqlite db,string tablename,string columnname, object columnValue) where T :new(){
		List<T> list = null;
		QueryResult qResult = null;
		// The value is used as a LIKE pattern, so the caller supplies any % or _ wildcards.
		string query = string.Format ("select * from {0} where {1} like '{2}'", tablename, columnname, EscapeSqlValue(columnValue));
		try{
			qResult = db.ExecuteQuery(query);

			foreach (IDataReader reader in qResult) {
				if(list==null){
					list = new List<T>();
				}
				T data = BindRowToClass<T> (reader);
				list.Add (data);
			}


		}catch (Exception ex){
			throw ex;
		}finally 
		{
			if (qResult!=null) {
				qResult.Dispose();
				qResult = null;
			}
		}
		return list;
	}	

	/// <summary>
	/// Drops the table.
	/// </summary>
	/// <param name="sqlite">Sqlite.</param>
	/// <param name="tablename">Class name that is data.</param>
	public static void DropTable(Sqlite sqlite,string tablename){
		sqlite.ExecuteNonQuery(string.Format("drop table {0}",tablename));
	}

	public static void CreateTable(Sqlite sqlite, Type type, bool forceCreate)
	{
		// The table takes the class name, which is the name InsertRow and LoadData use later.
		string tablename = type.Name;
		bool existsTable = checkTableExist(sqlite,tablename);

		if (existsTable) {
			if(forceCreate){
				DropTable(sqlite,tablename);
			}else{
				return;
			}
		}

		string createTableCmd = "CREATE TABLE " + tablename + "(";
		bool isfirst = true;

		foreach(FieldInfo fieldInfo in type.GetFields()){

			if(isfirst==false){
				createTableCmd += ",";
			}
			createTableCmd += fieldInfo.Name + " ";

			Type fieldType = fieldInfo.FieldType;

			if (fieldType == typeof(int))
			{
				createTableCmd += "INTEGER";
			}
			else if (fieldType == typeof(string))
			{
				createTableCmd += "TEXT";
			}
			else if (fieldType == typeof(float)) {
				createTableCmd += "REAL";
			}
			else if (fieldType == typeof(double)) {
				createTableCmd += "REAL";
			}
			else if (fieldType == typeof(long)) {
				createTableCmd += "INTEGER";
			}else if (fieldType == typeof(bool)) {
				createTableCmd += "INTEGER";
			}else
			{
				// Fields of other types get no column, so the column count can
				// differ from the field count.
				continue;
			}
			isfirst = false;
		}
		createTableCmd += ");";
		sqlite.ExecuteNonQuery (createTableCmd);
	}

	/// <summary>
	/// Inserts the row.
	/// </summary>
	/// <param name="sqlite">Sqlite.</param>
	/// <param name="someclass">Someclass.</param>
	public static void InsertRow(Sqlite sqlite,object someclass){
		Type type = someclass.GetType ();
		string tablename = type.Name;

		// Values are listed in field order with no column names, so the table must have exactly
		// these fields in this order. A class with a field of a type CreateTable skips therefore
		// fails against a table built by CreateTable.
		string insertCommand = "INSERT INTO " + tablename + " values(";
		bool isFirst = true;
		foreach(FieldInfo fieldInfo in type.GetFields()){

			if(isFirst==false){
				insertCommand += ",";
			}

			Type fieldType = fieldInfo.FieldType;

			object value = fieldInfo.GetValue(someclass);

			if(value == null){
				insertCommand += "null";

			}else if (fieldType == typeof(string))
			{
				insertCommand = insertCommand+ "'" + EscapeSqlValue(value) + "'";
			}
			else
			{
				// Non-string values go in with the invariant culture, and bool as 1 or 0.
				insertCommand += value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			isFirst = false;
		}

		insertCommand += ");";

		sqlite.ExecuteNonQuery (insertCommand);


	}

	public static void InsertOrReplace(Sqlite sqlite,object someclass){
		Type type = someclass.GetType ();
		string tablename = type.Name;

		// Replaces a row only where the table has a primary or unique key; CreateTable declares
		// none, so on such tables this simply appends.
		string insertCommand = "insert or replace into " + tablename + " values(";
		bool isFirst = true;
		foreach(FieldInfo fieldInfo in type.GetFields()){

			if(isFirst==false){
				insertCommand += ",";
			}

			Type fieldType = fieldInfo.FieldType;

			object value = fieldInfo.GetValue(someclass);

			if(value == null){
				insertCommand += "null";

			}else if (fieldType == typeof(string))
			{
				insertCommand = insertCommand+ "'" + EscapeSqlValue(value) + "'";
			}
			else
			{
				insertCommand += value is bool ? ((bool)value ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			isFirst = false;
		}

		insertCommand += ");";

		sqlite.ExecuteNonQuery (insertCommand);
	}

	public static bool checkTableExist(Sqlite sqlite,string tablename){
		string sqlquery = string.Format("SELECT count(name) FROM sqlite_master WHERE type = 'table' AND name = '{0}';",EscapeSqlValue(tablename));
		QueryResult queryResult = sqlite.ExecuteQuery (sqlquery);
		try{
			// count() always yields one row, so Read is not checked.
			queryResult.reader.Read ();
			long exist = (long) queryResult.reader [0]; 
			return exist==0?false:true; 
		}finally{
			queryResult.Dispose();
		}
	}

	public static void SaveData<T>(Sqlite sqlite,List<T> classList) where T : new
	(){
		// Drops and recreates the table, so any rows already stored for T are lost.
		SqliteHelper.CreateTable (sqlite, typeof(T), true);

		foreach (T value in classList) {
			InsertRow(sqlite,value);
		}
	}

	public static List<T> LoadData<T>(Sqlite sqlite) where T : new
	(){
		
		List<T> list = new List<T>();
		QueryResult queryResult = sqlite.ExecuteQuery (string.Format("select * from {0}",typeof(T).Name));

		// Unlike GetTableToList, this returns an empty list for an empty table.
		try{
			foreach(IDataReader reader in queryResult){

				T data = default(T);

				data = SqliteHelper.BindRowToClass<T> (reader);

				list.Add (data);
			}
		}finally{
			queryResult.Dispose();
		}

		return list;
	}

}
