/*
 * xUnit tests for the map data set metadata: reading it from a folder, writing it back, finding
 * the maps whose extents touch a given area, comparing data sets by folder, building a layer of
 * their outlines, and looking up localised text. Most tests read the data set folder copied beside
 * the test assembly. The others use fresh folder paths from NewFolder, so no test sees files left
 * by another. No test depends on another running first.
 */
using System;
using System.IO;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.NAVIS.Plugins.MapCatalogPlugin;
using WELNEVEL.SystemEx.Localization;
using Xunit;

namespace MapCatalogPlugin.Tests
{
    public class CatalogDataTests
    {
        /// <summary>A data set in ETRS89 UTM 32N (EPSG 25832) with three maps: Denmark, Copenhagen and Aarhus.</summary>
        private static readonly string DataSet = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ds1");

        /// <summary>
        /// The path is unique per call, through a 32-digit hex GUID, but the folder is not created;
        /// tests that need it to exist create it themselves.
        /// </summary>
        private static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "MapCatalogPlugin.Tests", Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void ReadMapDataSetMetadata_ReadsTheDataSetFolder()
        {
            var ds = MapDataSetMetadata.ReadMapDataSetMetadata(DataSet);

            Assert.Equal("Denmark test", ds.Name);
            Assert.Equal(25832, ds.SRS);
            Assert.Equal(new DateTime(2021, 5, 1), ds.Date);
            Assert.Equal(MapDataSetType.Tcc, ds.MapDataSetType);
            Assert.Equal("tiles", ds.ConnectionString);
            // The registration directory is the folder path exactly as passed in.
            Assert.Equal(DataSet, ds.RegistrationDirectory);
            Assert.True(ds.ContainsMapMetadata);
            var extent = ds.GetExtent();
            // Comparing the four bounds as one array shows every mismatched value in a single
            // failure.
            Assert.Equal(new[] { 440000d, 6050000, 900000, 6410000 }, new[] { extent.MinX, extent.MinY, extent.MaxX, extent.MaxY });
        }

        [Fact]
        public void ReadMapDataSetMetadata_FolderWithoutMetadataFile_Throws()
        {
            var folder = NewFolder();
            Directory.CreateDirectory(folder);

            // An existing folder with no metadata file in it must give FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => MapDataSetMetadata.ReadMapDataSetMetadata(folder));
            // A folder that was never created must give DirectoryNotFoundException instead.
            Assert.Throws<DirectoryNotFoundException>(() => MapDataSetMetadata.ReadMapDataSetMetadata(NewFolder()));
        }

        [Fact]
        public void ReadMetadata_FolderGoneMissing_KeepsValues()
        {
            var ds = MapDataSetMetadata.ReadMapDataSetMetadata(DataSet);
            // Pointing the data set at a folder that does not exist makes the next read find
            // nothing.
            ds.RegistrationDirectory = NewFolder();

            // Values read earlier must survive a failed re-read rather than being cleared.
            ds.ReadMetadata();

            Assert.Equal("Denmark test", ds.Name);
            Assert.Equal(25832, ds.SRS);
            Assert.True(ds.HasExtent);
        }

        [Fact]
        public void WriteMapDataSetMetadataFile_IntoNewFolder_ReadsBackTheSameValues()
        {
            // A leap-day date and a path with a backslash check that both survive the write and
            // read unchanged.
            var written = new MapDataSetMetadata { Name = "Written", SRS = 3857, Date = new DateTime(2024, 2, 29), MapDataSetType = MapDataSetType.Test, ConnectionString = @"C:\tiles", MinX = 1, MinY = 2, MaxX = 3, MaxY = 4 };
            var folder = NewFolder();

            // The target folder does not exist yet, so the write must create it.
            MapDataSetMetadata.WriteMapDataSetMetadataFile(written, Path.Combine(folder, "mapdataset.xml"));
            var read = MapDataSetMetadata.ReadMapDataSetMetadata(folder);

            Assert.Equal(new object[] { "Written", 3857, new DateTime(2024, 2, 29), MapDataSetType.Test, @"C:\tiles", 1d, 2d, 3d, 4d },
                new object[] { read.Name, read.SRS, read.Date, read.MapDataSetType, read.ConnectionString, read.MinX, read.MinY, read.MaxX, read.MaxY });
            Assert.False(read.ContainsMapMetadata);
            // With no map metadata written, even a null extent finds no maps.
            Assert.Empty(MapDataSetMetadata.FindAvailableMaps(read, null, 0));
        }

        [Fact]
        public void FindAvailableMaps_ExtentInAnotherSrs_ReturnsTheMapsItTouches()
        {
            var ds = MapDataSetMetadata.ReadMapDataSetMetadata(DataSet);
            // Copenhagen, in WGS84 (EPSG 4326)
            var extent = new RectangleShape(12.5, 55.75, 12.7, 55.6);

            // The extent is in 4326 while the data set is in 25832, so the search must reproject
            // before testing overlap. Sorting by name makes the order fixed.
            var maps = MapDataSetMetadata.FindAvailableMaps(ds, extent, 4326).OrderBy(m => m.Name).ToArray();

            Assert.Equal(new[] { "kort101_a", "kort102" }, maps.Select(m => m.Name));
            Assert.All(maps, m => Assert.Same(ds, m.MapDataSet));
            // Nullable arrays let one assertion cover scales that may be unset, as the second
            // map's missing minimum and maximum show.
            Assert.Equal(new double?[] { 1000000, 3, 500000, 5000000, 800000 }, new double?[] { maps[0].ReferenceScale, maps[0].ZOrder, maps[0].MinScale, maps[0].MaxScale, maps[0].BestScale });
            Assert.Equal(new double?[] { 50000, 1, null, null, 40000 }, new double?[] { maps[1].ReferenceScale, maps[1].ZOrder, maps[1].MinScale, maps[1].MaxScale, maps[1].BestScale });
        }

        [Fact]
        public void FindAvailableMaps_NullExtent_ListsAllMaps()
        {
            var ds = MapDataSetMetadata.ReadMapDataSetMetadata(DataSet);

            // A null extent turns the spatial filter off, so SRS 0 is never used.
            var maps = MapDataSetMetadata.FindAvailableMaps(ds, null, 0);

            Assert.Equal(new[] { "kort101_a", "kort102", "kort103" }, maps.Select(m => m.Name).OrderBy(n => n));
        }

        [Fact]
        public void EqualsByRegistrationDirectory_RelativeAndAbsoluteFormOfOneFolder_AreEqual()
        {
            var relative = new MapDataSetMetadata("maps");
            // The relative "maps" resolves against the current directory, so both name one folder.
            var absolute = new MapDataSetMetadata(Path.Combine(Environment.CurrentDirectory, "maps"));

            Assert.True(relative.EqualsByRegistrationDirectory(absolute));
            Assert.False(relative.EqualsByRegistrationDirectory(new MapDataSetMetadata("other")));
        }

        [Fact]
        public void MapDataSetExtentLayer_HoldsOneOutlinePerDataSetWithACompleteExtent()
        {
            var denmark = MapDataSetMetadata.ReadMapDataSetMetadata(DataSet);
            var world = new MapDataSetMetadata { Name = "World", SRS = 4326, MinX = -10, MinY = -20, MaxX = 30, MaxY = 40 };
            // MaxY is left unset, so this extent is incomplete and no outline may be made for it.
            var partial = new MapDataSetMetadata { Name = "Partial", SRS = 4326, MinX = 0, MinY = 0, MaxX = 1 };

            var layer = new MapDataSetExtentLayer(new[] { denmark, world, partial });

            Assert.Equal(new[] { "Denmark test", "World" }, layer.InternalFeatures.Select(f => f.ColumnValues["NAME"]));
            var box = layer.InternalFeatures[0].GetShape().GetBoundingBox();
            // The Denmark outline is reprojected to degrees, so only a tolerance band can be
            // checked.
            Assert.InRange(box.MinX, 7.9, 8.1);
            Assert.InRange(box.MaxY, 57.7, 57.9);
            box = layer.InternalFeatures[1].GetShape().GetBoundingBox();
            // The World extent is already in 4326, so its bounds must come through exactly.
            Assert.Equal(new[] { -10d, -20, 30, 40 }, new[] { box.MinX, box.MinY, box.MaxX, box.MaxY });
        }

        [Fact]
        public void Localise_GivesTheTextOfResources()
        {
            // Looks up the key "title" in the resources and expects the English text.
            Assert.Equal("Map Catalog", ATranslator<TH>.Localise("title"));
        }
    }
}
