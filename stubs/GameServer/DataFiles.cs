// Stand-in for the game's data (download) server: serves data/, builds each .sql into a .db, lists files in info.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace GameServer
{
	public sealed class DataFiles
	{
		public string Dir { get; }
		readonly string dbDir = Path.Combine(Path.GetTempPath(), "GameServer-db-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N"));
		readonly Dictionary<string, DateTime> built = new Dictionary<string, DateTime>();
		Dictionary<string, string> files = new Dictionary<string, string>(); // served path -> file on disk
		readonly object gate = new object();
		readonly string serverDb;   // the server's own tables (ServerData.sql), not served

		public DataFiles(string dir)
		{
			Dir = Path.GetFullPath(dir);
			foreach (var old in Directory.GetDirectories(Path.GetTempPath(), "GameServer-db-*"))   // left by servers that were killed
				if (int.TryParse(Path.GetFileName(old).Split('-')[2], out int pid) && !Running(pid))
					try { Directory.Delete(old, true); } catch (Exception) { }
			Directory.CreateDirectory(dbDir);
			serverDb = Path.Combine(dbDir, "Server.db");
			using (var r = new StreamReader(typeof(DataFiles).Assembly.GetManifestResourceStream("ServerData.sql")))
				Exec(serverDb, r.ReadToEnd());
			Scan();
		}

		/// <summary>Removes the built databases.</summary>
		public void Delete()
		{
			try { Directory.Delete(dbDir, true); } catch (IOException) { }
		}

		static bool Running(int pid)
		{
			try { return !System.Diagnostics.Process.GetProcessById(pid).HasExited; } catch (ArgumentException) { return false; }
		}

		public static string FindDataDir()
		{
			string env = Environment.GetEnvironmentVariable("DATA_DIR");
			if (!string.IsNullOrEmpty(env)) return env;
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "Game.sln")) && Directory.Exists(Path.Combine(d.FullName, "data")))
						return Path.Combine(d.FullName, "data");
			return Path.Combine(Directory.GetCurrentDirectory(), "data");
		}

		/// <summary>Path of the .db built from data's `name`.sql, e.g. Db("CharData.db") finds "[X]CharData.db".</summary>
		public string Db(string suffix)
		{
			lock (gate) return files.Where(f => f.Key.EndsWith(suffix)).Select(f => f.Value).FirstOrDefault();
		}

		/// <summary>The served files (rebuilding changed .sql), path relative to /data/ → disk path.</summary>
		public Dictionary<string, string> Scan()
		{
			lock (gate)
			{
				var map = new Dictionary<string, string>();
				if (Directory.Exists(Dir))
					foreach (var full in Directory.GetFiles(Dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
					{
						string rel = Path.GetRelativePath(Dir, full).Replace('\\', '/');
						string name = Path.GetFileName(full);
						if (name.StartsWith(".") || name.EndsWith(".md") || rel == "aos/info.json" || rel == "ios/info.json") continue;
						if (name.EndsWith(".sql"))
						{
							string dbRel = rel.Substring(0, rel.Length - 4) + ".db";
							map[dbRel] = Build(full, dbRel);
						}
						else if (!map.ContainsKey(rel)) map[rel] = full;
					}
				return files = map;
			}
		}

		string Build(string sqlFile, string dbRel)
		{
			string db = Path.Combine(dbDir, dbRel.Replace('/', Path.DirectorySeparatorChar));
			DateTime t = File.GetLastWriteTimeUtc(sqlFile);
			if (built.TryGetValue(db, out var old) && old == t && File.Exists(db)) return db;
			Directory.CreateDirectory(Path.GetDirectoryName(db));
			Exec(db, File.ReadAllText(sqlFile));
			built[db] = t;
			return db;
		}

		static void Exec(string db, string sql)
		{
			if (File.Exists(db)) File.Delete(db);
			using var c = new SqliteConnection("Data Source=" + db + ";Pooling=False");
			c.Open();
			using var cmd = c.CreateCommand();
			cmd.CommandText = sql;
			cmd.ExecuteNonQuery();
		}

		public static string GitSha(byte[] bytes)
		{
			byte[] head = Encoding.UTF8.GetBytes("blob " + bytes.Length + "\0");
			return Convert.ToHexString(SHA1.HashData(head.Concat(bytes).ToArray())).ToLowerInvariant();
		}

		public string InfoJson()
		{
			var list = new List<object>();
			var all = new StringBuilder();
			foreach (var f in Scan())
			{
				byte[] b = File.ReadAllBytes(f.Value);
				string sha = GitSha(b);
				all.Append(sha);
				string url = string.Join("/", f.Key.Split('/').Select(Uri.EscapeDataString));
				list.Add(new { origin = "gamedata/data/" + f.Key, basename = Path.GetFileName(f.Key), gitsha = sha, filePath = url, size = b.Length, cdnUrl = "" });
			}
			string version = GitSha(Encoding.UTF8.GetBytes(all.ToString())).Substring(0, 8);
			return JsonConvert.SerializeObject(new { files = list, gamedata_version = version, asset_version = version }, Formatting.Indented);
		}

		/// <summary>Bytes served at /data/`rel`, or null.</summary>
		public byte[] Get(string rel)
		{
			if (rel == "aos/info.json" || rel == "ios/info.json") return Encoding.UTF8.GetBytes(InfoJson());
			string file;
			lock (gate) files.TryGetValue(rel, out file);
			if (file == null) { Scan(); lock (gate) files.TryGetValue(rel, out file); }
			return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
		}

		/// <summary>Rows of a query on the master-data database whose name ends with `dbSuffix`; values as parameters.</summary>
		public List<Dictionary<string, object>> Rows(string dbSuffix, string sql, params object[] args)
		{
			var rows = new List<Dictionary<string, object>>();
			string db = dbSuffix == "Server.db" ? serverDb : Db(dbSuffix);
			if (db == null) return rows;
			using var c = new SqliteConnection("Data Source=" + db + ";Mode=ReadOnly;Pooling=False");
			c.Open();
			using var cmd = c.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), args[i]);
			try
			{
				using var r = cmd.ExecuteReader();
				while (r.Read())
				{
					var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					for (int i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
					rows.Add(row);
				}
			}
			catch (SqliteException e) { Console.WriteLine("GameServer: master data query failed: " + e.Message); }
			return rows;
		}
	}
}
