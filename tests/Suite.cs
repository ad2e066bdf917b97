using System;
using System.IO;
using System.Text;
using Devart.Data.SQLite;

namespace CommonElements.Tests
{
	/// <summary>
	/// A new app folder with src/schema.sql applied, a small icon suite and a handler over them.
	/// Every present file holds its own name; /EPS/Arrows/arrow-up.eps is listed but missing.
	/// </summary>
	internal class Suite
	{
		public const string Json = """
			[
				{ "id": 1, "platform": "ios", "created": 100, "name": "arrow-left", "category": "Arrows", "tags": ["arrow", "left"],
				  "files": { "png": { "16": "/PNG/16/Arrows/arrow-left-16.png", "32": "/PNG/32/Arrows/arrow-left-32.png", "64": "/PNG/64/Arrows/arrow-left-64.png" }, "svg": "/SVG/Arrows/arrow-left.svg" } },
				{ "id": 2, "platform": "ios", "created": 300, "name": "arrow-up", "category": "Arrows", "tags": ["arrow", "up"],
				  "files": { "png": { "32": "/PNG/32/Arrows/arrow-up-32.png" }, "eps": "/EPS/Arrows/arrow-up.eps" } },
				{ "id": 3, "platform": "windows", "created": 200, "name": "home", "category": "Buildings", "tags": ["house"],
				  "files": { "png": { "128": "/PNG/128/Buildings/home-128.png" } } }
			]
			""";

		public readonly string IconsPath;
		public readonly DatabaseHandler Handler;
		private readonly SQLiteConnection Connection;

		public Suite()
		{
			string app_path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			IconsPath = Path.Combine(app_path, "suite");
			Directory.CreateDirectory(IconsPath);
			File.WriteAllText(Path.Combine(IconsPath, "icons.json"), Json);
			foreach (string file in new[] { "iOS7/PNG/16/Arrows/arrow-left-16.png", "iOS7/PNG/32/Arrows/arrow-left-32.png", "iOS7/PNG/64/Arrows/arrow-left-64.png",
				"iOS7/SVG/Arrows/arrow-left.svg", "iOS7/PNG/32/Arrows/arrow-up-32.png", "Windows8/PNG/128/Buildings/home-128.png" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(IconsPath, file)));
				File.WriteAllBytes(Path.Combine(IconsPath, file), Data(Path.GetFileName(file)));
			}

			SQLiteConnectionStringBuilder connectionStringBuilder = new SQLiteConnectionStringBuilder();
			connectionStringBuilder.DataSource = Path.Combine(app_path, "icons.sqlite");
			connectionStringBuilder.FailIfMissing = false;
			Connection = new SQLiteConnection(connectionStringBuilder.ConnectionString);
			Connection.Open();
			Query(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
			Handler = new DatabaseHandler(app_path, IconsPath);
		}

		/// <summary>
		/// The suite imported: metadata, then the files of every platform
		/// </summary>
		public static Suite Loaded()
		{
			Suite suite = new Suite();
			suite.Handler.LoadMetaFiles();
			suite.Handler.LoadIcons();
			return suite;
		}

		public static byte[] Data(string filename)
		{
			return Encoding.ASCII.GetBytes(filename);
		}

		/// <summary>
		/// The first value of a query on the database file, or null; :name takes the given name
		/// </summary>
		public object Query(string sql, string name = null)
		{
			SQLiteCommand command = Connection.CreateCommand();
			command.CommandText = sql;
			command.Parameters.Add("name", name);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				return reader.Read() ? reader[0] : null;
			}
		}

		public long FileID(string filename)
		{
			return (long)Query("select id from files where filename = :name", filename);
		}
	}
}
