using System;
using System.IO;
using System.Collections.Generic;
using Devart.Data.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace CommonElements
{
	/// <summary>
	/// Handler to read and write to the database
	/// </summary>
	public class DatabaseHandler
	{
		//The path to the icons and the directory of the database file
		private string IconsRootPath, ApplicationPath;
		//The connection to the database
		private SQLiteConnection mConnection;
		/// <summary>
		/// Static, so the transaction opened by StartTransaction is shared by every
		/// DatabaseHandler.
		/// </summary>
		private static SQLiteTransaction _GlobalTransaction;
		/// <summary>
		/// Progress reporting delegate
		/// </summary>
		public delegate void ProgressDelegate(int currentObject, int totalObjects);
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="app_path">The directory containing the database file</param>
		/// <param name="icons_path">The path to the iconsuite directory</param>
		public DatabaseHandler(string app_path, string icons_path)
		{
			this.IconsRootPath = icons_path;
			this.ApplicationPath = app_path;
			SQLiteConnectionStringBuilder connectionStringBuilder = new SQLiteConnectionStringBuilder();

			// The database file is icons.sqlite inside app_path. With FailIfMissing false, an
			// absent file is created empty, and no schema is created here.
			connectionStringBuilder.DataSource = ApplicationPath + "/icons.sqlite";
			connectionStringBuilder.FailIfMissing = false;
			connectionStringBuilder.Locking = LockingMode.Normal;
            // Full auto-vacuum returns freed pages to the file when data rows are deleted.
            connectionStringBuilder.AutoVacuum = AutoVacuumMode.Full;
            connectionStringBuilder.ConnectionTimeout = 20;

			mConnection = new SQLiteConnection(connectionStringBuilder.ConnectionString);
			mConnection.Open();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~DatabaseHandler()
		{
			// The connection stays open for the object's lifetime and is closed only when the
			// finalizer runs.
			mConnection.Close();
		}
		/// <summary>
		/// Load all the icons of the icon suite
		/// </summary>
		/// <param name="pDelegate">The progress reporting delegate</param>
		public void LoadIcons(ProgressDelegate pDelegate = null, OSTypes icons_ostype = OSTypes.ALL, string initial_path = "")
		{


			// One transaction covers every platform, and Commit runs only after all of them are
			// processed.
			SQLiteTransaction transaction = mConnection.BeginTransaction();

			foreach (var platform in GetAllPlatforms())
			{
				// Counted before the platform filter and reset for each platform, so progress
				// starts again at 1 per platform. The count covers every file row, present or not,
				// which equals the rows the loop reads.
				int totalCount = CountFilesPerPlatform(platform.Key);
				int currentCount = 0;

				string icons_path;
				if (icons_ostype != OSTypes.ALL)
				{
					icons_path = initial_path;
				}
				else
				{
					icons_path = IconsRootPath;
				}
				// Platforms are recognised by their stored title, and any other title is skipped.
				// With ALL, each platform reads from its own subdirectory of IconsRootPath. With
				// one OS type, initial_path is used unchanged and only the matching platform is
				// processed.
				switch (platform.Value)
				{
				case "windows":
					if (icons_ostype == OSTypes.ALL)
						icons_path += "/Windows8/";
					if (icons_ostype != OSTypes.ALL && icons_ostype != OSTypes.WIN8)
						continue;
					break;
				case "ios":
					if (icons_ostype == OSTypes.ALL)
						icons_path += "/iOS7/";
					if (icons_ostype != OSTypes.ALL && icons_ostype != OSTypes.IOS7)
						continue;
					break;
				case "android":
					if (icons_ostype == OSTypes.ALL)
						icons_path += "/Android/";

					if (icons_ostype != OSTypes.ALL && icons_ostype != OSTypes.ANDROID)
						continue;
					break;
				default:
					continue;
				}

				SQLiteCommand command = mConnection.CreateCommand();
				command.CommandText = "select f.id, f.relative_path from files f, icons i where f.icon_id = i.id and i.platform_id = :dplatform_id";
				command.Parameters.Add("dplatform_id", platform.Key);
				using (SQLiteDataReader reader = command.ExecuteReader())
				{


					//For each file in the database
					while (reader.Read())
					{
						currentCount++;

						//Report the progress
						if (pDelegate != null)
							pDelegate.Invoke(currentCount, totalCount);

						//Get the current file identifier
						long file_id = (long)reader["id"];

						//Get the absolute path of the file
						string path = icons_path + reader["relative_path"].ToString();

						//If the file exists, read it
						if (File.Exists(path))
						{
							//Read all binary data from the file
							byte[] data = File.ReadAllBytes(path);

							//Save the data into the data
							long data_id = CreateData(data);

							//Update the file to add the data
							SQLiteCommand command2 = mConnection.CreateCommand();

							// The file row now points at a new data row. CalculateThumbnails
							// copies icon_data_id, so thumbnails only follow this change when it
							// runs afterwards.
							command2.CommandText = "update files set file_exists = 1, icon_data_id = :ddata where id = :did";
							command2.Parameters.Add("did", file_id);
							command2.Parameters.Add("ddata", data_id);
							command2.ExecuteNonQuery();
						}
						//Else, mark the file as non-existent
						else
						{
							SQLiteCommand command2 = mConnection.CreateCommand();
							command2.CommandText = "update files set file_exists = 0 where id = :did";
							command2.Parameters.Add("did", file_id);
							command2.ExecuteNonQuery();
						}


					}

				} //using
			} //foreach

			transaction.Commit();
		}

		/// <summary>
		/// Upserts the file row keyed by icon, type and size, and returns its id. The id is read
		/// back by a select because the update branch produces no insert id. A result of 0 means no
		/// row matched.
		/// </summary>
		public long UpdateOrCreateFile(long icon_id, string path, long type_id, int size, int file_exists, string cid) {
			//Find the correct download file row
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "update files set relative_path = :dpath, filename = :dfilename, file_exists = :dfileexists, couchbase_id = :dcid where icon_id = :dicon_id and type_id = :dtype_id and size = :dsize";

			command.Parameters.Add("dpath", path);
			command.Parameters.Add("dfilename", Path.GetFileName(path));
			command.Parameters.Add("dicon_id", icon_id);
			command.Parameters.Add("dtype_id", type_id);
			command.Parameters.Add("dsize", size);
			command.Parameters.Add("dfileexists", file_exists);
			command.Parameters.Add("dcid", cid);

			// Zero affected rows means no row had this icon, type and size yet. When several rows
			// share the key, all are updated and the first one found is returned.
			if (command.ExecuteNonQuery() == 0)
			{
				//Could not find a corresponding file, we have to create it

				command = mConnection.CreateCommand();
				command.CommandText = "insert into files (relative_path, filename, type_id, size, file_exists, icon_id, couchbase_id) values (:dpath, :dfilename, :dtype_id, :dsize, :dfileexists, :dicon_id, :dcid)";

				command.Parameters.Add("dpath", path);
				command.Parameters.Add("dfilename", Path.GetFileName(path));
				command.Parameters.Add("dicon_id", icon_id);
				command.Parameters.Add("dtype_id", type_id);
				command.Parameters.Add("dsize", size);
				command.Parameters.Add("dfileexists", file_exists);
				command.Parameters.Add("dcid", cid);

				command.ExecuteNonQuery();
			}

			command = mConnection.CreateCommand();
			command.CommandText = "select id from files where icon_id = :dicon_id and type_id = :dtype_id and size = :dsize";
			command.Parameters.Add("dicon_id", icon_id);
			command.Parameters.Add("dtype_id", type_id);
			command.Parameters.Add("dsize", size);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					return (long)reader["id"];
				}
			}



			return 0;
		}

		/// <summary>
		/// relative_path is compared with the stored file name, not with the relative path. os
		/// values other than the three platforms return without touching the database.
		/// </summary>
		public void UpdateBinaryDataForPaid(OSTypes os, string relative_path, byte[] data)
		{
			long platform_id;
			switch (os)
			{
			case OSTypes.WIN8:
				platform_id = GetPlatformID("windows");
				break;
			case OSTypes.IOS7:
				platform_id = GetPlatformID("ios");
				break;
			case OSTypes.ANDROID:
				platform_id = GetPlatformID("android");
				break;
			default:
				return;
			}

			SQLiteTransaction transaction = mConnection.BeginTransaction ();

			try {
				//Find the file based on its name and platform
				SQLiteCommand command = mConnection.CreateCommand ();
				command.CommandText = "select f.id, f.icon_data_id from files f, icons i where f.icon_id = i.id and i.platform_id = :dplatform and f.filename = :drelative";
				command.Parameters.Add ("dplatform", platform_id);
				command.Parameters.Add ("drelative", relative_path);
				using (SQLiteDataReader reader = command.ExecuteReader ()) {
					if (reader.Read ()) {
						try {
							// Failures here, such as a NULL icon_data_id that cannot be cast to
							// long, are logged, and the new data is still written.
							DeleteData((long)reader["icon_data_id"]);
						} catch(Exception e){
							Console.WriteLine("Couldn't delete data "+e.Message);
						}

						//Update the icon
						long data_id = CreateData (data);
						SQLiteCommand command2 = mConnection.CreateCommand ();

						command2.CommandText = "update files set icon_data_id = :ddata_id, file_exists = 1 where id = :did";
						command2.Parameters.Add ("did", (long)reader ["id"]);
						command2.Parameters.Add ("ddata_id", data_id);
						command2.ExecuteNonQuery ();

					}
					else {
						//The file doesn't exist yet, we need to create it manually
						//I have to extract from the standard formatting the information
						//to recreate the file

						string title = "";
						Console.WriteLine(relative_path);
						// The name is expected as "title-size.png", "title.svg" or "title.eps".
						// Example: "home-32.png" gives title "home" and size 32, and "home.svg"
						// gives "home" and size 0.
						string type = Path.GetExtension(relative_path).Replace(".","");
						int size = 0;
						switch(type){
						case "png":
							title = relative_path.Replace("." + type, "");
							int index = title.LastIndexOf("-");
							if(index != -1){
								// A suffix after the last hyphen that is not a number throws. The
								// outer catch logs it, and nothing is written for this file.
								size = Convert.ToInt32(title.Substring(index + 1));
								title = title.Substring(0, index);
							}
							break;
						case "svg":
							title = relative_path.Replace("." + type, "");
							break;
						case "eps":
							title = relative_path.Replace("." + type, "");
							break;
						}

						//Find the identifier from the title
						SQLiteCommand command2 = mConnection.CreateCommand();
						command2.CommandText = "select i.id, m.category from icons i, meta m where i.title = :dtitle and i.meta_id = m.rowid and i.platform_id = :dplatform";
						command2.Parameters.Add("dtitle", title);
						command2.Parameters.Add("dplatform", platform_id);
						using(SQLiteDataReader reader2 = command2.ExecuteReader()){
							// Without an icon of that title on the platform, no file row is
							// created and the data is not stored.
							if(reader2.Read()){

								long icon_id = (long)reader2["id"];
								string category = reader2["category"].ToString();

								//Create the file
								string path = "/"+type.ToUpper()+"/";
								if(size > 0){
									path += size.ToString() + "/";
								}
								// Example: "home-32.png" in category "Arrows" becomes
								// "/PNG/32/Arrows/home-32.png", and "home.svg" becomes
								// "/SVG/Arrows/home.svg".
								path += string.Format("{0}/{1}", category, relative_path);

								//Create or update the file entry
								long file_id = UpdateOrCreateFile(icon_id, path, GetOrCreateType(type), size, 1,null);

								//Insert data into the database
								long data_id = CreateData(data);
								SQLiteCommand command3 = mConnection.CreateCommand ();
								command3.CommandText = "update files set icon_data_id = :ddata_id, file_exists = 1 where id = :did";
								command3.Parameters.Add("did", file_id);
								command3.Parameters.Add("ddata_id", data_id);
								command3.ExecuteNonQuery();
							}
						}
					}
				}
			} catch(Exception e){
				Console.WriteLine(e.Message);
			}

			// Commit runs even after a caught exception, so rows written before the failure are
			// kept.
			transaction.Commit();
		}

		public void UpdateBinaryDataByID(long file_id, byte[] data)
		{
			SQLiteTransaction transaction = mConnection.BeginTransaction();
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select f.id, f.icon_data_id from files f  where f.id = :did";
			command.Parameters.Add("did", file_id);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					// A NULL icon_data_id reads as an empty string, so a file without data skips
					// the delete. Errors from the delete are ignored.
					try
					{
						//delete old data
						if (reader["icon_data_id"].ToString() != "")
							DeleteData((long)reader["icon_data_id"]);
					}
					catch { }

					long data_id = CreateData(data);
					SQLiteCommand command2 = mConnection.CreateCommand();

					command2.CommandText = "update files set icon_data_id = :ddata_id, file_exists = 1 where id = :did";
					command2.Parameters.Add("did", (long)reader["id"]);
					command2.Parameters.Add("ddata_id", data_id);
					command2.ExecuteNonQuery();
				}
			}

			// An unknown file_id changes nothing, and the transaction is still committed.
			transaction.Commit();
		}
		public void CalculateThumbnails()
		{
			SQLiteTransaction transaction = mConnection.BeginTransaction();
			SQLiteCommand command = mConnection.CreateCommand();
			// Small files are their own thumbnails. This runs before the per-icon pass, which only
			// touches rows larger than 32 or of size 0.
			command.CommandText = "update files set thumb_data_id = icon_data_id where size > 0 and size <=32";
			command.ExecuteNonQuery();

			command = mConnection.CreateCommand();
			// SQLite takes the icon_data_id of this grouped query from the row that holds
			// max(size), so each icon yields the image of its largest file between 1 and 32.
			// Example: an icon with 16, 32 and 64 pixel PNGs and an SVG gives the 32 image to the
			// 64 and SVG rows.
			command.CommandText = "select icon_id, icon_data_id, max(size) from files where size <= 32 and size > 0 group by icon_id";
			using (SQLiteDataReader reader = command.ExecuteReader())
			{

				while (reader.Read())
				{
					SQLiteCommand command2 = mConnection.CreateCommand();

					// Icons with no file between 1 and 32 never reach this update, so their large
					// and unsized files keep whatever thumb_data_id they had.
					command2.CommandText = "update files set thumb_data_id = :tid where icon_id = :dicon_id and (size > 32 or size = 0)";
					// A file without data yet gives a NULL thumbnail.
					command2.Parameters.Add("tid", reader["icon_data_id"]);
					command2.Parameters.Add("dicon_id", (long)reader["icon_id"]);
					command2.ExecuteNonQuery();
				}
			}

			transaction.Commit();

		}
		/// <summary>
		/// Perform a search by text. 
		/// </summary>
		/// <param name="text">The text to search for</param>
		/// <returns>An array containing the identifiers of the matching icons</returns>
		public List<long> MakeSearch(string text)
		{
			List<long> resultIds = new List<long>();

			SQLiteCommand command = mConnection.CreateCommand();
			// text is an FTS query over all meta columns. No prefix asterisk is added, unlike in
			// the filtered search.
			command.CommandText = "select i.id from icons i, meta m where i.meta_id = m.rowid and m.meta match :param";
			command.Parameters.Add("param", text);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					resultIds.Add((long)reader[0]);
				}
			}

			return resultIds;
		}

		/// <summary>
		/// Get all the platforms of the database
		/// </summary>
		/// <returns>A list of pairs of identifier-title</returns>
		public List<KeyValuePair<long, string>> GetAllPlatforms()
		{
			List<KeyValuePair<long, string>> result = new List<KeyValuePair<long, string>>();

			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select id, title from platforms";
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add(new KeyValuePair<long, string>((long)reader[0], (string)reader[1]));
				}
			}

			return result;
		}
		/// <summary>
		/// Load all metadata files in the Icon suite
		/// </summary>
		/// <param name="lmfDelegate">The progress reporting delegate</param>
		public void LoadMetaFiles(ProgressDelegate lmfDelegate = null)
		{
			SQLiteTransaction transaction = mConnection.BeginTransaction();

			int total = 0, current = 0;

			//Count the total number of files
			string[] metaFiles = Directory.GetFiles(IconsRootPath, "*.json", SearchOption.TopDirectoryOnly);
			// This first pass parses every file only to total the icons for progress. The same
			// files are parsed again below.
			foreach (string metaFile in metaFiles)
			{
				JsonTextReader jsonFile = new JsonTextReader(new StreamReader(metaFile));
				JsonSerializer serializer = new JsonSerializer();

				// Each file must hold a JSON array of icon objects with id, platform, created,
				// name, category, tags and files.
				JArray icons = (JArray)serializer.Deserialize(jsonFile);
				jsonFile.Close();
				total += icons.Count;
			}

			//For each json file in the icon suite
			foreach (string metaFile in metaFiles)
			{

				//Get the JSON content
				JsonTextReader jsonFile = new JsonTextReader(new StreamReader(metaFile));
				JsonSerializer serializer = new JsonSerializer();

				JArray icons = (JArray)serializer.Deserialize(jsonFile);
				jsonFile.Close();

				//For each icon in the file
				foreach (JToken icon in icons)
				{
					JObject icon_object = (JObject)icon;

					//Report progress
					current++;
					if (lmfDelegate != null)
						lmfDelegate.Invoke(current, total);

					//Get information from the icon
					long id = (long)icon_object["id"];
					// An unknown platform name creates a new platform row.
					long platform_id = GetPlatformID(icon_object["platform"].ToString());
					int created = (int)icon_object["created"];
					string title = icon_object["name"].ToString();
					string category = icon_object["category"].ToString();
					string tags = "";

					//Create tags for the icon
					foreach (JToken tagToken in icon_object["tags"])
					{
						string tag = (string)tagToken;
						// Tags are kept as one string with a trailing separator, for example
						// "arrow, left, ", which goes into the searchable meta row.
						tags += tag + ", ";
						long tag_id = GetOrCreateTag(tag);
						LinkTagToIcon(id, tag_id);
					}
					//Check if the icon already exists
					SQLiteCommand existingCommand = mConnection.CreateCommand();
					existingCommand.CommandText = "select * from icons where id = " + id;
					using (SQLiteDataReader reader = existingCommand.ExecuteReader())
					{
						//If the icon doesn't exist, insert it into the database
						if (!reader.Read())
						{
							//Create meta-data for the icon
							long meta_id = this.CreateMeta(title, category, tags);

							//Insert icon into the database
							SQLiteCommand command = mConnection.CreateCommand();
							command.CommandText = "insert into icons (id, created, platform_id, meta_id, title) values (:did, :dcreated, :dplatform_id, :dmeta_id, :dtitle)";
							command.Parameters.Add("did", id);
							command.Parameters.Add("dcreated", created);
							command.Parameters.Add("dplatform_id", platform_id);
							command.Parameters.Add("dmeta_id", meta_id);
							command.Parameters.Add("dtitle", title);
							command.ExecuteNonQuery();
						}
					}

					//Remove all old files related to the icons
					SQLiteCommand removeCommand = mConnection.CreateCommand();
					// Every file row of the icon is deleted and recreated with file_exists 0 and
					// no data. It stays that way until LoadIcons or one of the update methods
					// attaches data.
					removeCommand.CommandText = "delete from files where icon_id = " + id;
					removeCommand.ExecuteNonQuery();

					//Create an entry for each related file in the database
					foreach (JToken fileToken in icon_object["files"])
					{
						JProperty file = (JProperty)fileToken;

						//Get the type for the file
						long type_id = GetOrCreateType(file.Name);

						//Handle the special cases of png in sub directories with sizes
						if (file.Name == "png")
						{
							foreach (JToken subFileToken in file.Value)
							{
								JProperty subFile = (JProperty)subFileToken;
								try
								{
									//Create the download file
									UpdateOrCreateFile(id, subFile.Value.ToString(), type_id, Convert.ToInt32(subFile.Name), 0, "");
								}
								catch { }
							}
						}

						else
						{
							// Non-PNG files are stored with size 0, which CalculateThumbnails and
							// the size filters treat as unsized.
							UpdateOrCreateFile(id, file.Value.ToString(), type_id, 0, 0,"");
						}
					}
				}
			}



			// One transaction covers all files. An exception before this line leaves the
			// transaction uncommitted.
			transaction.Commit();
		}
		public void UpdateTags(long meta_id, string stags)
		{
			//Update tags for the icon
			SQLiteCommand command = mConnection.CreateCommand();
			// The meta row is addressed by docid, the id CreateMeta returns. The whole tags string
			// is replaced.
			command.CommandText = "update meta set tags = :dtags where docid = :dmeta";
			command.Parameters.Add("dmeta", meta_id);
			command.Parameters.Add("dtags", stags);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Insert an icon into the database
		/// </summary>
		/// <param name="created">The created timestamp</param>
		/// <param name="platform_id">The platform identifier</param>
		/// <param name="meta_id">The meta data identifier</param>
		/// <param name="title">The name of the icon</param>
		/// <returns>The identifier of the icon</returns>
		public long InsertIcon(long created, long platform_id, long meta_id, string title)
		{
			//Insert icon into the database
			SQLiteCommand command = mConnection.CreateCommand();
			// The id is assigned by the database, unlike LoadMetaFiles, which keeps the id from
			// the JSON.
			command.CommandText = "insert into icons (created, platform_id, meta_id, title) values (:dcreated, :dplatform_id, :dmeta_id, :dtitle)";
			command.Parameters.Add("dcreated", created);
			command.Parameters.Add("dplatform_id", platform_id);
			command.Parameters.Add("dmeta_id", meta_id);
			command.Parameters.Add("dtitle", title);
			command.ExecuteNonQuery();

			return command.InsertID;
		}
		/// <summary>
		/// Link a tag to an icon
		/// </summary>
		/// <param name="id">the identifier of the icon</param>
		/// <param name="tag_id">The tag identifier</param>
		public void LinkTagToIcon(long id, long tag_id)
		{
			//Insert the link into the database
			SQLiteCommand command2 = mConnection.CreateCommand();
			// A link that already exists is not inserted again, so LoadMetaFiles can run again.
			command2.CommandText = "insert into icons_to_tags (icon_id, tag_id) select :dicon, :dtag where not exists (select 1 from icons_to_tags where icon_id = :dicon and tag_id = :dtag)";
			command2.Parameters.Add("dicon", id);
			command2.Parameters.Add("dtag", tag_id);
			command2.ExecuteNonQuery();
		}

		/// <summary>
		/// Return the identifier of a platform from its name or create it if not yet existing
		/// </summary>
		/// <param name="platform_name">The name of the platform</param>
		/// <returns>The identifier of the platform</returns>
		public long GetPlatformID(string platform_name)
		{
			// A missing name is inserted and its new row id returned, so callers that only look up
			// a platform, such as the searches, can create rows.
			long id = 0;
			SQLiteCommand command = mConnection.CreateCommand();

			command.CommandText = "select id from platforms where title = :dplatform";
			command.Parameters.Add("dplatform", platform_name);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					id = reader.GetInt64(0);
				}
				else
				{
					SQLiteCommand insert_command = mConnection.CreateCommand();
					insert_command.CommandText = "insert into platforms (title) values (:dplatform)";
					insert_command.Parameters.Add("dplatform", platform_name);
					insert_command.ExecuteNonQuery();

					id = insert_command.InsertID;
				}
			}


			return id;
		}
		/// <summary>
		/// Return the number of icons per platform
		/// </summary>
		/// <param name="platform_id">The identifier of the platform</param>
		/// <returns>The number of icons in the platform</returns>
		public long CountIconsPerPlatform(long platform_id)
		{
			long count = 0;
			SQLiteCommand command2 = mConnection.CreateCommand();
			command2.CommandText = "select count(*) from icons i where i.platform_id = :dplatform_id";
			command2.Parameters.Add("dplatform_id", platform_id);

			using (SQLiteDataReader reader = command2.ExecuteReader())
			{
				if (reader.Read())
				{
					count = reader.GetInt64(0);
				}
			}

			return count;
		}
		/// <summary>
		/// Returns the identifier of an icon by its title in the specified platform
		/// </summary>
		/// <param name="title">The title</param>
		/// <param name="platform_id">The identifier of the platform</param>
		/// <returns>The identifier of the icon or 0 if it doesn't exist in the platform</returns>
		public long GetIconByTitleAndPlatformID(string title, long platform_id)
		{
			SQLiteCommand command2 = mConnection.CreateCommand();
			command2.CommandText = "select id from icons i where title = :dtitle and platform_id = :dplatform_id";
			command2.Parameters.Add("dtitle", title);
			command2.Parameters.Add("dplatform_id", platform_id);

			using (SQLiteDataReader reader2 = command2.ExecuteReader())
			{
				if (reader2.Read())
				{
					return Convert.ToInt32(reader2["id"]);
				}
			}

			return 0;
		}
		/// <summary>
		/// Return the number of files that can be downloaded for the given platform
		/// </summary>
		/// <param name="platform_id">The identifier of the platform</param>
		/// <returns>The number of the downloadable files for the platform</returns>
		public int CountFilesPerPlatform(long platform_id)
		{
			int count = 0;
			SQLiteCommand command2 = mConnection.CreateCommand();
			command2.CommandText = "select count(*) as cnt from icons i, files f where f.icon_id = i.id and i.platform_id = :dplatform_id";
			command2.Parameters.Add("dplatform_id", platform_id);

			using (SQLiteDataReader reader2 = command2.ExecuteReader())
			{
				if (reader2.Read())
				{
					count = Convert.ToInt32(reader2["cnt"]);
				}
			}

			return count;
		}

		/// <summary>
		/// Return the number of vector icons
		/// </summary>
		/// <returns>The number of vector icons</returns>
		public long CountVectorIcons()
		{
			long count = 0;

			SQLiteCommand command = mConnection.CreateCommand();
			// Counts files, so an icon with both an SVG and an EPS counts twice. GetOrCreateType
			// may insert the missing types.
			command.CommandText = "select count(*) from files f left join icons i on f.icon_id = i.id where f.type_id in (:dsvg,:deps) and f.file_exists = 1";
			command.Parameters.Add("dsvg", GetOrCreateType("svg"));
			command.Parameters.Add("deps", GetOrCreateType("eps"));
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					count = reader.GetInt64(0);
				}
			}

			return count;
		}

		/// <summary>
		/// Create meta data for an icon in the database
		/// </summary>
		/// <param name="title">The title of the icon</param>
		/// <param name="category">The category of the icon</param>
		/// <param name="tags">The icon tags</param>
		/// <returns>The identifier of the meta data</returns>
		public long CreateMeta(string title, string category, string tags)
		{
			SQLiteCommand command = mConnection.CreateCommand();

			// meta is searched with match and addressed by docid or rowid. InsertID is the rowid,
			// the same value as docid, which is what icons.meta_id stores.
			command.CommandText = "insert into meta (title, category, tags) values (:dtitle, :dcategory, :dtags)";
			command.Parameters.Add("dtitle", title);
			command.Parameters.Add("dcategory", category);
			command.Parameters.Add("dtags", tags);
			command.ExecuteNonQuery();

			return command.InsertID;
		}
		/// <summary>
		/// Delete meta data from the database
		/// </summary>
		/// <param name="meta_id">The identifier of the meta data</param>
		public void DeleteMeta(long meta_id)
		{
			SQLiteCommand command = mConnection.CreateCommand();

			command.CommandText = "delete from meta where docid = :dmeta";
			command.Parameters.Add("dmeta", meta_id);
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Delete a metadata by the id of an icon
		/// </summary>
		/// <param name="icon_id">The identifier of the icon</param>
		public void DeleteMetaByIconId(long icon_id)
		{
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select meta_id from icons where id = :dicon";
			command.Parameters.Add("dicon", icon_id);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{

					//Get the identifier of the meta-data of the icon
					long meta_id = reader.GetInt64(0);

					// Only the meta row is removed. The icon keeps its meta_id until UpdateMetaID
					// sets a new one.
					DeleteMeta(meta_id);
				}
			}


		}
		/// <summary>
		/// Update the new metadata of an icon
		/// </summary>
		/// <param name="icon_id">The id of the icon</param>
		/// <param name="meta_id">The new meta_id for the icon</param>
		public void UpdateMetaID(long icon_id, long meta_id)
		{
			//Update the meta data of the id
			SQLiteCommand command = mConnection.CreateCommand();

			command.CommandText = "update icons set meta_id = :dmeta where id = :dicon";
			command.Parameters.Add("dmeta", meta_id);
			command.Parameters.Add("dicon", icon_id);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Create a data in the database with the specified contents
		/// </summary>
		/// <param name="data">A byte array with the data of the file</param>
		/// <returns>The identifier of the data</returns>
		public long CreateData(byte[] data)
		{
			SQLiteCommand command = mConnection.CreateCommand();

			command.CommandText = "insert into data (data) values (:ddata)";
			command.Parameters.Add("ddata", data);
			command.ExecuteNonQuery();

			return command.InsertID;
		}
		/// <summary>
		/// Delete a data from the database
		/// </summary>
		/// <param name="data_id">The data id</param>
		public void DeleteData(long data_id)
		{
			SQLiteCommand command = mConnection.CreateCommand();

			command.CommandText = "delete from data where id = :did";
			command.Parameters.Add("did", data_id);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Cleanup all metadata of the database
		/// </summary>
		public void CleanupMetadata()
		{
			// Empties every table without a transaction of its own. The schema stays.
			CleanupTable("files");
			CleanupTable("data");
			CleanupTable("sizes");
			CleanupTable("types");
			CleanupTable("icons_to_tags");
			CleanupTable("icons");
			CleanupTable("tags");
			CleanupTable("meta");
			CleanupTable("platforms");
		}

		/// <summary>
		/// Initialize the types table
		/// </summary>
		public void InitializeTypes()
		{
			GetOrCreateType("png");
			GetOrCreateType("svg");
			GetOrCreateType("eps");
		}

		/// <summary>
		/// Gets the identifier of the type with the given name. The type is created if necessary.
		/// </summary>
		/// <param name="type">The type</param>
		/// <returns>The identifier of the type</returns>
		public long GetOrCreateType(string type)
		{
			long id = 0;

			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select id from types where title = :dtype";
			command.Parameters.Add("dtype", type);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					id = reader.GetInt64(0);
				}
				//Create the type
				else
				{
					//Add the type
					SQLiteCommand command2 = mConnection.CreateCommand();

					command2.CommandText = "insert into types (title) values (:dtype)";
					command2.Parameters.Add("dtype", type);
					command2.ExecuteNonQuery();

					id = command2.InsertID;
				}
			}

			return id;
		}

		/// <summary>
		/// Gets the identifier of the tag with the given name. The tag is created if necessary.
		/// </summary>
		/// <param name="tag">The tag</param>
		/// <returns>The identifier of the tag</returns>
		public long GetOrCreateTag(string tag)
		{
			long id = 0;
			SQLiteCommand command2 = mConnection.CreateCommand();
			command2.CommandText = "select id from tags where title = :dtag";
			command2.Parameters.Add("dtag", tag);
			using (SQLiteDataReader reader2 = command2.ExecuteReader())
			{
				if (reader2.Read())
				{
					id = reader2.GetInt64(0);
				}
				//Create the tag
				else
				{
					SQLiteCommand command3 = mConnection.CreateCommand();

					command3.CommandText = "insert into tags (title) values (:dtag)";
					command3.Parameters.Add("dtag", tag);
					command3.ExecuteNonQuery();

					id = command3.InsertID;
				}
			}

			return id;
		}
		/// <summary>
		/// Cleanup the specified table
		/// </summary>
		/// <param name="table">The name of the table to cleanup</param>
		public void CleanupTable(string table)
		{
			SQLiteCommand command = mConnection.CreateCommand();
			// table becomes part of the SQL text, so it must be a plain table name.
			command.CommandText = "delete from " + table;
			command.ExecuteNonQuery();
		}
		/// <summary>
		/// Make a search for the given critera in the database
		/// </summary>
		/// <param name="stext">The search text</param>
		/// <param name="IconType">The type of the icon</param>
		/// <param name="OSType">The type of os</param>
		/// <param name="category">The category</param>
		/// <returns>A list of the relevant AppIconItems from the database</returns>
		public List<AppIconItem> MakeSearch(string stext, int IconType, OSTypes OSType, string category)
		{
			List<AppIconItem> resultItems = new List<AppIconItem>();

			// GetPlatformID inserts a platform row when the name is missing, so a search can write
			// to the database.
			long iosPlatformId = GetPlatformID("ios");
			long winPlatformId = GetPlatformID("windows");
			long androidPlatformId = GetPlatformID("android");

			SQLiteCommand command = mConnection.CreateCommand();
			// All four %...% placeholders must be replaced before the query runs. %exorder% is
			// either empty or ends with a comma, so offsets(m.meta) stays the last sort key.
			string _finalQuery = @"select f.id, f.relative_path, f.size, i.platform_id, offsets(m.meta) from files f, icons i, meta m where %icontype% and f.file_exists = 1 and f.icon_id = i.id and i.meta_id = m.rowid and %text% and %categories% order by %exorder% offsets(m.meta)";

			//Perform a text search
			if (stext != "")
			{
				_finalQuery = _finalQuery.Replace("%text%", "m.meta match :dtext");
				// The trailing asterisk makes a prefix query, so "arr" matches "arrow". The text
				// is an FTS query, so query operators in it take effect.
				command.Parameters.Add("dtext", stext + "*");
			}
			else
			{
				_finalQuery = _finalQuery.Replace("%text%", "1");
			}

			//Compute category query
			switch (category)
			{
			case "All Icons":
				_finalQuery = _finalQuery.Replace("%categories%", "1");
				_finalQuery = _finalQuery.Replace("%exorder%", "");
				break;
			case "New":
				_finalQuery = _finalQuery.Replace("%categories%", "1");
				_finalQuery = _finalQuery.Replace("%exorder%", "created desc,");
				break;
			case "Randomized":
				_finalQuery = _finalQuery.Replace("%categories%", "1");
				_finalQuery = _finalQuery.Replace("%exorder%", "random(),");
				break;
			default:
				// Any other category name is an FTS match against the category column, so it
				// matches by token rather than by exact equality. It runs in a subquery, as SQLite
				// takes only one MATCH on m beside the text search.
				_finalQuery = _finalQuery.Replace("%categories%", "m.rowid in (select rowid from meta where category match :dcategory)");
				command.Parameters.Add("dcategory", category);
				_finalQuery = _finalQuery.Replace("%exorder%", "");
				break;
			}

			//Compute icon type query
			string typeQuery = "1";
			// Only the svg and eps filters change the reported type. Every other filter reports
			// PNG.
			IconTypes type = IconTypes.PNG;
			// Cases 0 to 6 filter by size range, 7 and 8 by type id. Any other value leaves the
			// filter at "1", which matches every file.
			switch (IconType)
			{
			case 0:
				typeQuery = "f.size between 1 and 26";
				break;
			case 1:
				typeQuery = "f.size between 27 and 32";
				break;
			case 2:
				typeQuery = "f.size between 33 and 50";
				break;
			case 3:
				typeQuery = "f.size between 51 and 75";
				break;
			case 4:
				typeQuery = "f.size between 101 and 128";
				break;
			case 5:
				typeQuery = "f.size between 129 and 256";
				break;
			case 6:
				typeQuery = "f.size >= 257";
				break;
			case 7:
				typeQuery = "f.type_id = " + GetOrCreateType("svg");
				type = IconTypes.SVG;
				break;
			case 8:
				typeQuery = "f.type_id = " + GetOrCreateType("eps");
				type = IconTypes.EPS;
				break;
			}

			_finalQuery = _finalQuery.Replace("%icontype%", typeQuery);

			command.CommandText = _finalQuery;
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{

					OSTypes os = OSTypes.IOS7;

					if ((long)reader["platform_id"] == iosPlatformId)
					{
						os = OSTypes.IOS7;
					}
					else if ((long)reader["platform_id"] == winPlatformId)
					{
						os = OSTypes.WIN8;
					}
					else if ((long)reader["platform_id"] == androidPlatformId)
					{
						os = OSTypes.ANDROID;
					}
					else
					{
						// Rows from platforms other than the three named ones are dropped before
						// the OS filter.
						continue;
					}

					//const OSTypes filter
					if (OSType != OSTypes.ALL && ((OSType == OSTypes.IOS7 && (long)reader["platform_id"] != iosPlatformId) || (OSType == OSTypes.WIN8 && (long)reader["platform_id"] != winPlatformId) || (OSType == OSTypes.ANDROID && (long)reader["platform_id"] != androidPlatformId)))
					{
						continue;
					}

					AppIconItem item = new AppIconItem(reader["relative_path"].ToString(), (long)reader["size"], type, os, (long)reader["id"]);
					resultItems.Add(item);
				}
			}

			return resultItems;
		}
		/// <summary>
		/// Search for similar icons to the given identifier
		/// </summary>
		/// <param name="id">The identifier of the icon</param>
		/// <param name="IconType">The type of icon</param>
		/// <param name="OSType">The type of os</param>
		/// <param name="category">The category of the icon</param>
		/// <returns>A list of AppIconItem</returns>
		public List<AppIconItem> MakeSearchSimilar(long id, int IconType, OSTypes OSType, string category)
		{
			List<AppIconItem> resultItems = new List<AppIconItem>();
			// id is a file id. It is mapped to the owning icon, and gives 0 when no file has that
			// id.
			long iconId = this.GetIconID(id);
			string iconTitle = this.GetIconTitle(iconId);

			long iosPlatformId = GetPlatformID("ios");
			long winPlatformId = GetPlatformID("windows");
			long androidPlatformId = GetPlatformID("android");

			SQLiteCommand command = mConnection.CreateCommand();
			// An icon qualifies when its meta title equals one of the source icon's tags, when it
			// shares a tag with the source, or when one of its tags equals the source title. The
			// source itself is excluded. Grouping by i.id leaves one row per icon, and f.id,
			// relative_path and size come from one of its matching files, not a chosen one.
			// Ranking puts first the icons whose tags text contains their own title, then orders
			// by count(t.id), which counts each tag once per joined file.
			string _finalQuery =@"
							select 
								i.id,
								f.id as file_id, 
								f.relative_path, 
								f.size, 
								i.platform_id,
								count(t.id) as similar
							from 
								icons i
							join meta m ON m.rowid = i.meta_id 
							join files f ON f.icon_id = i.id 
							left join icons_to_tags it ON it.icon_id = i.id 
							left join tags t ON t.id = it.tag_id
							where 
								( 
								m.title IN ( 
									SELECT t2.title 
									FROM tags AS t2 
									JOIN icons_to_tags AS it2 ON it2.tag_id = t2.id 
									WHERE it2.icon_id = %icon_id% 
								) 
								OR t.title IN ( 
									SELECT t3.title 
    	                            FROM tags AS t3 
									JOIN icons_to_tags AS it3 ON it3.tag_id = t3.id 
									WHERE it3.icon_id = %icon_id%
								) 
								OR t.title = :dicon_title 

								) and
								%icontype% and 
								f.file_exists = 1 and 
								i.id <> %icon_id%
							group by i.id
							order by 
								(REPLACE(m.tags, m.title, '') != m.tags) desc,
								count(t.id) desc
						";

			//Perform a text search
			_finalQuery = _finalQuery.Replace("%icon_id%", iconId.ToString());
			// The icon id goes into the SQL text as a number, while the title is passed as a
			// parameter.
			command.Parameters.Add("dicon_title", iconTitle);


			//Compute icon type query
			string typeQuery = "1";
			IconTypes type = IconTypes.PNG;
			switch (IconType)
			{
			case 0:
				typeQuery = "f.size between 1 and 26";
				break;
			case 1:
				typeQuery = "f.size between 27 and 32";
				break;
			case 2:
				typeQuery = "f.size between 33 and 50";
				break;
			case 3:
				typeQuery = "f.size between 51 and 75";
				break;
			case 4:
				typeQuery = "f.size between 101 and 128";
				break;
			case 5:
				typeQuery = "f.size between 129 and 256";
				break;
			case 6:
				typeQuery = "f.size >= 257";
				break;
			case 7:
				typeQuery = "f.type_id = " + GetOrCreateType("svg");
				type = IconTypes.SVG;
				break;
			case 8:
				typeQuery = "f.type_id = " + GetOrCreateType("eps");
				type = IconTypes.EPS;
				break;
			}

			_finalQuery = _finalQuery.Replace("%icontype%", typeQuery);

			command.CommandText = _finalQuery;
		    using (SQLiteDataReader reader = command.ExecuteReader())
		    {

		        while (reader.Read())
		        {

		            OSTypes os = OSTypes.IOS7;

		            if ((long)reader["platform_id"] == iosPlatformId)
		            {
		                os = OSTypes.IOS7;
		            }
		            else if ((long)reader["platform_id"] == winPlatformId)
		            {
		                os = OSTypes.WIN8;
		            }
		            else if ((long)reader["platform_id"] == androidPlatformId)
		            {
		                os = OSTypes.ANDROID;
		            }
		            else
		            {
		                continue;
		            }


					//const OSTypes filter
					if (OSType != OSTypes.ALL && ((OSType == OSTypes.IOS7 && (long)reader["platform_id"] != iosPlatformId) || (OSType == OSTypes.WIN8 && (long)reader["platform_id"] != winPlatformId) || (OSType == OSTypes.ANDROID && (long)reader["platform_id"] != androidPlatformId)))
					{
						continue;
					}

					// Items carry the file id, as in the text search, so GetFileData and
					// GetThumbData take them directly.
					AppIconItem item = new AppIconItem(reader["relative_path"].ToString(), (long)reader["size"], type, os, (long)reader["file_id"]);
					resultItems.Add(item);
				}
			}

			return resultItems;
		}
		/// <summary>
		/// Returns the title of the icon with the given identifier
		/// </summary>
		/// <param name="icon_id">The icon identifier</param>
		/// <returns>The icon title</returns>
		private string GetIconTitle(long icon_id)
		{
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select i.title from icons i where i.id = " + icon_id.ToString();
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					return reader[0].ToString();
				}
			}
			return "";
		}
		/// <summary>
		/// Return the icon id for the row with the given id
		/// </summary>
		/// <param name="id">The identifier</param>
		/// <returns>The icon id</returns>
		private long GetIconID(long id)
		{
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select i.id from icons i, files f where i.id = f.icon_id and f.id = " + id.ToString();
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					return (long)reader[0];
				}
			}
			return 0;
		}
		/// <summary>
		/// Get search categories per OSTypes
		/// </summary>
		/// <param name="ostype">The type of os</param>
		/// <returns>A list of the meta.categories</returns>
		public List<string> GetCategories(OSTypes ostype)
		{
			string query;
			long iosPlatformId = GetPlatformID("ios");
			long winPlatformId = GetPlatformID("windows");
			long androidPlatformId = GetPlatformID("android");
			switch (ostype)
			{
			case OSTypes.WIN8:
				query = "select m.category from meta m, icons i where m.rowid = i.meta_id and i.platform_id = " + winPlatformId.ToString() + " group by m.category order by m.category";
				break;
			case OSTypes.IOS7:
				query = "select m.category from meta m, icons i where m.rowid = i.meta_id and i.platform_id = " + iosPlatformId.ToString() + " group by m.category order by m.category";
				break;
			case OSTypes.ANDROID:
				query = "select m.category from meta m, icons i where m.rowid = i.meta_id and i.platform_id = " + androidPlatformId.ToString() + " group by m.category order by m.category";
				break;
			default:
				// Any other OS value, including ALL, lists the categories of every meta row.
				query = "select category from meta group by category order by category";
				break;
			}

			List<string> categories = new List<string>();
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = query;
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					categories.Add(reader[0].ToString());
				}
			}

			return categories;
		}
		/// <summary>
		/// Returns the thumbnail data of the given file
		/// </summary>
		/// <param name="file_id">The identifier of the file</param>
		/// <returns>The thumbnail data or null if there is none</returns>
		public byte[] GetThumbData(long file_id)
		{
			SQLiteCommand command = mConnection.CreateCommand();
			// Returns null when thumb_data_id is unset or points at no data row.
			command.CommandText = "select d.data from files f, data d where f.id = :fid and f.thumb_data_id = d.id";
			command.Parameters.Add("fid", file_id);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					return (byte[])reader[0];
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the binary data of the given file
		/// </summary>
		/// <param name="file_id">The identifier of the file</param>
		/// <returns>The file data or null if there is none</returns>
		public byte[] GetFileData(long file_id)
		{
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select d.data from files f, data d where f.id = :fid and f.icon_data_id = d.id";
			command.Parameters.Add("fid", file_id);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					return (byte[])reader[0];
				}
			}
			return null;
		}

		public void UnlinkTags(long icon_id)
		{
			SQLiteCommand command2 = mConnection.CreateCommand();
			command2.CommandText = "delete from icons_to_tags where icon_id = :did";
			command2.Parameters.Add("did", icon_id);
			command2.ExecuteNonQuery();
		}

		public void DeleteFileByCouchbaseID(string couchbase_id)
		{
			//Find the file and its data
			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select f.id, f.icon_data_id from files f where f.couchbase_id = :cbid";
			command.Parameters.Add("cbid", couchbase_id);

			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				// Only the first file with this id is removed. Its data row is removed too, unless
				// icon_data_id is NULL.
				if (reader.Read())
				{
					if (reader[1].ToString().Trim() != "")
					{
						SQLiteCommand command2 = mConnection.CreateCommand();
						command2.CommandText = "delete from data where id = :did";
						command2.Parameters.Add("did", (long)reader[1]);
						command2.ExecuteNonQuery();
					}

					SQLiteCommand command3 = mConnection.CreateCommand();
					command3.CommandText = "delete from files where id = :did";
					command3.Parameters.Add("did", (long)reader[0]);
					command3.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Count the number of PNG files that are downloadable and have a size greater than 50
		/// </summary>
		/// <returns>The number of files</returns>
		public long CountLargePNGIcons()
		{
			long count = 0;

			SQLiteCommand command = mConnection.CreateCommand();
			command.CommandText = "select count(*) from files f left join icons i on f.icon_id = i.id where f.type_id = :dpng and f.file_exists = 1 and f.size > 50";
			command.Parameters.Add("dpng", GetOrCreateType("png"));

			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				if (reader.Read())
				{
					count = reader.GetInt64(0);
				}
			}

			return count;
		}

		public void StartTransaction()
		{
			_GlobalTransaction = mConnection.BeginTransaction();
		}
		public void CommitTransaction()
		{
			// Needs a prior StartTransaction. Otherwise _GlobalTransaction is null and this
			// throws.
			_GlobalTransaction.Commit();
		}


		public void UpdateMetaByIconId(long icon_id, string title, string category, string tags)
		{
			SQLiteTransaction transaction = mConnection.BeginTransaction();
			SQLiteCommand command = mConnection.CreateCommand();

			command.CommandText = "select i.meta_id from icons i where i.id = " + icon_id.ToString();
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				// An unknown icon id changes nothing, and the transaction is still committed.
				if (reader.Read())
				{
					SQLiteCommand command2 = mConnection.CreateCommand();
					command2.CommandText = "update meta set title = :dtitle, category = :dcategory, tags = :dtags  where docid = :dmeta";
					command2.Parameters.Add("dtitle", title);
					command2.Parameters.Add("dcategory", category);
					command2.Parameters.Add("dtags", tags);
					command2.Parameters.Add("dmeta", (long)reader[0]);
					command2.ExecuteNonQuery();
				}
			}
			transaction.Commit();
		}
	}
}
