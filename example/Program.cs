using System;
using System.IO;
using Devart.Data.SQLite;

namespace CommonElements.Example
{
	/// <summary>
	/// Imports an icon suite into a new database and searches it, as a caller of the library does
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Entry point
		/// </summary>
		/// <param name="args">The icon suite directory and the search text</param>
		public static void Main(string[] args)
		{
			string app_path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(app_path);

			//The caller's install creates the tables before the first use
			SQLiteConnectionStringBuilder connectionStringBuilder = new SQLiteConnectionStringBuilder();
			connectionStringBuilder.DataSource = Path.Combine(app_path, "icons.sqlite");
			connectionStringBuilder.FailIfMissing = false;
			SQLiteConnection connection = new SQLiteConnection(connectionStringBuilder.ConnectionString);
			connection.Open();
			SQLiteCommand command = connection.CreateCommand();
			command.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql"));
			command.ExecuteNonQuery();
			connection.Close();

			DatabaseHandler handler = new DatabaseHandler(app_path, Path.GetFullPath(args[0]));
			handler.InitializeTypes();
			handler.LoadMetaFiles((current, total) => Console.WriteLine("Metadata {0}/{1}", current, total));
			handler.LoadIcons((current, total) => Console.WriteLine("Files {0}/{1}", current, total));
			handler.CalculateThumbnails();

			foreach (AppIconItem item in handler.MakeSearch(args[1], -1, OSTypes.ALL, "All Icons"))
			{
				Console.WriteLine("{0} size {1} {2} {3} id {4}: {5} bytes, thumbnail {6} bytes", item.RelativePath, item.Size, item.Type, item.OS, item.ID,
					handler.GetFileData(item.ID)?.Length ?? 0, handler.GetThumbData(item.ID)?.Length ?? 0);
			}
		}
	}
}
