/*
 * Holds the string keys for the plugin's localized texts and ties the shared translator base to
 * the plugin's resx resources. Each constant's value is the key handed to Localise, as
 * MapDetailWindow does with C_MAP_DETAIL_TITLE for its default title, so changing a value means
 * the matching resource entry must change with it. Many keys come in C_/T_ pairs for one feature.
 * Separator lines group them into general labels, feature captions, messages about missing maps
 * and failures, parameter names, buttons, name/date/path labels and data set registration texts.
 * The two overrides supply the resource name and the provider that the ATranslator base requires.
 */
using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    /// <summary>
    /// TH names itself as ATranslator's type argument, and Localise is then called statically as
    /// TH.Localise from other classes.
    /// </summary>
    public class TH : ATranslator<TH>
    {
        #region Constants
        public const string TITLE = "title";
        //=========================================================================================
        public const string C_AvailableMaps = "C_AvailableMaps";
        public const string T_AvailableMaps = "T_AvailableMaps";

        public const string C_MapDetail = "C_MapDetail";

        public const string C_MoreMapDetail = "C_MoreMapDetail";
        public const string T_MoreMapDetail = "T_MoreMapDetail";
        //=========================================================================================
        public const string C_MAP_CATALOG = "c_map_catalog";

        public const string C_ZOOM_TO_BEST_SCALE = "c_zoom_to_best_scale";
        public const string T_ZOOM_TO_BEST_SCALE = "t_zoom_to_best_scale";

        public const string C_MAPS_AROUND_YOU = "c_maps_around_you";
        public const string T_MAPS_AROUND_YOU = "t_maps_around_you";

        public const string C_ALL_MAPS = "c_all_maps";
        public const string T_ALL_MAPS = "t_all_maps";

        public const string C_TOP_VIEW_OF_ALL_MAPS = "c_top_view_of_all_maps";
        public const string T_TOP_VIEW_OF_ALL_MAPS = "t_top_view_of_all_maps";

        public const string C_SHOW_MAP_INFO = "c_show_map_info";
        public const string T_SHOW_MAP_INFO = "t_show_map_info";

        public const string C_OTHER_DATASETS = "c_other_datasets";
        public const string T_OTHER_DATASETS = "t_other_datasets";

        public const string T_MAP_DATA_SET_FORMAT = "c_map_data_set_format";
        public const string T_ZOOM_TO_MAP_FORMAT = "t_zoom_to_map_format";

        //=========================================================================================
        public const string C_NO_MAPS_AVAILABLE = "c_no_maps_available";
        public const string C_NO_MAPS_AVAILABLE_TITLE = "c_no_maps_available_title";

        public const string C_SHOW_MAP_INFO_FAILED = "c_show_map_info_failed";

        public const string C_ERROR_OPENING_MAP_CATALOG_DATA_SET = "c_error_opening_map_catalog_data_set";

        public const string C_PARAMETERS = "c_parameters";
        //=========================================================================================

        public const string C_DATA_SET_SEARCH_PATH = "c_data_set_search_path";
        public const string T_DATA_SET_SEARCH_PATH = "t_data_set_search_path";

        public const string C_MAP_AHEAD_TIME_MIN = "c_map_ahead_time_min";
        public const string T_MAP_AHEAD_TIME_MIN = "t_map_ahead_time_min";

        //=========================================================================================

        public const string C_BUTTON_ADD = "c_button_add";
        public const string C_BUTTON_REMOVE = "c_button_remove";

        public const string C_BUTTON_ACTIVATE = "c_button_activate";
        public const string C_BUTTON_CANCEL = "c_button_cancel";

        //=========================================================================================

        public const string C_ACTIVATE = "c_activate";
        public const string T_ACTIVATE = "t_activate";

        //=========================================================================================
        public const string C_NAME = "c_name";

        public const string C_DATE = "c_date";

        public const string C_PATH = "c_path";

        //=========================================================================================
        public const string C_MAP_DETAIL_TITLE = "c_map_detail_title";
        //=========================================================================================
        public const string C_REGISTER_MAP_DATA_SET = "c_register_map_data_set";

        public const string C_REGISTER_MAP_DATA_SET_UNABLE = "c_register_map_data_set_unable";

        public const string C_CANNOT_ACTIVATE_MAP_DATA_SET = "c_cannot_activate_map_data_set";

        public const string C_IMPORT_MAP = "c_import_map";

        public const string C_IMPORT_MAP_TT = "c_import_map_tt";

        public const string C_DOWNLOAD_MAP = "c_download_map";
        #endregion

        #region ATranslator interface implementation

        /// <summary>
        /// Resolves to the runtime type's namespace, here WELNEVEL.NAVIS.Plugins.MapCatalogPlugin.
        /// Because GetType is used rather than typeof(TH), a subclass declared in another namespace
        /// would report that namespace instead.
        /// </summary>
        public override string Resource
        {
            get { return this.GetType().Namespace; }
        }

        /// <summary>
        /// Builds a new ResxTranslationProvider over the Resources class on every read, so no
        /// provider instance is cached here and repeated reads return separate objects.
        /// </summary>
        public override WELNEVEL.SystemEx.Localization.ITranslationProvider Provider
        {
            get { return new ResxTranslationProvider(typeof(Resources)); }
        }

        #endregion
    }
}
