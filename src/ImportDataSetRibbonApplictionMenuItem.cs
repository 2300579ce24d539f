/*
 * Adds an application-menu item for importing a map data set, with an icon and a header and
 * tooltip bound to translated text. The built item is kept in ImportMenuItem so that
 * MapCatalogPlugin.OnImportsSatisfied can attach the visualizer's ImportDataSet command to it.
 * That wiring works only after GetRegistrationControl has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using System.Windows.Controls.Ribbon;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    public class ImportDataSetRibbonApplictionMenuItem: MenuControl
    {
        /// <summary>
        /// This stays null until GetRegistrationControl runs, and each call to that method replaces
        /// it with a new item.
        /// </summary>
        public RibbonApplicationMenuItem ImportMenuItem { get; set; }

        #region MenuButtonImplementation

        protected override FrameworkElement GetRegistrationControl()
        {
            ImportMenuItem = new RibbonApplicationMenuItem
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MapCatalogPlugin;component/icons/add_map.png", UriKind.RelativeOrAbsolute))
            };

            ImportMenuItem.SetBinding(RibbonApplicationMenuItem.HeaderProperty, new System.Windows.Data.Binding("Value") { Source = new TranslationData(TH.C_IMPORT_MAP, typeof(TH)) });
            ImportMenuItem.SetBinding(RibbonApplicationMenuItem.ToolTipProperty, new System.Windows.Data.Binding("Value") { Source = new TranslationData(TH.C_IMPORT_MAP_TT, typeof(TH)) });

            return ImportMenuItem;
        }

        protected override MenuControlRegistration GetRegistration()
        {
            // Only the menu type is given; no Path or Index is set, unlike the ribbon button's
            // registration.
            return new MenuControlRegistration
            {
                MenuType = MenuControlType.ApplictionMenu
            };
        }

        #endregion // MenuButtonImplementation
    }
}
