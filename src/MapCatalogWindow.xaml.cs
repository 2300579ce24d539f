/*
 * A WPF control that lets the user manage map data sets: register a folder as a new data set,
 * unregister user-registered ones and choose which one is active. The state lives in the
 * MapCatalogProperties passed to the constructor, and the commands hand their work to it. The
 * controls reach these commands because the same constructor makes the control its own
 * DataContext. Activating a set re-reads its metadata file and then makes it the active set. Any
 * failure is logged and reported in a localised message box instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WELNEVEL.SystemEx.Extension.ObjectExtensions;
using WELNEVEL.SystemEx.Extension.StringExtensions;
using WELNEVEL.SystemEx.Localization;
using WELNEVEL.SystemEx.Utils;
using WELNEVEL.SystemEx.WPF;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    /// <summary>
    /// Interaction logic for MapCatalogWindow.xaml
    /// </summary>
    public partial class MapCatalogWindow : UserControl, IPartImportsSatisfiedNotification, INotifyPropertyChanged
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Each command is built on the first read of its property and cached here, so every
        /// binding gets the same instance.
        /// </summary>
        private ICommand _registerMapDataSetCommand;
        private ICommand _unRegisterMapDataSetCommand;
        private ICommand _activateMapDataSetCommand;
        private MapDataSetMetadata _selectedMapDataSet;

        #region Constructors

        public MapCatalogWindow()
        {
            // This must run before the bindings below, because addButton, removeButton and
            // activateButton only exist once the XAML has been loaded.
            InitializeComponent();

            //Localise UI
            SetBinding(TitleProperty, new System.Windows.Data.Binding("Value") { Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.TITLE, typeof(TH)) });
            addButton.SetBinding(ContentProperty, new System.Windows.Data.Binding("Value") { Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.C_BUTTON_ADD, typeof(TH)) });
            removeButton.SetBinding(ContentProperty, new System.Windows.Data.Binding("Value") { Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.C_BUTTON_REMOVE, typeof(TH)) });
            activateButton.SetBinding(ContentProperty, new System.Windows.Data.Binding("Value") { Source = new WELNEVEL.SystemEx.Localization.XamlMarkupExtension.TranslationData(TH.C_BUTTON_ACTIVATE, typeof(TH)) });
        }

        /// <summary>
        /// Only this constructor sets Properties and DataContext. With the parameterless one,
        /// Properties stays null, and registering or activating would fail when it is dereferenced.
        /// </summary>
        public MapCatalogWindow(MapCatalogProperties properties)
            : this()
        {
            this.Properties = properties;
            this.DataContext = this;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Inherits lets child elements that read this property pick up the localised title without
        /// a binding of their own.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MapCatalogWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(BitmapSource), typeof(MapCatalogWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private MapCatalogProperties _properties;

        #endregion

        #region Properties

        public MapCatalogProperties Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        public MapDataSetMetadata SelectedMapDataSet
        {
            get
            {
                return _selectedMapDataSet;
            }
            set
            {
                _selectedMapDataSet = value;
                // There is no equality check, so every assignment raises PropertyChanged, even one
                // that sets the same item again.
                PropertyChanged.Raise(() => SelectedMapDataSet);
            }
        }

        public ICommand RegisterMapDataSetCommand
        {
            get
            {
                return _registerMapDataSetCommand ?? (_registerMapDataSetCommand = new RelayCommand(
                    delegate { RegisterMapDataSet(); }));
            }
        }

        public ICommand UnRegisterMapDataSetCommand
        {
            get
            {
                // The command is enabled only for a non-null MapDataSetMetadata whose
                // IsAutoRegistered is false, so auto-registered sets can't be removed. The execute
                // body checks the type again before calling UnRegisterMapDataSet.
                return _unRegisterMapDataSetCommand ?? (_unRegisterMapDataSetCommand =
                    new RelayCommand(param =>
                                         {
                                             if (param is MapDataSetMetadata)
                                                 this.Properties.UnRegisterMapDataSet(param as MapDataSetMetadata);
                                         },
                        param => param != null && param is MapDataSetMetadata && !(param as MapDataSetMetadata).IsAutoRegistered));
            }
        }

        public ICommand ActivateMapDataSetCommand
        {
            get
            {
                // The parameter can be a registration directory string or a MapDataSetMetadata.
                // Any other non-null value enables the command, but executing it does nothing.
                return _activateMapDataSetCommand ?? (_activateMapDataSetCommand =
                    new RelayCommand(param =>
                                         {
                                             if (param is string) ActivateMapDataSet(param as string);
                                             else if (param is MapDataSetMetadata) ActivateMapDataSet(param as MapDataSetMetadata);
                                         },
                        param => param != null));
            }
        }

        #endregion

        #region Methods

        private void RegisterMapDataSet()
        {
            // The WinForms dialog is disposed by the using block. It opens at the active set's
            // directory, or at no preset path when there is no active set.
            using (var folderBrowser = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowser.Description = TH.Localise(TH.C_REGISTER_MAP_DATA_SET);
                folderBrowser.SelectedPath = (Properties.ActiveMapDataSet == null ? string.Empty :
                    Properties.ActiveMapDataSet.RegistrationDirectory);
                folderBrowser.ShowNewFolderButton = false;
                // Cancelling the dialog leaves everything unchanged.
                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // The folder is added to the user-registered list as a manual registration
                        // and is made active straight away.
                        Properties.RegisterMapDataSet(Properties.UserRegisteredMapDataSets, folderBrowser.SelectedPath, isAutoRegistered: false, activateDataSet: true);
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show(TH.Localise(TH.C_REGISTER_MAP_DATA_SET_UNABLE));
                        logger.ErrorException("Unable to register map data set.", ex);
                    }
                }


            }
        }

        private void ActivateMapDataSet(string dataSetDirectory)
        {
            // The match uses plain string equality, so "C:\Maps" won't match "c:\maps\" and the
            // call then returns silently.
            var mapDataSet = Properties.AvailableMapDataSets.FirstOrDefault(d => d.RegistrationDirectory == dataSetDirectory);
            if (mapDataSet == null) return;
            ActivateMapDataSet(mapDataSet);
        }

        private void ActivateMapDataSet(MapDataSetMetadata mapDataSet)
        {
            // Unlike the string overload, which returns quietly when nothing matches, this
            // overload throws on null.
            if (mapDataSet == null) throw new ArgumentNullException("mapDataSet");
            try
            {
                //Reload data set properties
                mapDataSet.ReadMetadata();
                Properties.ActiveMapDataSet = mapDataSet;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Cannot activate map data set", ex);
                System.Windows.MessageBox.Show(TH.Localise(TH.C_CANNOT_ACTIVATE_MAP_DATA_SET));
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            // WPF bindings write through SetValue and skip this setter, so the localisation
            // binding made in the constructor updates Title without raising PropertyChanged.
            private set
            {
                SetValue(TitleProperty, value);
                PropertyChanged.Raise(() => Title);
            }
        }

        public BitmapSource Icon
        {
            get { return (BitmapSource)GetValue(IconProperty); }
            private set
            {
                SetValue(IconProperty, value);
                PropertyChanged.Raise(() => Icon);
            }
        }

        #endregion

        #region IPartImportsSatisfiedNotification Members

        /// <summary>
        /// This control needs no work after its MEF imports are satisfied.
        /// </summary>
        public void OnImportsSatisfied()
        {
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// The handler acts on the grid's selected item, not on the sender. Nothing happens when no
        /// row is selected or the selected item isn't a MapDataSetMetadata.
        /// </summary>
        private void VisibilityImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var mapDataSet = mapDataSetsDataGrid.SelectedItem as MapDataSetMetadata;
            if (mapDataSet != null) ActivateMapDataSet(mapDataSet);
        }
    }
}
