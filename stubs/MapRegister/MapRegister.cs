// Stand-in for the host's map register library (registry keys of installed data sets and the
// import dialog): the library is not available.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WELNEVEL.NAVIS.MapRegister
{
    public static class MapRegister
    {
        /// <summary>The HKLM key whose values list the installed data set folders.</summary>
        public static string GetRegistrySubPath()
        {
            return @"SOFTWARE\WELNEVEL\NAVIS\MapDataSets";
        }

        /// <summary>The same list as seen by a 32-bit installer on 64-bit Windows.</summary>
        public static string GetAnotherRegistrySubPath()
        {
            return Environment.Is64BitOperatingSystem ? @"SOFTWARE\Wow6432Node\WELNEVEL\NAVIS\MapDataSets" : null;
        }
    }

    /// <summary>
    /// The import dialog: the user picks a data set folder holding mapdataset.xml, and it is
    /// written as a value under MapRegister.GetRegistrySubPath().
    /// </summary>
    public class MapRegisterWindow : Window
    {
        private const string METADATA_FILE_NAME = "mapdataset.xml";

        public MapRegisterWindow()
        {
            Title = "Import";
            SizeToContent = SizeToContent.WidthAndHeight;
            var button = new Button { Content = "Choose a data set folder...", Margin = new Thickness(12) };
            button.Click += (sender, e) => ImportDataSet();
            Content = button;
        }

        private void ImportDataSet()
        {
            using (var folderBrowser = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderBrowser.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                var directory = folderBrowser.SelectedPath;
                if (!File.Exists(Path.Combine(directory, METADATA_FILE_NAME)))
                {
                    MessageBox.Show(string.Format("{0} holds no {1}.", directory, METADATA_FILE_NAME));
                    return;
                }
                using (var key = Registry.LocalMachine.CreateSubKey(MapRegister.GetRegistrySubPath()))
                {
                    key.SetValue(Path.GetFileName(directory), directory);
                }
                DialogResult = true;
            }
        }
    }
}
