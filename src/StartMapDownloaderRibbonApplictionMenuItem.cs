/*
 * Adds the application-menu item that starts the map downloader, with an icon and a header bound
 * to translated text. MapCatalogPlugin.OnImportsSatisfied finds this control by type and sets
 * DownloadMenuItem.Command to the visualizer's StartMapDownloaderCmd. For that to work,
 * GetRegistrationControl must already have built the item.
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
    public class StartMapDownloaderRibbonApplictionMenuItem: MenuControl
    {
        public RibbonApplicationMenuItem DownloadMenuItem { get; set; }

        #region MenuButtonImplementation

        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                MenuType = MenuControlType.ApplictionMenu
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            DownloadMenuItem = new RibbonApplicationMenuItem
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("/MapCatalogPlugin;component/icons/download_map.png", UriKind.RelativeOrAbsolute))
            };

            // Unlike the import item, only the header is bound and no tooltip is set.
            DownloadMenuItem.SetBinding(RibbonApplicationMenuItem.HeaderProperty, new System.Windows.Data.Binding("Value") { Source = new TranslationData(TH.C_DOWNLOAD_MAP, typeof(TH)) });
            return DownloadMenuItem;
        }

        #endregion // MenuButtonImplementation
    }
}
