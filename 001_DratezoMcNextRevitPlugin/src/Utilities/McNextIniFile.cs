/*
 * Locates the configuration INI file for the given product under the user's roaming application
 * data folder. It throws FileNotFoundException when the file is absent. Path-related
 * ArgumentException and PlatformNotSupportedException are rethrown as FileNotFoundException with
 * the original as inner exception, so callers handle a single exception type.
 */
using System;
using System.IO;
using Dratezo.Shared;
using Dratezo.Shared.Utilities;

namespace Dratezo.McNext.RevitPlugin.Utilities
{
    public class McNextIniFile : McIniFileBase
    {
        public McNextIniFile(DratezoProduct product)
        {
            try
            {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Only the two listed products set a path here. For any other product, Path keeps
                // whatever value it already had before the existence check.
                switch (product)
                {
                    case DratezoProduct.BrimetoPointCreator:
                        Path = System.IO.Path.Combine(root, @"Brimeto\Brimeto Point Creator 2014\R8\PC.ini");
                        break;
                    case DratezoProduct.McNext2013:
                        Path = System.IO.Path.Combine(root, "DRATEZO Software\\MC Next 2026\\R1\\MC.ini");
                        break;
                }

                if (!File.Exists(Path))
                    throw new FileNotFoundException($"Configuration file not found {Path}", Path);
            }
            catch (ArgumentException ex)
            {
                throw new FileNotFoundException("Configuration file not found", Path, ex);
            }
            catch (PlatformNotSupportedException ex)
            {
                throw new FileNotFoundException("Configuration file not found", Path, ex);
            }
        }
    }
}
