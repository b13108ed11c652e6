/*
 * Places independent tags beside point instances in the active view and decides whether the tag
 * command is available. IsCommandAvailable rejects 3D views and reuses a cached answer when one
 * exists. Otherwise it checks the document's units, version and upgrade state, then looks for any
 * placed point instance that has a "Number" parameter. The protected TagPoints runs the static
 * TagPoints in a transaction with fixed choices. The static TagPoints can delete existing tags on
 * point hosts, skips hidden or already-tagged points, offsets each tag head by a distance scaled
 * by point size, and swaps the tag type according to the annotation kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared;
using Dratezo.Shared.Extensions;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Tags
{
    public class TagCommandBase : CommandBase
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            try
            {
                // exit in 3D view
                if (applicationData.ActiveUIDocument.ActiveView is View3D)
                {
                    // This check comes before the cache lookup, so a 3D view always gives false,
                    // whatever answer is cached.
                    return false;
                }

                // TryGetValue and AddToCache come from CommandBase; the answers passed to
                // AddToCache below are stored, so later calls skip the document scan.
                bool available;

                // Get cached result from earlier, for performance
                if (TryGetValue(out available))
                {
                    return available;
                }

                // Check document units and version
                if (!CheckDocumentUnitAndVersion(applicationData))
                {
                    return AddToCache(false);
                }

                var doc = applicationData.ActiveUIDocument.Document;

                // Needs upgrade?
                var application = GetExternalApplication<RevitApplicationBase>(applicationData);
                // A document that needs an upgrade gets a cached false, the same as a failed unit
                // or version check.
                if (application.Upgrader.NeedsUpgrade(doc))
                {
                    return AddToCache(false);
                }

                // Determine if any points are placed
                var symbols = Symbol.GetAllFromDocument(doc);
                // The first symbol that has an instance carrying a "Number" parameter ends the
                // search with a cached true.
                foreach (var symbol in symbols)
                {
                    // List all elements in document
                    var FamilyInstances = new FilteredElementCollector(doc);
                    // WherePasses narrows this collector in place, so afterwards FamilyInstances
                    // holds only instances of the current symbol.
                    FamilyInstances.WherePasses(new FamilyInstanceFilter(doc, symbol.Id));
                    
                    // The inner test is true as soon as any parameter named "Number" exists; the
                    // integer read by AsInteger does not affect the result.
                    if (FamilyInstances.Any())
                    {
                        // List all parameters and filter for "Number"
                        if (FamilyInstances
                            .SelectMany(element => element.Parameters.Cast<Parameter>())
                            .Where(x => x.Definition.Name == "Number").Select(x => x.AsInteger()).Any())
                        {
                            return AddToCache(true);
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }

            // Reached when no symbol has numbered instances or when an exception was swallowed;
            // this false is not cached, so the next call scans the document again.
            return false;
        }

        
        /// <summary>
        /// Always returns Succeeded; an exception from tagging propagates, and the using block
        /// disposes the uncommitted transaction.
        /// </summary>
        protected Result TagPoints(Document document, SettingModelBase settings, RevitApplicationBase revitApplication, IEnumerable<Point> points)
        {
            // start transaction
            using (var trans = new Transaction(document, Resources.TagButtonText))
            {
                trans.Start();

                // Tags at the top-right, keeps existing tags and uses the point-number annotation;
                // settings matters here only for its unit type.
                TagPoints(settings, points, document, Corner.TopRight, false, Dratezo.Shared.Points.Annotation.PointNumber);

                document.Regenerate();

                trans.Commit();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// An element counts as hidden when it is hidden itself or when its category or any parent
        /// category is not visible in the view. The walk stops at the first hidden category or at a
        /// null parent. An element with no category is judged only by its own visibility.
        /// </summary>
        private static bool IsHiddenElementOrCategory(Element e, View v)
        {
            var isHidden = e.IsHidden(v);

            // If it is not hidden by element, check if any of its categories are hidden
            if (!isHidden)
            {
                var category = e.Category;

                while (category != null && !isHidden)
                {
                    isHidden = !category.get_Visible(v);
                    category = category.Parent;
                }
            }

            return isHidden;
        }

        /// <summary>
        /// Tag all points
        /// </summary>
        /// <param name="settings">Settings</param>
        /// <param name="points">List of point_instances to tag</param>
        /// <param name="document">Document for annotation</param>
        /// <param name="corner">Corner in which point should be placed</param>
        /// <param name="deleteTags">Delete exsting tags?</param>
        /// <param name="annotation">Published tag or tag with details</param>
        public static void TagPoints(SettingModelBase settings,
            IEnumerable<Point> points,
            Document document,
            Corner corner,
            bool deleteTags,
            Annotation annotation)
        {
            // Do not tag in 3D-view
            if (document.ActiveView is View3D)
            {
                // In a 3D view nothing is deleted or created, so the surrounding transaction
                // commits no changes.
                return;
            }

            // Get tags in view
            var oldtags = Tag.FromDocument(document.ActiveView, document).Select(x => x.Host.Id).ToList();

            // Delete old tags if applicable
            if (deleteTags)
            {
                // oldtags holds host element ids, so the view's tags on those hosts are looked up
                // and deleted.
                var tagIds = new FilteredElementCollector(document, document.ActiveView.Id)
                    .OfClass(typeof(IndependentTag)).Cast<IndependentTag>()
                    .Where(t => oldtags.Contains(t.TaggedLocalElementId)).Select(t => t.Id).ToList();
                // The ids were copied into a list with ToList, so deleting here does not change a
                // collector that is still being enumerated.
                foreach (var id in tagIds)
                {
                    document.Delete(id);
                }
            }

            // The same active view is used for the hidden check, for tag creation and for placing
            // the tag head.
            var view = document.ActiveView;

            foreach (var point in points)
            {
                // Skip hidden points
                if (IsHiddenElementOrCategory(point.Instance, view))
                {
                    continue;
                }

                // Skip if there already is a tag and and overwriting is not required.
                if (!deleteTags && oldtags.Contains(point.Instance.Id))
                {
                    // oldtags was read before any tag was created in this call, so with deleteTags
                    // false only tags that existed beforehand cause a skip.
                    continue;
                }

                // get basic point data to place tag
                var instance = point.Instance;
                // Every point instance must be located by a point; any other kind of location
                // makes this cast throw.
                var loc = ((LocationPoint)instance.Location).Point;

                // determine multiplication factor for shifting tag.
                var factor = point.PointSize;

                // Converts the point size from display units to feet, Revit's internal length
                // unit. For example, a size of 500 mm gives 500 / 304.8 ≈ 1.64 ft. Unit types not
                // listed, such as feet, leave the factor unchanged.
                switch (settings.UnitType)
                {
                    case DisplayUnitType.DUT_FRACTIONAL_INCHES:
                    case DisplayUnitType.DUT_DECIMAL_INCHES:
                        factor /= 12; // Inches to feet
                        break;
                    case DisplayUnitType.DUT_MILLIMETERS:
                        factor /= 304.8; // From mm to foot.
                        break;
                    case DisplayUnitType.DUT_CENTIMETERS:
                        factor /= 30.48; // From cm to foot.
                        break;
                    case DisplayUnitType.DUT_METERS:
                    case DisplayUnitType.DUT_METERS_CENTIMETERS:
                        factor /= .3048; // From m to foot.
                        break;
                }

                // Get reference
                var reference = new Reference(instance);

                // Create tag
                var newTag = IndependentTag.Create(document, view.Id, reference, true, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, loc);

                // Modify placement
                switch (corner)
                {
                    // The head is moved 4 × factor sideways and 1.5 × factor up or down, with
                    // signs chosen by corner, and Z is kept. With a factor of 1.64, TopRight moves
                    // it by +6.56 in X and +2.46 in Y. A corner value not listed leaves the head
                    // at the point where it was created.
                    case Corner.TopRight:
                        newTag.TagHeadPosition = new XYZ(loc.X + factor * 4, loc.Y + factor * 1.5, loc.Z);
                        break;
                    case Corner.BottomRight:
                        newTag.TagHeadPosition = new XYZ(loc.X + factor * 4, loc.Y - factor * 1.5, loc.Z);
                        break;
                    case Corner.TopLeft:
                        newTag.TagHeadPosition = new XYZ(loc.X - factor * 4, loc.Y + factor * 1.5, loc.Z);
                        break;
                    case Corner.BottomLeft:
                        newTag.TagHeadPosition = new XYZ(loc.X - factor * 4, loc.Y - factor * 1.5, loc.Z);
                        break;
                }

                // Get point number tag
                switch (annotation)
                {
                    case Annotation.None:
                        break;
                    // Each kind except None looks up a tag type by name and assigns it; None keeps
                    // the type picked by category. Several kinds share one name: Height,
                    // Coordinates and HeightCoordinates all use "Annotation_Coordinates".
                    case Annotation.PointNumber:
                        var pointnumberSymbol = new Symbol("Annotation_Mark", null);

                        var pointnumberFamilyInDocument = pointnumberSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(pointnumberFamilyInDocument.Id);

                        break;
                    case Annotation.Description:
                        var descriptionSymbol = new Symbol("Annotation_Description", null);

                        // Get details tag
                        var descriptionFamilyInDocument = descriptionSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(descriptionFamilyInDocument.Id);
                        break;
                    case Annotation.Height:
                        var heightSymbol = new Symbol("Annotation_Coordinates", null);

                        // Get details tag
                        var heightFamilyInDocument = heightSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(heightFamilyInDocument.Id);
                        break;
                    case Annotation.Coordinates:
                        var coordinateSymbol = new Symbol("Annotation_Coordinates", null);

                        // Get details tag
                        var coordinateFamilyInDocument = coordinateSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(coordinateFamilyInDocument.Id);
                        break;
                    case Annotation.PointNumberDescription:
                        var postHeadSymbol = new Symbol("Annotation_Mark_Description", null);

                        // Get details tag
                        var postHeadFamilyInDocument = postHeadSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(postHeadFamilyInDocument.Id);
                        break;
                    case Annotation.PointNumberHeight:
                        var postHeightSymbol = new Symbol("Annotation_Mark_Coordinates", null);

                        // Get details tag
                        var postHeightFamilyInDocument = postHeightSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(postHeightFamilyInDocument.Id);
                        break;
                    case Annotation.PointNumberCoordinates:
                        var postCoordinateSymbol = new Symbol("Annotation_Mark_Coordinates", null);

                        // Get details tag
                        var postCoordinateFamilyInDocument = postCoordinateSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(postCoordinateFamilyInDocument.Id);
                        break;
                    case Annotation.DescriptionHeight:
                        var detailHeightSymbol = new Symbol("Annotation_Description_Coordinates", null);

                        // Get details tag
                        var detailHeightFamilyInDocument = detailHeightSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(detailHeightFamilyInDocument.Id);
                        break;
                    case Annotation.DescriptionCoordinates:
                        var detailCoordinateSymbol = new Symbol("Annotation_Description_Coordinates", null);

                        // Get details tag
                        var detailCoordinateFamilyInDocument = detailCoordinateSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(detailCoordinateFamilyInDocument.Id);
                        break;
                    case Annotation.HeightCoordinates:
                        var topPostSymbol = new Symbol("Annotation_Coordinates", null);

                        // Get details tag
                        var topPostFamilyInDocument = topPostSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(topPostFamilyInDocument.Id);
                        break;
                    case Annotation.PointNumberDescriptionHeight:
                        var postHeadHeightSymbol = new Symbol("Annotation_Mark_Description_Coordinates", null);

                        // Get details tag
                        var postHeadHeightFamilyInDocument = postHeadHeightSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(postHeadHeightFamilyInDocument.Id);
                        break;
                    case Annotation.PointNumberDescriptionCoordinates:
                        var postHeadCoordinateSymbol = new Symbol("Annotation_Mark_Description_Coordinates", null);

                        // Get details tag
                        var postHeadCoordinateFamilyInDocument = postHeadCoordinateSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(postHeadCoordinateFamilyInDocument.Id);
                        break;
                    case Annotation.PointNumberHeightCoordinates:
                        var postHeightCoordinateSymbol = new Symbol("Annotation_Mark_Coordinates", null);

                        // Get details tag
                        var postHeightCoordinateFamilyInDocument = postHeightCoordinateSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(postHeightCoordinateFamilyInDocument.Id);
                        break;
                    case Annotation.DescriptionHeightCoordinates:
                        var detailHeightCoordinateSymbol = new Symbol("Annotation_Description_Coordinates", null);

                        // Get details tag
                        var detailHeightCoordinateFamilyInDocument = detailHeightCoordinateSymbol.GetFromDocument(document);
                        newTag.ChangeTypeId(detailHeightCoordinateFamilyInDocument.Id);
                        break;
                    default:
                        // The throw happens after the tag has been created; under the protected
                        // TagPoints it leaves the transaction uncommitted.
                        throw new ArgumentOutOfRangeException(nameof(annotation), Resources.InvalidAnnotation);
                }
            }
        }
    }
}
