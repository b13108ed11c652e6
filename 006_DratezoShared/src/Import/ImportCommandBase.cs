/*
 * Provides shared import-command logic: a cached check of whether an import can run, and a reader
 * that turns a text file of grouped point lines into PointGroup objects. ImportAvailable requires
 * a valid document, no pending settings upgrade, an existing file and the built-in symbols present
 * in the document. Subclasses implement ImportFromFile and can use ReadFileToPoints to parse the
 * file with the settings' unit type and a transform.
 */
namespace Dratezo.Shared.Import
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Dratezo.Shared.Points;
    using Dratezo.Shared.Settings;
    using Dratezo.Shared.Utilities;
    using Point = Dratezo.Shared.Points.Point;

    public abstract class ImportCommandBase : CommandBase, IImportCommand
    {
        public abstract Result ImportFromFile(Document document, IEnumerable<PointGroup> pointGroups, SettingModelBase settings, RevitApplicationBase revitApplication);

        /// <summary>
        /// Every outcome reached without an exception is stored through AddToCache, so later calls
        /// return early via TryGetValue. An exception returns false without caching.
        /// </summary>
        public bool ImportAvailable(UIApplication applicationData, IEnumerable<Symbol> builtInSymbols, string importFile)
        {
            try
            {
                if (this.TryGetValue(out var result))
                {
                    return result;
                }

                if (!this.CheckDocumentUnitAndVersion(applicationData))
                {
                    return this.AddToCache(false);
                }

                var document = applicationData.ActiveUIDocument.Document;
                var revitApplication = this.GetExternalApplication<RevitApplicationBase>(applicationData);
                // A document whose stored settings are still in an older schema cannot import
                // until it has been upgraded.
                if (revitApplication.Upgrader.NeedsUpgrade(document))
                {
                    return this.AddToCache(false);
                }

                if (!File.Exists(importFile))
                {
                    return this.AddToCache(false);
                }

                // An empty symbol list yields false, because Any fails before All is checked.
                return this.AddToCache(builtInSymbols.Any() && builtInSymbols.All(symbol => symbol.ExistsInDocument(document)));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Blank lines are skipped, and a trimmed line such as "[Survey]" opens or reopens the
        /// group "Survey". Every other line is parsed as a point into the current group. For
        /// example, the lines "[A]", "p1", "[B]", "p2", "[A]", "p3" give two groups: A with p1 and
        /// p3, and B with p2.
        /// </summary>
        protected IEnumerable<PointGroup> ReadFileToPoints(string importFile, Autodesk.Revit.ApplicationServices.Application application, SettingModelBase settings, Transform transformation)
        {
            if (string.IsNullOrWhiteSpace(importFile))
            {
                throw new ArgumentNullException(nameof(importFile));
            }

            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (transformation == null)
            {
                throw new ArgumentNullException(nameof(transformation));
            }

            var returnGroups = new List<PointGroup>();

            application.WriteJournalComment(string.Format("Starting the actual import from file {0}", importFile), true);
            var regexGroupDescription = new Regex(@"^\[(.*?)\]$", RegexOptions.Compiled);
            PointGroup currentGroup = null;
            using (var stream = File.Open(importFile, FileMode.Open, FileAccess.Read))
            {
                // Passing true lets the reader detect the encoding from a byte order mark.
                var file = new StreamReader(stream, true);
                while (!file.EndOfStream)
                {
                    var s = file.ReadLine();
                    application.WriteJournalComment(string.Format("Got line from import file: {0}", s), true);
                    if (string.IsNullOrWhiteSpace(s))
                    {
                        continue;
                    }

                    var regexResult = regexGroupDescription.Match(s.Trim());
                    if (regexResult.Success)
                    {
                        var groupName = regexResult.Groups[1].Value;
                        // Reusing an existing group with the same name merges repeated sections
                        // instead of creating duplicate groups.
                        currentGroup = returnGroups.SingleOrDefault(x => x.Name == groupName);
                        if (currentGroup == null)
                        {
                            currentGroup = new PointGroup(groupName, 1);
                            returnGroups.Add(currentGroup);
                        }

                        continue;
                    }

                    // The line is parsed before the header check, so a parse error in a point line
                    // surfaces before the missing-header error.
                    var p = new Point(s.Trim(), settings.UnitType, true, transformation);
                    if (currentGroup == null)
                    {
                        throw new FormatException(Properties.Resources.GroupHeaderNotFound);
                    }

                    // Points are keyed by their number within the group.
                    currentGroup.Points.Add(p.Number, p);
                }
            }

            return returnGroups;
        }
    }
}
