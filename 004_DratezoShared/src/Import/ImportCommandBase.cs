/*
 * Decides whether an import command can run for the active document, and parses a sectioned text
 * file into named point groups for derived commands to import. ImportAvailable checks for a cached
 * answer first and stores each result it computes, so later calls skip the document checks.
 * ReadFileToPoints sends each bracketed header line to a group and turns every other line into a
 * Point, using the settings' unit and the given transformation. ImportFromFile is left to derived
 * classes to consume those groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.ExternalService;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Import
{
    /// <summary>
    /// A simple base implementation for running import commands.
    /// </summary>
    public abstract class ImportCommandBase : CommandBase, IImportCommand
    {
        /// <summary>
        /// When implemented in a derived class, represents the actual import.
        /// </summary>
        public abstract Result ImportFromFile(Document document, IEnumerable<PointGroup> pointGroups, SettingModelBase settings, RevitApplicationBase revitApplication);

        /// <summary>
        /// Returns whether this import is available.
        /// </summary>
        public bool ImportAvailable(UIApplication applicationData, IEnumerable<Symbol> builtInSymbols, string importFile)
        {
            try
            {
                if(TryGetValue(out bool value))
                    return value;

                // Each failing check caches false, so later calls return false without repeating
                // the checks.
                if(!CheckDocumentUnitAndVersion(applicationData))
                    return AddToCache(false);

                Document document = applicationData.ActiveUIDocument.Document;
                RevitApplicationBase application = GetExternalApplication<RevitApplicationBase>(applicationData);

                if(application.Upgrader.NeedsUpgrade(document))
                    return AddToCache(false);

                if(!File.Exists(importFile))
                    return AddToCache(false);

                // An empty symbol list yields false, because All alone would be true when there
                // are no symbols.
                return AddToCache(builtInSymbols.Any() && builtInSymbols.All(symbol => symbol.ExistsInDocument(document)));
            }
            catch(Exception)
            {
                // An exception returns false without caching it, so the next call runs the checks
                // again.
                return false;
            }
        }

        /// <summary>
        /// Reads the given <paramref name="importFile" /> into a list of point groups.
        /// </summary>
        protected IEnumerable<PointGroup> ReadFileToPoints(string importFile, Application application, SettingModelBase settings, Transform transformation)
        {
            if(string.IsNullOrWhiteSpace(importFile))
                throw new ArgumentNullException(nameof(importFile));

            if(application == null)
                throw new ArgumentNullException(nameof(application));

            if(settings == null)
                throw new ArgumentNullException(nameof(settings));

            if(transformation == null)
                throw new ArgumentNullException(nameof(transformation));

            List<PointGroup> pointGroups = new List<PointGroup>();

            application.WriteJournalComment($"Starting the actual import from file {importFile}", true);

            // Matches a whole trimmed line wrapped in brackets and lazily captures what lies
            // between them: '[Area 1]' gives 'Area 1', and '[]' gives an empty group name.
            Regex nameRegex = new Regex(@"^\[(.*?)\]$", RegexOptions.Compiled);
            PointGroup currentGroup = null;

            // The file is opened read-only, and the reader detects its encoding from a byte order
            // mark. The using block disposes the reader even when parsing throws.
            using(StreamReader file = new StreamReader(File.Open(importFile, FileMode.Open, FileAccess.Read), true))
            {
                while(!file.EndOfStream)
                {
                    string line = file.ReadLine();
                    application.WriteJournalComment($"Got line from import file: {line}", true);

                    if(string.IsNullOrWhiteSpace(line))
                        continue;

                    Match nameMatch = nameRegex.Match(line.Trim());
                    if(nameMatch.Success)
                    {
                        // New groups are added only when no group has that name, so names stay
                        // unique and SingleOrDefault cannot find two matches. A repeated header
                        // resumes adding points to the earlier group.
                        string groupName = nameMatch.Groups[1].Value;

                        // Tries to find a point group with the given name.
                        currentGroup = pointGroups.SingleOrDefault(x => x.Name == groupName);

                        // Creates a new group.
                        if(currentGroup == null)
                        {
                            // Groups read from a file always start at 1, the same argument slot
                            // that PlaceCommandBase fills with the group's StartId.
                            currentGroup = new PointGroup(groupName, 1);
                            pointGroups.Add(currentGroup);
                        }

                        continue;
                    }

                    // The point is parsed before the header check, so a malformed line ahead of
                    // any header may fail in the Point constructor rather than with
                    // GroupHeaderNotFound.
                    Point point = new Point(line.Trim(), (UnitKind)settings.UnitType, true, transformation);

                    if(currentGroup == null)
                        throw new FormatException(Resources.GroupHeaderNotFound);

                    currentGroup.Points.Add(point.Number, point);
                }
            }

            return pointGroups;
        }
    }
}
