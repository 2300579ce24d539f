// Stand-in for the host product's map downloader program (DLSNGMapDownloader.exe), which the
// plug-in starts from the Download item and from IMapCatalog.Import(): the program is not
// available. Plain: it says what it is and waits for Enter; nothing is downloaded.
using System;

namespace Stubs.MapDownloader
{
    public static class Program
    {
        public static void Main()
        {
            Console.WriteLine("Map downloader stand-in: nothing is downloaded here. Press Enter to close.");
            Console.ReadLine();
        }
    }
}
