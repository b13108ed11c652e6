namespace Dratezo.Shared.Utilities
{
    using System;
    using System.IO;
    using System.Text;
    using Autodesk.Revit.DB;
    using Dratezo.Shared.Properties;

    /// <summary>
    /// Class for the logic apply to a base ini file managing specific sections, keys and values only.
    /// </summary>
    public class McIniFileBase
    {
        /// <summary>
        /// Gets a value indicating the coordinate order.
        /// </summary>
        public bool CoordinateOrder
        {
            // Every getter here rereads the file on each access. When a key is missing or
            // unrecognised, it throws rather than falling back to a default. Each switch maps
            // numbers stored in the file, so reordering cases changes how existing files are read.
            get
            {
                ////0 = BL > TR;  1 = TR > BL
                string result = this.IniReadValue("Unit Settings", "Coordinate Order");
                // Empty means the key, section or file is missing, since the reader's default is
                // empty. Null means the native call failed.
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.CoordinateOrderSettingNotFound);
                }

                // Only the exact text "0" or "1" is accepted; "01" or "true" throws.
                switch (result)
                {
                    case "0":
                        return false;
                    case "1":
                        return true;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.CoordinateOrderSettingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether decimal coordinates format is used.
        /// </summary>
        public int FormatCoordinates
        {
            get
            {
                ////0 = Decimal;  1 = Real Meters
                string result = this.IniReadValue("Unit Settings", "Format Coordinates");
                // Unlike the switch-based settings, this number is not range-checked: any integer
                // passes. Non-numeric text makes Convert.ToInt32 throw FormatException rather than
                // InvalidOperationException.
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.FormatCoordinatesSettingNotFound);
                }

                // We can safely process the value, because of the building of the ini file.
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Gets a value indicating the format of the heights.
        /// </summary>
        public int FormatHeights
        {
            get
            {
                // 0 = Decimal, 1 = Real Meters, 2 = Below E = Negative; Above E = Possitive;  3 = Above E = Negative; Below E = Possitive
                string result = this.IniReadValue("Unit Settings", "Format Heights");
                // The four meanings listed above are not enforced; any integer is returned as is.
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.FormatHeightsSettingNotFound);
                }

                // We can safely process the value, because of the building of the ini file.
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path { get; protected set; }

        /// <summary>
        /// Gets the colors used in the export.
        /// </summary>
        public ExportColorMode Colors
        {
            get
            {
                string result = this.IniReadValue("CAD Program", "Colors");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.ExportColorsSettingNotFound);
                }

                switch (result)
                {
                    case "0":
                        return ExportColorMode.IndexColors;
                    case "1":
                        return ExportColorMode.TrueColor;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportColorsSettingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets the vendor type from the file.
        /// </summary>
        public int ExportFileTypeIndex
        {
            get
            {
                // 999 = IFC, 1000 = DWG, 1001 = DGN, 1002 = DXF
                string result = this.IniReadValue("CAD Program", "ExportFileType");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.DeviceIndexSettingNotFound);
                }

                // Returned raw: nothing here maps the number to an export format. Text too large
                // for an int throws OverflowException.
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Gets the scaling in the file.
        /// </summary>
        public int ScaleBGToMCUnits
        {
            get
            {
                string result = this.IniReadValue("CAD Program", "ScaleBGToMCUnits");
                // Parsed like FormatCoordinates, so zero and negative values are returned
                // unchecked.
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.DeviceIndexSettingNotFound);
                }

                // We can safely process the value, because of the building of the ini file.
                return Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Gets a value indicating whether fasstest export solids setting is used.
        /// </summary>
        public SolidGeometry ExportOfSolids
        {
            get
            {
                string result = this.IniReadValue("CAD Program", "ExportOfSolids");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.ExportSolidsSettingNotFound);
                }

                switch (result)
                {
                    case "0":
                        return SolidGeometry.Polymesh;
                    case "1":
                        return SolidGeometry.ACIS;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportSolidsSettingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        public ACADVersion FileVersion
        {
            get
            {
                string result = this.IniReadValue("CAD Program", "FileVersion");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.ExportFileVersionSettingNotFound);
                }

                // 0 = ACADVersion.R2010;  1 = ACADVersion.R2007;  2 = ACADVersion.R2004; 3 = ACADVersion.R2000;
                switch (result)
                {
                    case "0":
                        return ACADVersion.R2010;
                    case "1":
                        return ACADVersion.R2007;
                    case "2":
                        return ACADVersion.R2004;
                    case "3":
                        return ACADVersion.R2000;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportFileVersionSettingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets the IFC export profile.
        /// </summary>
        /// <value>The IFC export profile.</value>
        public IFCVersion IFCExportProfile
        {
            get
            {
                string result = this.IniReadValue("CAD Program", "ExportProfile");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.ExportFileVersionSettingNotFound);
                }

                // Numbers 0 to 10 are stored in files, so a new profile must take the next free
                // number rather than shift existing ones.
                switch (result)
                {
                    case "0":
                        return IFCVersion.Default;
                    case "1":
                        return IFCVersion.IFCBCA;
                    case "2":
                        return IFCVersion.IFC2x2;
                    case "3":
                        return IFCVersion.IFC2x3;
                    case "4":
                        return IFCVersion.IFCCOBIE;
                    case "5":
                        return IFCVersion.IFC2x3CV2;
                    case "6":
                        return IFCVersion.IFC2x3FM;
                    case "7":
                        return IFCVersion.IFC4RV;
                    case "8":
                        return IFCVersion.IFC4DTV;
                    case "9":
                        return IFCVersion.IFC2x3BFM;
                    case "10":
                        return IFCVersion.IFC4x3;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportFileVersionSettingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets the language identifier.
        /// </summary>
        public McLanguage Language
        {
            get
            {
                string result = this.IniReadValue("MC Language File", "GLFIndex");
                // A present but non-numeric or undeclared value throws the invalid-setting error
                // below, not this not-found error.
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.LanguageSettingNotFound);
                }

                // We can safely process the value, because of the building of the ini file.
                if (!int.TryParse(result, out var index) || !Enum.IsDefined(typeof(McLanguage), index))
                {
                    throw new InvalidOperationException(string.Format(Resources.LanguageSettingInvalid, index));
                }

                // The cast runs only after TryParse and IsDefined both passed, so the result is
                // always a declared McLanguage member.
                return (McLanguage)index;
            }
        }

        /// <summary>
        /// Gets the layer mapping used in the export.
        /// </summary>
        public string LayerMapping
        {
            get
            {
                // 0 = AIA.txt;  1 = ISO13567;  2 = CP83; 3 = BS1192.txt
                string result = this.IniReadValue("CAD Program", "LayerMapping");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.LayerMappingNotFound);
                }

                // The returned names carry no file extension.
                switch (result)
                {
                    // case var test when test == "0" matches exactly what case "0" would.
                    case var test when test == "0":
                        return "AIA";
                    case var test when test == "1":
                        return "ISO13567";
                    case var test when test == "2":
                        return "CP83";
                    case var test when test == "3":
                        return "BS1192";
                    default:
                        throw new InvalidOperationException(string.Format(Resources.LayerMappingNotValid, result));
                }
            }
        }

        /// <summary>
        /// Gets the line scaling.
        /// </summary>
        public LineScaling LineScaling
        {
            get
            {
                // 0 = LineScaling.ModelSpace (Model Space);  1 = LineScaling.PaperSpace (Paper Space);  2 = LineScaling.ViewScale (ViewScale)
                string result = this.IniReadValue("CAD Program", "LineScaling");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.LineScalingNotFound);
                }

                switch (result)
                {
                    case var test when test == "0":
                        return LineScaling.ModelSpace;
                    case var test when test == "1":
                        return LineScaling.PaperSpace;
                    case var test when test == "2":
                        return LineScaling.ViewScale;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.LineScalingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets the live folder.
        /// </summary>
        public string LiveFolder
        {
            get
            {
                string result = this.IniReadValue("Live Folder", "Folder");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.LiveFolderSettingNotFound);
                }

                // Existence is checked on every read, so a folder removed after startup makes this
                // getter throw DirectoryNotFoundException.
                if (!Directory.Exists(result))
                {
                    throw new DirectoryNotFoundException(string.Format(Resources.LiveFolderSettingInvalid, result));
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the prop override.
        /// </summary>
        public PropOverrideMode PropOverrides
        {
            get
            {
                string result = this.IniReadValue("CAD Program", "PropOverrides");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.ExportLayerOptionsSettingNotFound);
                }

                switch (result)
                {
                    case "0":
                        return PropOverrideMode.ByEntity;
                    case "1":
                        return PropOverrideMode.ByLayer;
                    case "2":
                        return PropOverrideMode.NewLayer;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.ExportLayerOptionsSettingInvalid, result));
                }
            }
        }

        /// <summary>
        /// Gets the units used in the file.
        /// </summary>
        public ForgeTypeId Units
        {
            get
            {
                string result = this.IniReadValue("Unit Settings", "Distance");
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException(Resources.UnitsSettingNotFound);
                }

                // Only "0" (meters) and "2" (feet and fractional inches) are accepted. "1" and any
                // other value throw.
                switch (result)
                {
                    case "0":
                        return UnitTypeId.Meters;
                    case "2":
                        return UnitTypeId.FeetFractionalInches;
                    default:
                        throw new InvalidOperationException(string.Format(Resources.UnitsSettingNotValid, result));
                }
            }
        }

        /// <summary>
        /// Helps read values from the ini file.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// Value located at the given section and key in the file.
        /// </returns>
        protected string IniReadValue(string section, string key)
        {
            // Callers test the result with IsNullOrEmpty, so a missing key and a failed native
            // call both surface as the getter's not-found error.
            try
            {
                // The buffer holds 255 characters including the terminator, so at most 254 come
                // back and longer values are cut off.
                var retVal = new StringBuilder(255);
                // The returned character count is not used. Path is set only by a derived class
                // and should be a full path, because a bare file name is looked up in the Windows
                // directory. Nothing is cached, so edits to the file show on the next read.
                GetPrivateProfileString(section, key, string.Empty, retVal, 255, this.Path);
                return retVal.ToString();
            }
            catch (EntryPointNotFoundException)
            {
                // Each listed failure of the native call is turned into null rather than passed to
                // the caller.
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
            catch (System.Runtime.InteropServices.SEHException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Get the value matching the section/key from the config file in the MC_Clip folder.
        /// </summary>
        /// <param name="section">The name of the section in the ini file.</param>
        /// <param name="key">The name of the key in the ini file.</param>
        /// <param name="val">The value of the key at the section in the ini file.</param>
        /// <param name="size">Determines the specified capacity for the internal string builder.</param>
        /// <param name="filePath">The path of the file to search in.</param>
        /// <returns>The number of characters in the buffer.</returns>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    }
}
