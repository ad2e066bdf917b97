/*
 * Runs each public task of DatabaseHandler against the small icon suite that Suite builds, then
 * checks the result by querying the database file directly through Suite.Query. Most tests start
 * from Suite.Loaded, which has already imported the metadata and the files of every platform. The
 * expected counts come from Suite.Json. It lists three icons with seven file rows, and six of
 * those files are present on disk.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CommonElements.Tests
{
	/// <summary>
	/// The tasks of the library, each run through DatabaseHandler as a caller runs it
	/// </summary>
	public class DatabaseHandlerTests
	{
		[Fact]
		public void LoadMetaFilesImportsIconsMetaTagsAndFileRows()
		{
			Suite suite = new Suite();
			List<int> progress = new List<int>();
			// Suite.Json lists three icons, so the callback must report a total of 3 and count 1,
			// 2, 3 in order.
			suite.Handler.LoadMetaFiles((current, total) => { Assert.Equal(3, total); progress.Add(current); });

			Assert.Equal(new[] { 1, 2, 3 }, progress);
			Assert.Equal(3L, suite.Query("select count(*) from icons"));
			Assert.Equal(3L, suite.Query("select count(*) from meta"));
			// The tags across all icons are arrow, left, up and house, so the expected count is 4.
			Assert.Equal(4L, suite.Query("select count(*) from tags"));
			// Icon 1 has PNG sizes 16, 32 and 64, plus one SVG row that is stored with size 0.
			Assert.Equal("0 16 32 64", suite.Query("select group_concat(size, ' ') from (select size from files where icon_id = 1 order by size)"));
			Assert.Equal(0L, suite.Query("select size from files where filename = 'arrow-up.eps'"));
			// The file rows are 4 for icon 1, 2 for icon 2 and 1 for icon 3, so 7 in all. None has
			// data yet because only metadata has been imported.
			Assert.Equal(7L, suite.Query("select count(*) from files where file_exists = 0 and icon_data_id is null"));

			// Loading the metadata a second time must still leave five tag links (2 + 2 + 1), with
			// no duplicates.
			suite.Handler.LoadMetaFiles();
			Assert.Equal(5L, suite.Query("select count(*) from icons_to_tags"));
		}

		[Fact]
		public void LoadIconsStoresPresentFilesPerPlatform()
		{
			Suite suite = new Suite();
			suite.Handler.LoadMetaFiles();

			// Only the Windows8 directory is loaded here, so only home-128.png becomes present.
			suite.Handler.LoadIcons(null, OSTypes.WIN8, suite.IconsPath + "/Windows8");
			Assert.Equal(Suite.Data("home-128.png"), suite.Handler.GetFileData(suite.FileID("home-128.png")));
			Assert.Equal(1L, suite.Query("select count(*) from files where file_exists = 1"));

			suite.Handler.LoadIcons();
			Assert.Equal(Suite.Data("arrow-left-32.png"), suite.Handler.GetFileData(suite.FileID("arrow-left-32.png")));
			Assert.Equal(6L, suite.Query("select count(*) from files where file_exists = 1"));
			// The EPS file is listed in the JSON but is not on disk, so its row stays absent after
			// loading.
			Assert.Equal(0L, suite.Query("select file_exists from files where filename = 'arrow-up.eps'"));
		}

		[Fact]
		public void CalculateThumbnailsGivesTheLargestFileUpTo32()
		{
			Suite suite = new Suite();
			suite.Handler.LoadMetaFiles();
			suite.Handler.CalculateThumbnails();
			// Before LoadIcons there is no file data, so no thumbnail can be made.
			Assert.Null(suite.Handler.GetThumbData(suite.FileID("arrow-left-64.png")));
			suite.Handler.LoadIcons();
			suite.Handler.CalculateThumbnails();

			byte[] thumb = Suite.Data("arrow-left-32.png");
			// Icon 1's thumbnail is its 32 file, the largest PNG that is not above 32. Every file
			// of that icon gets it, the SVG included.
			Assert.Equal(thumb, suite.Handler.GetThumbData(suite.FileID("arrow-left-64.png")));
			Assert.Equal(thumb, suite.Handler.GetThumbData(suite.FileID("arrow-left.svg")));
			Assert.Equal(thumb, suite.Handler.GetThumbData(suite.FileID("arrow-left-32.png")));
			// Home has only a 128 PNG, so it has no file small enough to use as a thumbnail.
			Assert.Null(suite.Handler.GetThumbData(suite.FileID("home-128.png")));
			Assert.Equal(Suite.Data("arrow-left-64.png"), suite.Handler.GetFileData(suite.FileID("arrow-left-64.png")));
		}

		[Fact]
		public void MakeSearchByTextReturnsMatchingIcons()
		{
			Suite suite = Suite.Loaded();

			Assert.Equal(new List<long> { 1, 2 }, suite.Handler.MakeSearch("arrow"));
			// This matches the tag house, not the name home.
			Assert.Equal(new List<long> { 3 }, suite.Handler.MakeSearch("house"));
		}

		[Fact]
		public void MakeSearchFiltersByCategoryTypeAndOS()
		{
			Suite suite = Suite.Loaded();
			DatabaseHandler handler = suite.Handler;

			List<AppIconItem> all = handler.MakeSearch("arr", -1, OSTypes.ALL, "All Icons");
			// Icon 1 gives four present files and arrow-up gives one (its EPS is missing), so 5.
			// All of them are iOS7.
			Assert.Equal(5, all.Count);
			Assert.All(all, item => Assert.Equal(OSTypes.IOS7, item.OS));
			// RelativePath starts below the platform directory, so the iOS7 prefix is left out.
			Assert.Contains(all, item => item.RelativePath == "/PNG/64/Arrows/arrow-left-64.png" && item.Size == 64 && item.ID == suite.FileID("arrow-left-64.png"));

			List<AppIconItem> newest = handler.MakeSearch("", -1, OSTypes.ALL, "New");
			// The order is newest first by created: arrow-up (300), then home (200), then
			// arrow-left (100).
			Assert.Equal(new[] { "arrow-up-32.png", "home-128.png" }, newest.Take(2).Select(item => item.RelativePath.Split('/').Last()));
			Assert.Equal(6, newest.Count);

			Assert.Equal("/PNG/128/Buildings/home-128.png", Assert.Single(handler.MakeSearch("", -1, OSTypes.ALL, "Buildings")).RelativePath);
			Assert.Equal(4, handler.MakeSearch("left", -1, OSTypes.ALL, "Arrows").Count);
			// With a filter value of 1, the test expects exactly the two size-32 PNGs. The other
			// searches pass -1 and get no such restriction.
			Assert.Equal(new long[] { 32, 32 }, handler.MakeSearch("arrow", 1, OSTypes.ALL, "All Icons").Select(item => item.Size));
			AppIconItem svg = Assert.Single(handler.MakeSearch("arrow", 7, OSTypes.ALL, "All Icons"));
			Assert.Equal(IconTypes.SVG, svg.Type);
			Assert.Equal(OSTypes.WIN8, Assert.Single(handler.MakeSearch("", -1, OSTypes.WIN8, "All Icons")).OS);
		}

		[Fact]
		public void MakeSearchSimilarFindsIconsSharingATag()
		{
			Suite suite = Suite.Loaded();

			// Arrow-left shares the tag arrow only with icon 2. Icon 2 has a single present file,
			// so exactly one result comes back.
			AppIconItem similar = Assert.Single(suite.Handler.MakeSearchSimilar(suite.FileID("arrow-left-32.png"), -1, OSTypes.ALL, "All Icons"));
			Assert.Equal(2L, suite.Query("select icon_id from files where id = " + similar.ID));
			Assert.Equal(OSTypes.IOS7, similar.OS);
		}

		[Fact]
		public void GetCategoriesListsPerOSAndForAll()
		{
			Suite suite = Suite.Loaded();

			Assert.Equal(new[] { "Arrows" }, suite.Handler.GetCategories(OSTypes.IOS7));
			Assert.Equal(new[] { "Buildings" }, suite.Handler.GetCategories(OSTypes.WIN8));
			// For OSTypes.ALL, the categories of both platforms are merged.
			Assert.Equal(new[] { "Arrows", "Buildings" }, suite.Handler.GetCategories(OSTypes.ALL));
		}

		[Fact]
		public void StoredDataReplacesOrCreatesFiles()
		{
			Suite suite = Suite.Loaded();
			DatabaseHandler handler = suite.Handler;

			handler.UpdateBinaryDataForPaid(OSTypes.IOS7, "arrow-left-32.png", new byte[] { 1 });
			Assert.Equal(new byte[] { 1 }, handler.GetFileData(suite.FileID("arrow-left-32.png")));

			// No row exists for this name, so a row is created with a path built from the size and
			// category: /PNG/48/Arrows.
			handler.UpdateBinaryDataForPaid(OSTypes.IOS7, "arrow-up-48.png", new byte[] { 2 });
			long file_id = suite.FileID("arrow-up-48.png");
			Assert.Equal("/PNG/48/Arrows/arrow-up-48.png", suite.Query("select relative_path from files where id = " + file_id));
			Assert.Equal(new byte[] { 2 }, handler.GetFileData(file_id));

			handler.UpdateBinaryDataByID(file_id, new byte[] { 3 });
			Assert.Equal(new byte[] { 3 }, handler.GetFileData(file_id));
			// The six loaded data rows plus the one new row make 7. Replacing existing data did
			// not add rows.
			Assert.Equal(7L, suite.Query("select count(*) from data"));
		}

		[Fact]
		public void SyncEditsFollowTheOutsideChanges()
		{
			Suite suite = Suite.Loaded();
			DatabaseHandler handler = suite.Handler;

			// Creates an icon by hand from meta, platform, tag, type and file inside one
			// transaction, the way an outside sync would.
			handler.StartTransaction();
			long meta_id = handler.CreateMeta("star", "Shapes", "star, ");
			long icon_id = handler.InsertIcon(400, handler.GetPlatformID("ios"), meta_id, "star");
			handler.LinkTagToIcon(icon_id, handler.GetOrCreateTag("star"));
			long file_id = handler.UpdateOrCreateFile(icon_id, "/PNG/32/Shapes/star-32.png", handler.GetOrCreateType("png"), 32, 1, "cb-1");
			handler.CommitTransaction();
			Assert.Equal(new List<long> { icon_id }, handler.MakeSearch("star"));
			Assert.Equal(1L, suite.Query("select count(*) from icons_to_tags where icon_id = " + icon_id));

			handler.UpdateMetaByIconId(icon_id, "moon", "Shapes", "night, ");
			Assert.Empty(handler.MakeSearch("star"));
			Assert.Equal(new List<long> { icon_id }, handler.MakeSearch("night"));
			// The tag text is given as a comma list ending in ", ", the same form CreateMeta
			// takes.
			handler.UpdateTags(meta_id, "sky, ");
			Assert.Equal(new List<long> { icon_id }, handler.MakeSearch("sky"));
			handler.UnlinkTags(icon_id);
			Assert.Equal(0L, suite.Query("select count(*) from icons_to_tags where icon_id = " + icon_id));

			handler.DeleteMetaByIconId(icon_id);
			Assert.Empty(handler.MakeSearch("moon"));
			handler.UpdateMetaID(icon_id, handler.CreateMeta("sun", "Shapes", ""));
			Assert.Equal(new List<long> { icon_id }, handler.MakeSearch("sun"));

			handler.UpdateBinaryDataByID(file_id, new byte[] { 1 });
			long data_id = (long)suite.Query("select icon_data_id from files where id = " + file_id);
			// Deleting the file by its outside identifier must also remove its data row.
			handler.DeleteFileByCouchbaseID("cb-1");
			Assert.Null(suite.Query("select id from files where id = " + file_id));
			Assert.Null(suite.Query("select id from data where id = " + data_id));
		}

		[Fact]
		public void CountsPerPlatformAndType()
		{
			Suite suite = Suite.Loaded();
			DatabaseHandler handler = suite.Handler;
			long ios = handler.GetPlatformID("ios");

			// The test expects the platforms in alphabetical order, as ios then windows.
			Assert.Equal(new[] { "ios", "windows" }, handler.GetAllPlatforms().Select(platform => platform.Value));
			Assert.Equal(2, handler.CountIconsPerPlatform(ios));
			// This count includes the row of the missing EPS file: 4 + 2 = 6.
			Assert.Equal(6, handler.CountFilesPerPlatform(ios));
			Assert.Equal(1, handler.CountVectorIcons());
			Assert.Equal(2, handler.CountLargePNGIcons());
			Assert.Equal(3, handler.GetIconByTitleAndPlatformID("home", handler.GetPlatformID("windows")));
			// Home belongs to windows, so looking it up on ios gives 0 rather than an error.
			Assert.Equal(0, handler.GetIconByTitleAndPlatformID("home", ios));
		}

		[Fact]
		public void CleanupMetadataEmptiesTablesAndInitializeTypesRefillsTypes()
		{
			Suite suite = Suite.Loaded();

			suite.Handler.CleanupMetadata();
			// The types table is left out of this sum. The next step shows it can be refilled.
			Assert.Equal(0L, suite.Query("select (select count(*) from icons) + (select count(*) from files) + (select count(*) from data) + (select count(*) from meta) + (select count(*) from platforms) + (select count(*) from icons_to_tags)"));

			suite.Handler.InitializeTypes();
			Assert.Equal("png svg eps", suite.Query("select group_concat(title, ' ') from types"));
		}
	}

	/// <summary>
	/// The rules and error paths that those tasks rest on
	/// </summary>
	public class DatabaseHandlerRuleTests
	{
		[Fact]
		public void UpdateOrCreateFileUpdatesTheRowOfTheSameIconTypeAndSize()
		{
			Suite suite = Suite.Loaded();
			long png = suite.Handler.GetOrCreateType("png");

			// The same icon, type and size (1, png, 32) matches the existing row. That row's path
			// and identifier are updated and the icon still has 4 files.
			long file_id = suite.Handler.UpdateOrCreateFile(1, "/PNG/32/Other/arrow-left-32.png", png, 32, 1, "cb-2");
			Assert.Equal(suite.FileID("arrow-left-32.png"), file_id);
			Assert.Equal(4L, suite.Query("select count(*) from files where icon_id = 1"));
			Assert.Equal("/PNG/32/Other/arrow-left-32.png", suite.Query("select relative_path from files where couchbase_id = 'cb-2'"));
		}

		[Fact]
		public void UpdateBinaryDataForPaidWritesNothingWithoutAMatch()
		{
			Suite suite = Suite.Loaded();

			suite.Handler.UpdateBinaryDataForPaid(OSTypes.IOS7, "star-32.png", new byte[] { 1 });
			// The name has no numeric size suffix, so it cannot be matched to a row.
			suite.Handler.UpdateBinaryDataForPaid(OSTypes.IOS7, "arrow-left-big.png", new byte[] { 1 });
			// OSTypes.ALL names no single platform, so nothing is written.
			suite.Handler.UpdateBinaryDataForPaid(OSTypes.ALL, "arrow-left-32.png", new byte[] { 1 });
			// The counts stay at 6 data rows and 7 file rows, and the old data of
			// arrow-left-32.png is kept.
			Assert.Equal(6L, suite.Query("select count(*) from data"));
			Assert.Equal(7L, suite.Query("select count(*) from files"));
			Assert.Equal(Suite.Data("arrow-left-32.png"), suite.Handler.GetFileData(suite.FileID("arrow-left-32.png")));
		}

		[Fact]
		public void SearchesWithoutAMatchReturnNothing()
		{
			Suite suite = Suite.Loaded();

			// 999 is not a file id, so the search returns an empty list.
			Assert.Empty(suite.Handler.MakeSearchSimilar(999, -1, OSTypes.ALL, "All Icons"));
			// The only tag of home, house, belongs to no other icon.
			Assert.Empty(suite.Handler.MakeSearchSimilar(suite.FileID("home-128.png"), -1, OSTypes.ALL, "All Icons"));
			Assert.Empty(suite.Handler.MakeSearch("zebra", -1, OSTypes.ALL, "All Icons"));
			Assert.Empty(suite.Handler.MakeSearch("zebra"));
		}
	}
}
