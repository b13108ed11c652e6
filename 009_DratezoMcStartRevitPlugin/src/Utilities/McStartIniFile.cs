/*
 * Locates MC.ini under the user's application data folder and throws FileNotFoundException when it
 * is absent.
 */
namespace Dratezo.McStart.RevitPlugin.Utilities
{
    using System;
    using System.IO;
    using Dratezo.Shared.Utilities;

    /// <summary>
    /// Class that holds the MC.ini configuration
    /// </summary>
    public class McStartIniFile : McIniFileBase
    {
        public McStartIniFile()
        {
            try
            {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Path = System.IO.Path.Combine(root, @"DRATEZO Software\MC Start 2018\R1\MC.ini");
                if (!File.Exists(Path))
                {
                    throw new FileNotFoundException(string.Format("Configuration file not found {0}", Path), Path);
                }
            }
            catch (ArgumentException aex)
            {
                throw new FileNotFoundException("Configuration file not found", Path, aex);
            }
            catch (PlatformNotSupportedException naex)
            {
                throw new FileNotFoundException("Configuration file not found", Path, naex);
            }
        }
    }
}
