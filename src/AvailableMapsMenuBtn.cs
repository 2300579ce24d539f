/*
 * Adds a large split button to the ribbon's home tab map group, with an icon from a pack resource
 * and a label and tooltip title that follow translated text. GetRegistration gives the placement
 * and GetRegistrationControl builds the element; both override MenuControl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WELNEVEL.Framework.Rawe.Core;
using WELNEVEL.SystemEx.Localization.XamlMarkupExtension;
using System.Windows.Controls.Ribbon;

namespace WELNEVEL.NAVIS.Plugins.MapCatalogPlugin
{
    public class AvailableMapsMenuBtn : MenuControl
    {
        #region MenuButtonImplementation

        protected override MenuControlRegistration GetRegistration()
        {
            return new MenuControlRegistration
            {
                Path = "HomeTab/MapGroup",
                Index = -1,
                MenuType = MenuControlType.Ribbon
            };
        }

        protected override FrameworkElement GetRegistrationControl()
        {
            RibbonSplitButton btn = new RibbonSplitButton
            {
                LargeImageSource = new BitmapImage(new Uri("/MapCatalogPlugin;component/icons/avalaiblemaps_32px.png", UriKind.RelativeOrAbsolute)),
                IsCheckable = true
            };

            // The label is bound to the Value property of a TranslationData object rather than set
            // once as a string, so it follows that object. The tooltip title below uses the same
            // pattern with a different key.
            btn.SetBinding(RibbonButton.LabelProperty, new System.Windows.Data.Binding("Value") { Source = new TranslationData(TH.C_AvailableMaps, typeof(TH)) });
            btn.SetBinding(RibbonButton.ToolTipTitleProperty, new System.Windows.Data.Binding("Value") { Source = new TranslationData(TH.T_AvailableMaps, typeof(TH)) });

            return btn;
        }

        #endregion // MenuButtonImplementation
    }
}
