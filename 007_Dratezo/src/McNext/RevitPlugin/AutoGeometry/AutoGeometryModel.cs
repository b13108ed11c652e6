/*
 * Holds the choices for the AutoGeometry wizard, namely which geometry kinds to extract, the face,
 * centre-line and segmentation options and the point sort order, together with the start and
 * finish page texts. The constructor copies the selected elements, whose count appears in the
 * start page subtext. It also seeds the group, symbol, size, rotation and prefix from the document
 * settings and takes the segmentation unit from the ini file.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Dratezo.Shared.Points;
using Dratezo.Shared.Utilities;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Models;
using Dratezo.McNext.RevitPlugin.Properties;
using Dratezo.McNext.RevitPlugin.Settings;

namespace Dratezo.McNext.RevitPlugin.AutoGeometry
{
    public class AutoGeometryModel : WizardModelBase, IStartPage, IGeometryOptions, ISortOrder, ISummary, IFinishPage
    {
        /// <summary>
        /// This is a private copy of the selected elements, and only its count is used, for the
        /// start page subtext.
        /// </summary>
        private readonly List<Element> _selection;

        public bool Arcs { get; set; }
        public CenterLineOptions CenterLineOptions { get; set; }
        public bool CenterLines { get; set; }
        public bool CenterPoints { get; set; }
        public bool DoPoints { get; set; }
        public bool Elements { get; set; }
        public bool Ellipses { get; set; }
        public FaceOptions FaceOptions { get; set; }
        public bool HermiteSplines { get; set; }
        public bool Instances { get; set; }
        public bool Lines { get; set; }
        public bool Meshes { get; set; }
        public bool MidpointsArcs { get; set; }
        public bool MidpointsEllipses { get; set; }
        public bool MidpointsFaces { get; set; }
        public bool NurbSplines { get; set; }
        public bool Polylines { get; set; }
        public bool Profiles { get; set; }
        public bool Solids { get; set; }

        public SegmentationControlViewModel Segmentation { get; set; }

        public PointSortOrder SortOrder { get; set; }

        public string StartPageDescription
        {
            get { return Resources.AutoGeometryStartPageDescription; }
        }

        public string StartPageSubtext
        {
            get
            {
                // The selection count fills the resource's format placeholder; for example, three
                // selected elements insert the number 3.
                return string.Format(Resources.AutoGeometryStartPageSubtext, _selection.Count);
            }
        }

        public string FinishPageDescription
        {
            get { return Resources.AutoGeometryFinishPageDescription; }
        }

        public string FinishPageSubtext
        {
            get { return Resources.AutoGeometryFinishPageSubtext; }
        }

        public AutoGeometryModel(Document document, SettingModel settingModel, IEnumerable<Element> selection, RevitApplication revitApplication, McIniFileBase iniFile)
            : base(null, settingModel.Groups, revitApplication.wizardModelState)
        {
            Points = new List<Dratezo.Shared.Points.Point>();
            // The ini file's unit setting is cast to UnitKind, so the segmentation distances are
            // entered in that unit.
            Segmentation = new SegmentationControlViewModel() { UnitKind = (Dratezo.Shared.UnitKind)iniFile.Units };

            // Copying enumerates the incoming sequence once, so the count stays fixed even if the
            // source is a deferred query.
            _selection = new List<Element>(selection);

            GroupName = settingModel.Group.Name;
            Symbol = settingModel.Symbol;
            Annotation = Annotation.Symbol;
            PointSize = settingModel.PointSize;
            Rotation = settingModel.Rotation;
            Prefix = settingModel.Prefix;

            // Placement position and number shift have fixed defaults instead of values taken from
            // the settings.
            Position = Corner.TopRight;
            ShiftNumber = 0;
        }
    }
}
