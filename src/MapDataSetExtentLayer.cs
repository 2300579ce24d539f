/*
 * An in-memory map layer that draws each map data set's bounding box as a polygon tagged with the
 * data set's name. Assigning MapDataSets, directly or through the constructor, opens the layer if
 * needed, clears its features and rebuilds them. The rebuild makes one feature for each data set
 * that has all four bounds, reprojected from the data set's SRS to code 4326. A failure for one
 * data set is logged and skipped, and a failure of the whole rebuild is logged and swallowed.
 * Drawing is suppressed until a map view is assigned and reports Intialized.
 */
using WELNEVEL.MapSuiteEx.ProjectionExtensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using ThinkGeo.MapSuite.Core;
using WELNEVEL.NAVIS.Commons;
using NLog;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    public class MapDataSetExtentLayer : InMemoryFeatureLayer
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        IMapView _mapView;
        public MapDataSetExtentLayer()
        {
            // Declares the NAME column that DataSetToFeature fills on each feature.
            Columns.Add(new FeatureSourceColumn("NAME"));
        }

        public MapDataSetExtentLayer(IEnumerable<MapDataSetMetadata> dataSets)
            : this()
        {

            // Goes through the setter, so the features are built immediately.
            MapDataSets = dataSets;
        }

        public IMapView MapView
        {
            get
            {
                return _mapView;
            }
            set
            {
                _mapView = value;
            }
        }

        /// <summary>
        /// The setter does not run for this default, so the layer starts with no features.
        /// </summary>
        IEnumerable<MapDataSetMetadata> _mapDataSets = new Collection<MapDataSetMetadata>();
        public IEnumerable<MapDataSetMetadata> MapDataSets
        {
            get
            {
                return _mapDataSets;
            }

            set
            {
                _mapDataSets = value;
                // Every assignment fully rebuilds the features from the new sequence.
                UpdateFeatures(_mapDataSets);
            }
        }


        void UpdateFeatures(IEnumerable<MapDataSetMetadata> mapDataSets)
        {
            //check if open status
            try
            {
                if (!IsOpen)
                    Open();

                // Clearing first stops extents from an earlier assignment from lingering.
                InternalFeatures.Clear();

                mapDataSets.ForEach((ds) =>
                {
                    // A data set missing any of the four bounds is skipped without being logged.
                    if (ds.MinX != null && ds.MinY != null && ds.MaxX != null && ds.MaxY != null)
                    {
                        // This per-item try lets one bad data set fail without stopping the rest.
                        try
                        {
                            InternalFeatures.Add(DataSetToFeature(ds));
                        }
                        catch (Exception ex)
                        {
                            logger.ErrorException("DataSetToFeature", ex);
                            logger.Error("Dataset Name:{0} HasExtent:{1}", ds.Name, ds.HasExtent);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                logger.ErrorException("UpdateFeatures", ex);
            }
        }


        private Feature DataSetToFeature(MapDataSetMetadata dataSet)
        {
            // The arguments are the upper-left corner (MinX, MaxY) and the lower-right corner
            // (MaxX, MinY). For example, X from 10 to 20 and Y from 40 to 50 give corners (10,50)
            // and (20,40).
            var rs = new RectangleShape(dataSet.MinX.Value, dataSet.MaxY.Value, dataSet.MaxX.Value, dataSet.MinY.Value).ToPolygon();
            var p = rs.Project(dataSet.SRS, 4326);
            Feature feature = new Feature(p);
            feature.ColumnValues.Add("NAME", dataSet.Name);
            return feature;
        }


        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Skips drawing entirely until a map view is assigned and initialized.
            if (_mapView != null && _mapView.Intialized)
            {
                base.DrawCore(canvas, labelsInAllLayers);
            }
        }
    }
}
