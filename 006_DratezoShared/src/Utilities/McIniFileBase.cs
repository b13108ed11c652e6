/*
 * Reads settings from the INI file at Path through the Win32 GetPrivateProfileString call, once
 * per property access with no caching. Each property maps a stored code to a bool, an int, a
 * string or a Revit export enum. It throws InvalidOperationException when the key is missing or
 * the code is not recognised. Derived classes set Path through its protected setter.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.Revit.DB;
using Dratezo.Shared.Properties;

namespace Dratezo.Shared.Utilities
{
    public class McIniFileBase
    {
        /// <summary>
        /// "0" maps to false and "1" to true; any other text throws.
        /// </summary>
        public bool CoordinateOrder
        {
            get
            {
                var value = IniReadValue("Unit Settings", "Coordinate Order");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.CoordinateOrderSettingNotFound);
                }

                switch (value)
                {
                    case "0":
                        return false;
                    case "1":
                        return true;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.CoordinateOrderSettingInvalid, value));
                }
            }
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for non-numeric text and OverflowException beyond
        /// the int range, instead of the InvalidOperationException used for a missing key.
        /// </summary>
        public int FormatCoordinates
        {
            get
            {
                var value = IniReadValue("Unit Settings", "Format Coordinates");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.FormatCoordinatesSettingNotFound);
                }

                return Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Same parsing rules as FormatCoordinates.
        /// </summary>
        public int FormatHeights
        {
            get
            {
                var value = IniReadValue("Unit Settings", "Format Heights");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.FormatHeightsSettingNotFound);
                }

                return Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Passed as the file name to every read; derived classes must set it before any setting is
        /// read.
        /// </summary>
        public string Path { get; protected set; }

        /// <summary>
        /// "0" maps to IndexColors and "1" to TrueColor.
        /// </summary>
        public ExportColorMode Colors
        {
            get
            {
                var value = IniReadValue("CAD Program", "Colors");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.ExportColorsSettingNotFound);
                }

                switch (value)
                {
                    case "0":
                        return ExportColorMode.IndexColors;
                    case "1":
                        return ExportColorMode.TrueColor;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportColorsSettingInvalid, value));
                }
            }
        }

        /// <summary>
        /// Read from the Comms section; any integer text is accepted, with no range check.
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                var value = this.IniReadValue("Comms", "Device");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.DeviceIndexSettingNotFound);
                }

                return Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// "0" maps to Polymesh and "1" to ACIS.
        /// </summary>
        public SolidGeometry ExportOfSolids
        {
            get
            {
                var value = IniReadValue("CAD Program", "ExportOfSolids");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.ExportSolidsSettingNotFound);
                }

                switch (value)
                {
                    case "0":
                        return SolidGeometry.Polymesh;
                    case "1":
                        return SolidGeometry.ACIS;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportSolidsSettingInvalid, value));
                }
            }
        }

        /// <summary>
        /// Codes 2 and 3 both map to R2004.
        /// </summary>
        public ACADVersion FileVersion
        {
            get
            {
                var value = IniReadValue("CAD Program", "FileVersion");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.ExportFileVersionSettingNotFound);
                }

                switch (value)
                {
                    case "0":
                        return ACADVersion.R14;
                    case "1":
                        return ACADVersion.R2013;
                    case "2":
                        return ACADVersion.R2004;
                    case "3":
                        return ACADVersion.R2004;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportFileVersionSettingInvalid, value));
                }
            }
        }

        /// <summary>
        /// Requires an integer that is a defined McLanguage value, so only 0 to 4 pass. Example:
        /// "3" gives French, while "7" fails IsDefined and throws.
        /// </summary>
        public McLanguage Language
        {
            get
            {
                var value = IniReadValue("MC Language File", "GLFIndex");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.LanguageSettingNotFound);
                }

                int l;
                if (!int.TryParse(value, out l) ||
                    !Enum.IsDefined(typeof(McLanguage), l))
                {
                    throw new InvalidOperationException(string.Format(Resources.LanguageSettingInvalid, l));
                }

                return (McLanguage)l;
            }
        }

        /// <summary>
        /// Returns a layer-standard name as text rather than an enum; codes 0 to 3 are accepted.
        /// </summary>
        public string LayerMapping
        {
            get
            {
                var value = this.IniReadValue("CAD Program", "LayerMapping");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.LayerMappingNotFound);
                }

                if (value == "0") return "AIA";
                if (value == "1") return "ISO13567";
                if (value == "2") return "CP83";
                if (value == "3") return "BS1192";
                throw new InvalidOperationException(string.Format(Resources.LayerMappingNotValid, value));
            }
        }

        /// <summary>
        /// "0", "1" and "2" map to ModelSpace, PaperSpace and ViewScale.
        /// </summary>
        public LineScaling LineScaling
        {
            get
            {
                var value = this.IniReadValue("CAD Program", "LineScaling");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.LineScalingNotFound);
                }

                if (value == "0") return LineScaling.ModelSpace;
                if (value == "1") return LineScaling.PaperSpace;
                if (value == "2") return LineScaling.ViewScale;
                throw new InvalidOperationException(string.Format(Resources.LineScalingInvalid, value));
            }
        }

        /// <summary>
        /// The folder's existence is checked on every read, so the result reflects the file system
        /// at that moment.
        /// </summary>
        public string LiveFolder
        {
            get
            {
                var path = IniReadValue("Live Folder", "Folder");
                if (string.IsNullOrEmpty(path))
                {
                    throw new InvalidOperationException(Resources.LiveFolderSettingNotFound);
                }

                if (!Directory.Exists(path))
                {
                    throw new DirectoryNotFoundException(string.Format(Resources.LiveFolderSettingInvalid, path));
                }

                return path;
            }
        }

        /// <summary>
        /// "0", "1" and "2" map to ByEntity, ByLayer and NewLayer.
        /// </summary>
        public PropOverrideMode PropOverrides
        {
            get
            {
                var value = IniReadValue("CAD Program", "PropOverrides");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.ExportLayerOptionsSettingNotFound);
                }

                switch (value)
                {
                    case "0":
                        return PropOverrideMode.ByEntity;
                    case "1":
                        return PropOverrideMode.ByLayer;
                    case "2":
                        return PropOverrideMode.NewLayer;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportLayerOptionsSettingInvalid, value));
                }
            }
        }

        /// <summary>
        /// Only "0" and "2" are accepted; "1" or any other code throws.
        /// </summary>
        public DisplayUnitType Units
        {
            get
            {
                var value = IniReadValue("Unit Settings", "Distance");
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException(Resources.UnitsSettingNotFound);
                }

                switch (value)
                {
                    case "0":
                        return DisplayUnitType.DUT_METERS;
                    case "2":
                        return DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.UnitsSettingNotValid, value));
                }
            }
        }

        /// <summary>
        /// An empty default means a missing section or key comes back as an empty string, which
        /// each property reports as not found. The returned character count is not used.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath);

        /// <summary>
        /// A 255-character buffer, so longer values come back shortened. The listed exceptions make
        /// this return null, and the callers' IsNullOrEmpty checks treat null the same way as an
        /// empty result.
        /// </summary>
        protected string IniReadValue(string section, string key)
        {
            try
            {
                var temp = new StringBuilder(255);
                GetPrivateProfileString(section, key, string.Empty, temp, 255, this.Path);
                return temp.ToString();
            }
            catch (EntryPointNotFoundException)
            {
                return null;
            }
            catch (MissingMethodException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
            catch (AccessViolationException)
            {
                return null;
            }
            catch (StackOverflowException)
            {
                return null;
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
            catch (NullReferenceException)
            {
                return null;
            }
            catch (SEHException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }
    }
}
