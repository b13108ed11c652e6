// Plain stand-in for the Revit API, namespace Autodesk.Revit.DB. Revit is the host (a CAD system) and is
// not rebuilt: these are only the types and members the built code calls, written from those callers.
// A document keeps its elements by ElementId and a collector filters them; XYZ and Transform do their real
// arithmetic; a transaction keeps its state and reports what it changed through DocumentChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    #region Ids and units

    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id)
        {
            Value = id;
        }

        public ElementId(int id)
            : this((long)id)
        {
        }

        public static ElementId InvalidElementId { get; } = new ElementId(-1L);

        public long Value { get; }

        public bool Equals(ElementId other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => Value.GetHashCode();

        public int CompareTo(ElementId other) => Value.CompareTo(other?.Value ?? long.MinValue);

        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    /// <summary>An id of a unit or a spec, compared by its text.</summary>
    public partial class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId)
        {
            TypeId = typeId ?? string.Empty;
        }

        public string TypeId { get; }

        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;

        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);

        public override int GetHashCode() => TypeId.GetHashCode();

        public override string ToString() => TypeId;

        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static partial class UnitTypeId
    {
        public static ForgeTypeId Millimeters => new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Centimeters => new ForgeTypeId("autodesk.unit.unit:centimeters-1.0.1");
        public static ForgeTypeId Meters => new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId MetersCentimeters => new ForgeTypeId("autodesk.unit.unit:metersCentimeters-1.0.1");
        public static ForgeTypeId Feet => new ForgeTypeId("autodesk.unit.unit:feet-1.0.1");
        public static ForgeTypeId FeetFractionalInches => new ForgeTypeId("autodesk.unit.unit:feetFractionalInches-1.0.1");
        public static ForgeTypeId Inches => new ForgeTypeId("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId FractionalInches => new ForgeTypeId("autodesk.unit.unit:fractionalInches-1.0.1");
        public static ForgeTypeId UsSurveyFeet => new ForgeTypeId("autodesk.unit.unit:usSurveyFeet-1.0.1");
        public static ForgeTypeId Degrees => new ForgeTypeId("autodesk.unit.unit:degrees-1.0.1");
    }

    public static partial class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
        public static ForgeTypeId Angle => new ForgeTypeId("autodesk.spec.aec:angle-2.0.0");
    }

    public enum UnitSystem
    {
        Imperial = 0,
        Metric = 1,
    }

    /// <summary>The display format of each spec; a new document shows metric lengths in millimetres.</summary>
    public partial class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _formatOptions = new Dictionary<ForgeTypeId, FormatOptions>();

        public Units(UnitSystem unitSystem)
        {
            _formatOptions[SpecTypeId.Length] = new FormatOptions(unitSystem == UnitSystem.Metric ? UnitTypeId.Millimeters : UnitTypeId.FeetFractionalInches);
            _formatOptions[SpecTypeId.Angle] = new FormatOptions(UnitTypeId.Degrees);
        }

        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId)
        {
            if (specTypeId is null || !_formatOptions.TryGetValue(specTypeId, out FormatOptions options))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("specTypeId is not a measurable spec.");
            }

            return options;
        }

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options)
        {
            _formatOptions[specTypeId] = options;
        }
    }

    public partial class FormatOptions
    {
        private ForgeTypeId _unitTypeId;

        public FormatOptions(ForgeTypeId unitTypeId)
        {
            _unitTypeId = unitTypeId;
        }

        public ForgeTypeId GetUnitTypeId() => _unitTypeId;

        public void SetUnitTypeId(ForgeTypeId unitTypeId) => _unitTypeId = unitTypeId;
    }

    #endregion

    #region Geometry

    public partial class XYZ
    {
        public XYZ()
            : this(0, 0, 0)
        {
        }

        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);

        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);

        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);

        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);

        public XYZ Negate() => new XYZ(-X, -Y, -Z);

        public double DotProduct(XYZ source) => (X * source.X) + (Y * source.Y) + (Z * source.Z);

        public XYZ CrossProduct(XYZ source) =>
            new XYZ((Y * source.Z) - (Z * source.Y), (Z * source.X) - (X * source.Z), (X * source.Y) - (Y * source.X));

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public XYZ Normalize() => Divide(GetLength());

        public double DistanceTo(XYZ source) => Subtract(source).GetLength();

        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);

        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);

        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);

        public static XYZ operator -(XYZ a) => a.Negate();

        public static XYZ operator *(XYZ a, double value) => a.Multiply(value);

        public static XYZ operator *(double value, XYZ a) => a.Multiply(value);

        public static XYZ operator /(XYZ a, double value) => a.Divide(value);

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>An affine map: p maps to Origin + BasisX * p.X + BasisY * p.Y + BasisZ * p.Z.</summary>
    public partial class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin;
            BasisX = source.BasisX;
            BasisY = source.BasisY;
            BasisZ = source.BasisZ;
        }

        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ)
        {
            Origin = origin;
            BasisX = basisX;
            BasisY = basisY;
            BasisZ = basisZ;
        }

        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        public bool IsIdentity =>
            Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX) &&
            BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);

        public static Transform CreateTranslation(XYZ vector) =>
            new Transform(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        /// <summary>Turns by angle (radians, right hand) about the axis through origin.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ u = axis.Normalize();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);

            // Rodrigues: R v = v cos + (u x v) sin + u (u . v)(1 - cos).
            XYZ Rotate(XYZ v) => v * c + u.CrossProduct(v) * s + u * (u.DotProduct(v) * (1 - c));

            var rotation = new Transform(XYZ.Zero, Rotate(XYZ.BasisX), Rotate(XYZ.BasisY), Rotate(XYZ.BasisZ));
            rotation.Origin = origin - rotation.OfVector(origin);
            return rotation;
        }

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        public Transform Inverse
        {
            get
            {
                // The rows of the inverse 3x3 matrix are the cross products of the other two columns
                // over the determinant.
                double determinant = BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
                XYZ row0 = BasisY.CrossProduct(BasisZ) / determinant;
                XYZ row1 = BasisZ.CrossProduct(BasisX) / determinant;
                XYZ row2 = BasisX.CrossProduct(BasisY) / determinant;

                return new Transform(
                    new XYZ(-row0.DotProduct(Origin), -row1.DotProduct(Origin), -row2.DotProduct(Origin)),
                    new XYZ(row0.X, row1.X, row2.X),
                    new XYZ(row0.Y, row1.Y, row2.Y),
                    new XYZ(row0.Z, row1.Z, row2.Z));
            }
        }

        /// <summary>The transform that applies right first, then this one.</summary>
        public Transform Multiply(Transform right) =>
            new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);
    }

    public abstract partial class Curve
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public partial class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Any two points are accepted, even equal ones, unlike Revit, which throws when the
        /// endpoints are too close together.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => new Line(endpoint1, endpoint2);

        public XYZ Origin => _start;

        public XYZ Direction => (_end - _start).Normalize();

        public double Length => _start.DistanceTo(_end);

        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    }

    public abstract partial class Location
    {
    }

    public partial class LocationPoint : Location
    {
        public LocationPoint(XYZ point)
        {
            Point = point;
        }

        public XYZ Point { get; set; }

        /// <summary>Angle about the Z axis in radians.</summary>
        public double Rotation { get; set; }

        public bool Rotate(Line axis, double angle)
        {
            Point = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).OfPoint(Point);
            // Only the turn about a vertical axis shows in Rotation; an axis pointing down turns the
            // other way.
            Rotation += angle * axis.Direction.Z;
            return true;
        }
    }

    #endregion

    #region Document and transactions

    public partial class Document
    {
        private readonly SortedDictionary<ElementId, Element> _elements = new SortedDictionary<ElementId, Element>();
        private long _nextId = 1;
        private Units _units = new Units(UnitSystem.Metric);

        // What the open transaction changed, reported when it commits and undone when it rolls back.
        private Transaction _openTransaction;
        private readonly List<Element> _added = new List<Element>();
        private readonly List<Element> _deleted = new List<Element>();
        private readonly HashSet<ElementId> _modified = new HashSet<ElementId>();

        public Document(Application application)
        {
            Application = application;
            Create = new Autodesk.Revit.Creation.Document(this);
            ProjectInformation = new ProjectInfo();
            AddElement(ProjectInformation);
        }

        public Application Application { get; }

        public Autodesk.Revit.Creation.Document Create { get; }

        /// <summary>Null in a family document.</summary>
        public ProjectInfo ProjectInformation { get; set; }

        public View ActiveView { get; set; }

        public string Title { get; set; }

        public Units GetUnits() => _units;

        public void SetUnits(Units units) => _units = units;

        public Element GetElement(ElementId id) =>
            id is not null && _elements.TryGetValue(id, out Element element) ? element : null;

        /// <summary>Keeps the element under a new id (the stand-in's way for a host or a creation call to add one).</summary>
        public ElementId AddElement(Element element)
        {
            // This works with no open transaction, unlike Revit, which throws when a document is
            // changed outside one.
            if (element.Id == ElementId.InvalidElementId)
            {
                element.Id = new ElementId(_nextId++);
            }

            element.Document = this;
            _elements[element.Id] = element;
            if (_openTransaction != null)
            {
                _added.Add(element);
            }

            return element.Id;
        }

        /// <summary>Deletes the element and the tags on it, as Revit deletes what depends on an element.</summary>
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            // An id that is not in the document gives an empty list here; the removal and its tags
            // are undone only if a transaction is open.
            if (!_elements.TryGetValue(elementId, out Element element))
            {
                return new List<ElementId>();
            }

            List<IndependentTag> tags = _elements.Values.OfType<IndependentTag>().Where(t => t.GetTaggedLocalElements().Contains(element)).ToList();
            _elements.Remove(elementId);
            if (_openTransaction != null)
            {
                _deleted.Add(element);
            }

            var deleted = new List<ElementId> { elementId };
            foreach (IndependentTag tag in tags)
            {
                deleted.AddRange(Delete(tag.Id));
            }

            return deleted;
        }

        public void Regenerate()
        {
            // Nothing is derived here that would need recomputing.
        }

        /// <summary>Writes the image file named by the options (the stand-in draws nothing into it).</summary>
        public void ExportImage(ImageExportOptions options)
        {
            string path = options.FilePath;
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
            {
                path += "." + options.HLRandWFViewsFileType.ToString().ToLowerInvariant();
            }

            File.WriteAllBytes(path, new byte[0]);
        }

        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options) => WriteExport(folder, name);

        public bool Export(string folder, string name, ICollection<ElementId> views, DXFExportOptions options) => WriteExport(folder, name);

        public bool Export(string folder, string name, IFCExportOptions options) => WriteExport(folder, name);

        /// <summary>
        /// The views and options are ignored and the file is written empty under the exact name
        /// given, unlike Revit, which writes the drawing or model in the chosen format.
        /// </summary>
        private static bool WriteExport(string folder, string name)
        {
            File.WriteAllBytes(Path.Combine(folder, name), new byte[0]);
            return true;
        }

        /// <summary>
        /// Loads a family file: the family takes the file's name and brings one type of the same name. A
        /// missing file or a family already loaded gives false and no family.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            string name = Path.GetFileNameWithoutExtension(filename);
            if (!File.Exists(filename) || _elements.Values.OfType<Family>().Any(f => f.Name == name))
            {
                return false;
            }

            family = new Family { Name = name };
            AddElement(family);
            AddElement(new FamilySymbol(family) { Name = name });
            return true;
        }

        internal IEnumerable<Element> Elements => _elements.Values.ToList();

        internal void MarkModified(ElementId id)
        {
            if (_openTransaction != null)
            {
                _modified.Add(id);
            }
        }

        internal void BeginChanges(Transaction transaction)
        {
            if (_openTransaction != null)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open in this document.");
            }

            _openTransaction = transaction;
            _added.Clear();
            _deleted.Clear();
            _modified.Clear();
        }

        internal void CommitChanges()
        {
            var added = _added.Where(e => _elements.ContainsKey(e.Id)).Select(e => e.Id).ToList();
            var deleted = _deleted.Select(e => e.Id).Except(added).ToList();
            var modified = _modified.Except(added).Except(deleted).ToList();
            _openTransaction = null;
            Application?.RaiseDocumentChanged(new DocumentChangedEventArgs(this, added, modified, deleted));
        }

        internal void RollBackChanges()
        {
            foreach (Element element in _added)
            {
                _elements.Remove(element.Id);
            }

            foreach (Element element in _deleted)
            {
                _elements[element.Id] = element;
            }

            _openTransaction = null;
        }
    }

    public enum TransactionStatus
    {
        Uninitialized = 0,
        Started = 1,
        RolledBack = 2,
        Committed = 3,
        Pending = 4,
        Error = 5,
        Proceed = 6,
    }

    public partial class Transaction : IDisposable
    {
        private readonly Document _document;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private string _name;

        public Transaction(Document document)
            : this(document, null)
        {
        }

        public Transaction(Document document, string name)
        {
            _document = document;
            _name = name;
        }

        public TransactionStatus Start()
        {
            if (_status != TransactionStatus.Uninitialized)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            }

            _document.BeginChanges(this);
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name)
        {
            _name = name;
            return Start();
        }

        public TransactionStatus Commit()
        {
            EnsureStarted();
            _status = TransactionStatus.Committed;
            _document.CommitChanges();
            return _status;
        }

        public TransactionStatus RollBack()
        {
            EnsureStarted();
            _status = TransactionStatus.RolledBack;
            _document.RollBackChanges();
            return _status;
        }

        public TransactionStatus GetStatus() => _status;

        public string GetName() => _name;

        public bool HasStarted() => _status != TransactionStatus.Uninitialized;

        public bool HasEnded() => _status == TransactionStatus.Committed || _status == TransactionStatus.RolledBack;

        /// <summary>A transaction left open is rolled back.</summary>
        public void Dispose()
        {
            if (_status == TransactionStatus.Started)
            {
                RollBack();
            }
        }

        private void EnsureStarted()
        {
            if (_status != TransactionStatus.Started)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            }
        }
    }

    #endregion

    #region Elements

    public partial class Element
    {
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private ElementId _typeId = ElementId.InvalidElementId;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public Document Document { get; internal set; }

        public virtual string Name { get; set; } = string.Empty;

        public Category Category { get; set; }

        /// <summary>The view that owns a view-specific element (a tag); invalid for model elements.</summary>
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;

        public Location Location { get; set; }

        public ParameterSet Parameters => new ParameterSet(_parameters);

        public IList<Parameter> GetOrderedParameters() => _parameters.ToList();

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _parameters.FirstOrDefault(p => p.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);

        /// <summary>Gives the element a parameter (the stand-in's way for a host to set up a family's parameters).</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            _parameters.Add(parameter);
            return parameter;
        }

        public bool IsHidden(View view) => view.IsElementHidden(Id);

        public virtual ElementId GetTypeId() => _typeId;

        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            _typeId = typeId;
            Document?.MarkModified(Id);
            return Id;
        }

        /// <summary>An entity of that schema stored on the element, or an invalid one.</summary>
        public Entity GetEntity(Schema schema) =>
            _entities.TryGetValue(schema.GUID, out Entity entity) ? new Entity(entity) : new Entity();

        public void SetEntity(Entity entity)
        {
            _entities[entity.SchemaGUID] = new Entity(entity);
            Document?.MarkModified(Id);
        }

        public bool DeleteEntity(Schema schema)
        {
            Document?.MarkModified(Id);
            return _entities.Remove(schema.GUID);
        }

        internal void CopyParametersFrom(Element source)
        {
            foreach (Parameter parameter in source._parameters)
            {
                AddParameter(new Parameter(parameter));
            }
        }
    }

    public partial class ProjectInfo : Element
    {
    }

    public partial class Level : Element
    {
        public double Elevation { get; set; }
    }

    public partial class ElementType : Element
    {
        public virtual ElementType Duplicate(string name)
        {
            var copy = new ElementType { Name = name, Category = Category };
            copy.CopyParametersFrom(this);
            Document.AddElement(copy);
            return copy;
        }
    }

    public partial class Family : Element
    {
        public Family()
        {
            AddParameter(new Parameter(BuiltInParameter.FAMILY_WORK_PLANE_BASED, "Work Plane-Based", 0));
        }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document?.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id)
                                   ?? Enumerable.Empty<ElementId>());
    }

    /// <summary>A type of a family. Its parameters are the ones each new instance of it starts with.</summary>
    public partial class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family)
        {
            Family = family;
        }

        public Family Family { get; }

        public bool IsActive { get; private set; }

        public void Activate() => IsActive = true;

        public override ElementType Duplicate(string name)
        {
            var copy = new FamilySymbol(Family) { Name = name, Category = Category };
            copy.CopyParametersFrom(this);
            Document.AddElement(copy);
            return copy;
        }
    }

    public partial class FamilyInstance : Element
    {
        private FamilySymbol _symbol;

        public FamilyInstance(FamilySymbol symbol, XYZ location)
        {
            _symbol = symbol;
            Category = symbol.Category;
            Location = new LocationPoint(location);
            CopyParametersFrom(symbol);
        }

        /// <summary>An instance is named after its type.</summary>
        public override string Name
        {
            get => Symbol?.Name ?? base.Name;
            set => base.Name = value;
        }

        public FamilySymbol Symbol
        {
            get => _symbol;
            set
            {
                _symbol = value;
                Document?.MarkModified(Id);
            }
        }

        public Element Host { get; set; }

        public override ElementId GetTypeId() => Symbol?.Id ?? ElementId.InvalidElementId;

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            Symbol = (FamilySymbol)Document.GetElement(typeId);
            return Id;
        }
    }

    public partial class Category
    {
        public Category(string name)
            : this(name, null)
        {
        }

        public Category(string name, Category parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; }

        public Category Parent { get; }

        public bool get_Visible(View view) => !view.IsCategoryHidden(this);

        public void set_Visible(View view, bool visible) => view.SetCategoryHidden(this, !visible);
    }

    public enum ViewType
    {
        Undefined = 0,
        FloorPlan = 1,
        EngineeringPlan = 115,
        AreaPlan = 116,
        CeilingPlan = 2,
        Elevation = 3,
        ThreeD = 4,
        Schedule = 5,
        DrawingSheet = 6,
        Report = 8,
        DraftingView = 10,
        Legend = 11,
        Section = 117,
        Detail = 118,
    }

    public partial class View : Element
    {
        private readonly HashSet<ElementId> _hiddenElements = new HashSet<ElementId>();
        private readonly HashSet<Category> _hiddenCategories = new HashSet<Category>();

        public View(ViewType viewType)
        {
            ViewType = viewType;
        }

        public ViewType ViewType { get; }

        public void HideElements(ICollection<ElementId> elementIdSet)
        {
            _hiddenElements.UnionWith(elementIdSet);
            Document?.MarkModified(Id);
        }

        public void UnhideElements(ICollection<ElementId> elementIdSet)
        {
            _hiddenElements.ExceptWith(elementIdSet);
            Document?.MarkModified(Id);
        }

        internal bool IsElementHidden(ElementId id) => _hiddenElements.Contains(id);

        internal bool IsCategoryHidden(Category category) => _hiddenCategories.Contains(category);

        internal void SetCategoryHidden(Category category, bool hidden)
        {
            if (hidden)
            {
                _hiddenCategories.Add(category);
            }
            else
            {
                _hiddenCategories.Remove(category);
            }
        }
    }

    public partial class View3D : View
    {
        public View3D()
            : base(ViewType.ThreeD)
        {
        }
    }

    public enum TagMode
    {
        TM_ADDBY_CATEGORY = 0,
        TM_ADDBY_MULTICATEGORY = 1,
        TM_ADDBY_MATERIAL = 2,
    }

    public enum TagOrientation
    {
        Horizontal = 0,
        Vertical = 1,
        AnyModelDirection = 2,
    }

    public partial class Reference
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
        }

        public ElementId ElementId { get; }
    }

    /// <summary>A tag owned by a view, labelling one element.</summary>
    public partial class IndependentTag : Element
    {
        private ElementId _taggedId;
        private XYZ _tagHeadPosition;

        /// <summary>
        /// The tagMode argument is ignored, and nothing checks that the view or the reference can
        /// take a tag. Revit uses the mode to pick the tag and throws on a view that cannot hold
        /// one.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader,
                                            TagMode tagMode, TagOrientation tagOrientation, XYZ tagHeadPosition)
        {
            var tag = new IndependentTag
                      {
                          OwnerViewId = ownerDBViewId,
                          _taggedId = referenceToTag.ElementId,
                          _tagHeadPosition = tagHeadPosition,
                          HasLeader = addLeader,
                          TagOrientation = tagOrientation
                      };
            document.AddElement(tag);
            return tag;
        }

        public bool HasLeader { get; set; }

        public TagOrientation TagOrientation { get; set; }

        public XYZ TagHeadPosition
        {
            get => _tagHeadPosition;
            set
            {
                _tagHeadPosition = value;
                Document?.MarkModified(Id);
            }
        }

        public ISet<Element> GetTaggedLocalElements()
        {
            Element tagged = Document?.GetElement(_taggedId);
            return tagged == null ? new HashSet<Element>() : new HashSet<Element> { tagged };
        }
    }

    #endregion

    #region Parameters

    public enum BuiltInParameter
    {
        INVALID = -1,
        FAMILY_WORK_PLANE_BASED = -1002420,
    }

    public enum StorageType
    {
        None = 0,
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4,
    }

    public partial class Definition
    {
        public Definition(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>A named value; its storage type follows the value it was made with (null: a string).</summary>
    public partial class Parameter
    {
        private object _value;

        public Parameter(string name, object value)
            : this(BuiltInParameter.INVALID, name, value)
        {
        }

        public Parameter(BuiltInParameter builtInParameter, string name, object value)
        {
            BuiltInParameter = builtInParameter;
            Definition = new Definition(name);
            _value = value;
            StorageType = value switch
            {
                int => StorageType.Integer,
                double => StorageType.Double,
                ElementId => StorageType.ElementId,
                _ => StorageType.String
            };
        }

        internal Parameter(Parameter source)
            : this(source.BuiltInParameter, source.Definition.Name, source._value)
        {
        }

        public Definition Definition { get; }

        public StorageType StorageType { get; }

        public bool IsReadOnly { get; set; }

        internal BuiltInParameter BuiltInParameter { get; }

        internal Element Element { get; set; }

        public string AsString() => StorageType == StorageType.String ? (string)_value : null;

        public int AsInteger() => StorageType == StorageType.Integer ? (int)_value : 0;

        public double AsDouble() => StorageType == StorageType.Double ? (double)_value : 0.0;

        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)_value : ElementId.InvalidElementId;

        public bool Set(string value) => SetValue(StorageType.String, value);

        public bool Set(int value) => SetValue(StorageType.Integer, value);

        public bool Set(double value) => SetValue(StorageType.Double, value);

        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        private bool SetValue(StorageType storageType, object value)
        {
            if (storageType != StorageType || IsReadOnly)
            {
                return false;
            }

            _value = value;
            Element?.Document?.MarkModified(Element.Id);
            return true;
        }
    }

    public partial class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> _parameters;

        public ParameterSet()
            : this(Enumerable.Empty<Parameter>())
        {
        }

        internal ParameterSet(IEnumerable<Parameter> parameters)
        {
            _parameters = parameters.ToList();
        }

        public int Size => _parameters.Count;

        public bool IsEmpty => _parameters.Count == 0;

        public IEnumerator GetEnumerator() => _parameters.GetEnumerator();
    }

    #endregion

    #region Sets and filters

    public partial class ElementSet : IEnumerable
    {
        private readonly List<Element> _elements = new List<Element>();

        public int Size => _elements.Count;

        public bool IsEmpty => _elements.Count == 0;

        public bool Insert(Element element)
        {
            if (_elements.Contains(element))
            {
                return false;
            }

            _elements.Add(element);
            return true;
        }

        public bool Contains(Element element) => _elements.Contains(element);

        public void Clear() => _elements.Clear();

        public IEnumerator GetEnumerator() => _elements.GetEnumerator();
    }

    public partial class CategorySet : IEnumerable
    {
        private readonly List<Category> _categories = new List<Category>();

        public int Size => _categories.Count;

        public bool IsEmpty => _categories.Count == 0;

        public bool Insert(Category category)
        {
            if (_categories.Contains(category))
            {
                return false;
            }

            _categories.Add(category);
            return true;
        }

        public bool Contains(Category category) => _categories.Contains(category);

        public IEnumerator GetEnumerator() => _categories.GetEnumerator();
    }

    public abstract partial class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    /// <summary>Passes elements of the class or of a class derived from it.</summary>
    public partial class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;

        public ElementClassFilter(Type type)
        {
            _type = type;
        }

        public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
    }

    public partial class FamilyInstanceFilter : ElementFilter
    {
        private readonly ElementId _familySymbolId;

        /// <summary>
        /// The document argument is ignored; the filter compares only the symbol id.
        /// </summary>
        public FamilyInstanceFilter(Document document, ElementId familySymbolId)
        {
            _familySymbolId = familySymbolId;
        }

        public override bool PassesFilter(Element element) =>
            element is FamilyInstance instance && instance.Symbol != null && instance.Symbol.Id == _familySymbolId;
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;

        public LogicalOrFilter(IList<ElementFilter> filters)
        {
            _filters = filters.ToList();
        }

        public LogicalOrFilter(ElementFilter filter1, ElementFilter filter2)
        {
            _filters = new List<ElementFilter> { filter1, filter2 };
        }

        public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
    }

    /// <summary>
    /// Walks the document's elements each time it is enumerated, keeping those that pass every filter
    /// applied so far. Made for a view, it keeps the elements shown in it: placed elements not hidden
    /// there, and the view's own (tags).
    /// </summary>
    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            _document = document;
        }

        public FilteredElementCollector(Document document, ElementId viewId)
            : this(document)
        {
            var view = (View)document.GetElement(viewId);
            _filters.Add(e => e.OwnerViewId == viewId || (e.OwnerViewId == ElementId.InvalidElementId && e.Location != null && !e.IsHidden(view)));
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            _filters.Add(filter.PassesFilter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OwnedByView(ElementId viewId)
        {
            _filters.Add(e => e.OwnerViewId == viewId);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _filters.Add(e => !(e is ElementType));
            return this;
        }

        public IList<Element> ToElements() => this.ToList();

        /// <summary>
        /// A collector with no filter yields every element here, unlike Revit, which throws if a
        /// collector is iterated before any filter is applied.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() =>
            _document.Elements.Where(e => _filters.All(f => f(e))).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    #endregion

    #region Export options

    public enum ExportRange
    {
        CurrentView = 0,
        VisibleRegionOfCurrentView = 1,
        SetOfViews = 2,
    }

    public enum FitDirectionType
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum ImageFileType
    {
        BMP = 0,
        JPEGLossless = 1,
        JPEGMedium = 2,
        JPEGSmallest = 3,
        PNG = 4,
        TARGA = 5,
        TIFF = 6,
    }

    public enum ImageResolution
    {
        DPI_72 = 0,
        DPI_150 = 1,
        DPI_300 = 2,
        DPI_600 = 3,
    }

    public enum ZoomFitType
    {
        FitToPage = 0,
        Zoom = 1,
    }

    public partial class ImageExportOptions
    {
        public ExportRange ExportRange { get; set; }
        public string FilePath { get; set; }
        public FitDirectionType FitDirection { get; set; }
        public ImageFileType HLRandWFViewsFileType { get; set; }
        public ImageResolution ImageResolution { get; set; }
        public int PixelSize { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public bool ShouldCreateWebSite { get; set; }
        public ZoomFitType ZoomType { get; set; }
    }

    public enum ACAObjectPreference
    {
        Object = 0,
        Geometry = 1,
    }

    public enum ExportColorMode
    {
        IndexColors = 0,
        TrueColor = 1,
        TrueColorPerView = 2,
    }

    public enum SolidGeometry
    {
        Polymesh = 0,
        ACIS = 1,
    }

    public enum ACADVersion
    {
        Default = 0,
        R14 = 1,
        R2000 = 2,
        R2004 = 3,
        R2007 = 4,
        R2010 = 5,
        R2013 = 6,
        R2018 = 7,
    }

    public enum LineScaling
    {
        ModelSpace = 0,
        PaperSpace = 1,
        ViewScale = 2,
    }

    public enum PropOverrideMode
    {
        ByEntity = 0,
        ByLayer = 1,
        NewLayer = 2,
    }

    public enum ExportUnit
    {
        Default = 0,
        Inch = 1,
        Foot = 2,
        Millimeter = 3,
        Centimeter = 4,
        Meter = 5,
    }

    public enum IFCVersion
    {
        Default,
        IFC2x2,
        IFC2x3,
        IFCBCA,
        IFCCOBIE,
        IFC2x3CV2,
        IFC4,
        IFC2x3FM,
        IFC4RV,
        IFC4DTV,
        IFC2x3BFM,
        IFC4x3,
    }

    public partial class ACADExportOptions
    {
        public ACAObjectPreference ACAPreference { get; set; }
        public ExportColorMode Colors { get; set; }
        public bool ExportingAreas { get; set; }
        public SolidGeometry ExportOfSolids { get; set; }
        public ACADVersion FileVersion { get; set; }
        public string LayerMapping { get; set; }
        public LineScaling LineScaling { get; set; }
        public PropOverrideMode PropOverrides { get; set; }
        public bool SharedCoords { get; set; }
        public ExportUnit TargetUnit { get; set; }
    }

    public partial class DWGExportOptions : ACADExportOptions
    {
        public bool MergedViews { get; set; }
    }

    public partial class DXFExportOptions : ACADExportOptions
    {
    }

    public partial class IFCExportOptions
    {
        public IFCVersion FileVersion { get; set; }
    }

    #endregion
}
