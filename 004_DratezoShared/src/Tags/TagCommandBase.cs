/*
 * Places and maintains point tags in the active non-3D view and decides whether the tag command
 * can run. Availability rejects 3D views, uses a cached answer when there is one, then checks
 * document unit and version, pending upgrades, and whether any point-symbol instance has a
 * "Number" parameter. TagPoints creates tags offset from each visible point by a corner rule, and
 * UpdateTagPoints moves and retypes tags that already exist; both map the chosen Annotation to a
 * tag type through UpdateTagTypeId. The static methods change the document, so they run inside a
 * transaction such as the one the protected TagPoints opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Dratezo.Shared.Points;
using Dratezo.Shared.Properties;
using Dratezo.Shared.Settings;
using Dratezo.Shared.Utilities;
using Point = Dratezo.Shared.Points.Point;

namespace Dratezo.Shared.Tags;

public class TagCommandBase : CommandBase
{
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        try
        {
            // The 3D-view check comes before the cache lookup, so a 3D view returns false without
            // reading or writing the cached answer.
            if (applicationData.ActiveUIDocument.ActiveView is View3D) return false;

            bool result;
            if (TryGetValue(out result)) return result;

            // Failing the unit/version check or the upgrade check stores false through AddToCache,
            // so later calls can answer from the cache.
            if (!CheckDocumentUnitAndVersion(applicationData)) return AddToCache(false);

            var document = applicationData.ActiveUIDocument.Document;

            var revitApplication = GetExternalApplication<RevitApplicationBase>(applicationData);

            if (revitApplication.Upgrader.NeedsUpgrade(document)) return AddToCache(false);

            // Returns true as soon as one point symbol has placed instances with a parameter named
            // "Number". AsInteger only projects the values, so having the parameter is what
            // counts.
            foreach (var symbol in Symbol.GetAllFromDocument(document))
            {
                var collector = new FilteredElementCollector(document);
                collector.WherePasses(new FamilyInstanceFilter(document, symbol.Id));

                if (!collector.Any())
                    continue;

                if (collector.SelectMany(element => element.Parameters.Cast<Parameter>())
                    .Where(x => x.Definition.Name == "Number").Select(x => x.AsInteger()).Any())
                    return AddToCache(true);
            }
        }
        catch
        {
        }

        // This is reached when no symbol qualified or when any check threw. It returns false
        // without caching, so the next call repeats the scan.
        return false;
    }

    /// <summary>
    /// Runs the static TagPoints in one transaction titled with the tag button text. It always uses
    /// the top-right corner, keeps existing tags and labels with point numbers, then regenerates
    /// the document and commits before returning Succeeded.
    /// </summary>
    protected Result TagPoints(Document document, SettingModelBase settings, RevitApplicationBase revitApplication,
        IEnumerable<Point> points)
    {
        using (var transaction = new Transaction(document, Resources.TagButtonText))
        {
            transaction.Start();
            TagPoints(settings, points, document, Corner.TopRight, false, Annotation.PointNumber);
            document.Regenerate();
            transaction.Commit();
        }

        return Result.Succeeded;
    }

    /// <summary>
    /// An element counts as hidden if it is hidden in the view itself, or if its category or any
    /// parent category is not visible there. The loop stops at the first hidden level.
    /// </summary>
    private static bool IsHiddenElementOrCategory(Element e, View v)
    {
        var hidden = e.IsHidden(v);
        if (!hidden)
        {
            var cat = e.Category;
            while (cat != null && !hidden)
            {
                hidden = !cat.get_Visible(v);
                cat = cat.Parent;
            }
        }

        return hidden;
    }

    /// <summary>
    /// Adjusts only tags that already exist for the given points. Points that are hidden or have no
    /// tag are skipped, the head moves only when useNewPosition is set, and the tag type is always
    /// reset from annotation.
    /// </summary>
    public static void UpdateTagPoints(SettingModelBase settings, IEnumerable<Point> points, Document document,
        Corner corner, bool useNewPosition, Annotation annotation)
    {
        if (document.ActiveView is View3D) return;

        var tagList = Tag.FromDocument(document.ActiveView, document).ToList();
        foreach (var point in points)
        {
            if (IsHiddenElementOrCategory(point.Instance, document.ActiveView)) continue;

            var instance = point.Instance;
            var xyz = (instance.Location as LocationPoint).Point;
            var pointSize = GetPointSize(settings, point);

            // Only the first tag found for an instance is updated; other tags on the same host
            // keep their position and type.
            var tag = tagList.FirstOrDefault(x => x.Host.Id == instance.Id)?.Instance;
            if (tag == null) continue;

            if (useNewPosition) UpdateTagHeadPosition(corner, tag, xyz, pointSize);
            UpdateTagTypeId(document, annotation, tag);
        }
    }

    /// <summary>
    /// Creates one tag per visible point at the corner offset. With deleteTags, every point tag
    /// found in the view is deleted first and every visible point is retagged. Without it, points
    /// whose instance already has a tag are left alone.
    /// </summary>
    public static void TagPoints(SettingModelBase settings, IEnumerable<Point> points, Document document, Corner corner,
        bool deleteTags, Annotation annotation)
    {
        if (document.ActiveView is View3D) return;

        var existingTags = Tag.FromDocument(document.ActiveView, document).ToList();
        var taggedHostIds = existingTags.Select(x => x.Host.Id).ToList();

        if (deleteTags)
            foreach (var existingTag in existingTags)
            {
                document.Delete(existingTag.Instance.Id);
            }

        var view = document.ActiveView;
        foreach (var point in points)
        {
            if (IsHiddenElementOrCategory(point.Instance, view)) continue;

            if (!deleteTags && taggedHostIds.Contains(point.Instance.Id)) continue;

            var instance = point.Instance;
            var xyz = (instance.Location as LocationPoint).Point;
            var pointSize = GetPointSize(settings, point);
            xyz = GetTagHeadPosition(corner, xyz, pointSize);

            var reference = new Reference(instance);
            // The tag is created by category, horizontal and with a leader (the true argument),
            // and its head is then set explicitly to the computed position.
            var newTag = IndependentTag.Create(document, view.Id, reference, true, TagMode.TM_ADDBY_CATEGORY,
                TagOrientation.Horizontal, xyz);
            newTag.TagHeadPosition = xyz;
            UpdateTagTypeId(document, annotation, newTag);
        }
    }

    /// <summary>
    /// Multiplies the point size by the factor UnitKind gives from the settings unit to feet,
    /// Revit's internal length unit, so the offsets are in model feet. For example, a factor of 0.5
    /// turns a size of 2 into 1.
    /// </summary>
    private static double GetPointSize(SettingModelBase settings, Point point)
    {
        var scale = UnitKind.GetScaleFactor((UnitKind)settings.UnitType, UnitKind.Feet);
        return point.PointSize * scale;
    }

    private static void UpdateTagHeadPosition(Corner corner, IndependentTag tag, XYZ xyz, double pointSize)
    {
        tag.TagHeadPosition = GetTagHeadPosition(corner, xyz, pointSize);
    }

    /// <summary>
    /// Moves the head four point sizes sideways and one and a half up or down, keeping Z. For
    /// example, size 0.5 at (10, 20) with TopRight gives (12, 20.75). Any other corner value puts
    /// the head on the point.
    /// </summary>
    private static XYZ GetTagHeadPosition(Corner corner, XYZ xyz, double pointSize)
    {
        return corner switch
        {
            Corner.TopRight => new XYZ(xyz.X + pointSize * 4, xyz.Y + pointSize * 1.5, xyz.Z),
            Corner.BottomRight => new XYZ(xyz.X + pointSize * 4, xyz.Y - pointSize * 1.5, xyz.Z),
            Corner.TopLeft => new XYZ(xyz.X - pointSize * 4, xyz.Y + pointSize * 1.5, xyz.Z),
            Corner.BottomLeft => new XYZ(xyz.X - pointSize * 4, xyz.Y - pointSize * 1.5, xyz.Z),
            _ => new XYZ(xyz.X, xyz.Y, xyz.Z)
        };
    }

    /// <summary>
    /// Switches the tag to the family type named for the annotation, found through
    /// Symbol.GetFromDocument. Several annotations share a type: Height, Coordinates and
    /// HeightCoordinates all use Annotation_Coordinates, and the combinations collapse in the same
    /// way. None leaves the type unchanged even though its case follows default, and any value
    /// without a case throws.
    /// </summary>
    private static void UpdateTagTypeId(Document document, Annotation annotation, IndependentTag tag)
    {
        FamilySymbol symbol;
        switch (annotation)
        {
            case Annotation.PointNumber:
                var number = new Symbol("Annotation_Mark", null);
                symbol = number.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.Description:
                var description = new Symbol("Annotation_Description", null);
                symbol = description.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.Height:
                var height = new Symbol("Annotation_Coordinates", null);
                symbol = height.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.Coordinates:
                var coordinates = new Symbol("Annotation_Coordinates", null);
                symbol = coordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.PointNumberDescription:
                var pointNumberDescription = new Symbol("Annotation_Mark_Description", null);
                symbol = pointNumberDescription.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.PointNumberHeight:
                var pointNumberHeight = new Symbol("Annotation_Mark_Coordinates", null);
                symbol = pointNumberHeight.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.PointNumberCoordinates:
                var pointNumberCoordinates = new Symbol("Annotation_Mark_Coordinates", null);
                symbol = pointNumberCoordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.DescriptionHeight:
                var descriptionHeight = new Symbol("Annotation_Description_Coordinates", null);
                symbol = descriptionHeight.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.DescriptionCoordinates:
                var descriptionCoordinates = new Symbol("Annotation_Description_Coordinates", null);
                symbol = descriptionCoordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.HeightCoordinates:
                var heightCoordinates = new Symbol("Annotation_Coordinates", null);
                symbol = heightCoordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.PointNumberDescriptionHeight:
                var pointNumberDescriptionHeight = new Symbol("Annotation_Mark_Description_Coordinates", null);
                symbol = pointNumberDescriptionHeight.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.PointNumberDescriptionCoordinates:
                var pointNumberDescriptionCoordinates = new Symbol("Annotation_Mark_Description_Coordinates", null);
                symbol = pointNumberDescriptionCoordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.PointNumberHeightCoordinates:
                var pointNumberHeightCoordinates = new Symbol("Annotation_Mark_Coordinates", null);
                symbol = pointNumberHeightCoordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            case Annotation.DescriptionHeightCoordinates:
                var descriptionHeightCoordinates = new Symbol("Annotation_Description_Coordinates", null);
                symbol = descriptionHeightCoordinates.GetFromDocument(document);
                tag.ChangeTypeId(symbol.Id);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(annotation), Resources.InvalidAnnotation);
            case Annotation.None:
                return;
        }
    }
}
