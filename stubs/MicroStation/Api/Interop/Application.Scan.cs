// Stand-in for the CAD host's COM object model (not a rebuild): scanning a model for elements of
// chosen types, a cell's name, origin and range, and the connector through which a program outside
// the host gets the host's application object (ProgID MicroStationDGN.ApplicationObjectConnector).
// Of the element types, only the cell header (Type="Cell") has an MsdElementType here.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdElementType
    {
        msdElementTypeCellHeader = 2,
    }

    public partial interface ModelReference
    {
        ElementEnumerator Scan(ElementScanCriteria ScanCriteria);
    }

    public partial interface Element
    {
        CellElement AsCellElement { get; }
    }

    public partial interface CellElement
    {
        string Name { get; }
        Point3d Origin { get; }
        Range3d Range { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D30")]
    public interface ElementEnumerator
    {
        bool MoveNext();
        Element Current { get; }
    }

    public struct Range3d
    {
        public Point3d Low;
        public Point3d High;
    }

    /// <summary>Which element types a scan returns: every type until ExcludeAllTypes.</summary>
    public class ElementScanCriteria
    {
        private HashSet<MsdElementType> included;

        public void ExcludeAllTypes() => included = new HashSet<MsdElementType>();

        public void IncludeType(MsdElementType Type) => included?.Add(Type);

        internal bool Includes(XElement element) =>
            included == null || ((string)element.Attribute("Type") == "Cell" && included.Contains(MsdElementType.msdElementTypeCellHeader));
    }

    /// <summary>Found by its ProgID; gives the host's application object.</summary>
    [ProgId("MicroStationDGN.ApplicationObjectConnector")]
    public class ApplicationObjectConnector
    {
        public Application Application() => Bentley.MstnPlatformNET.InteropServices.Utilities.ComApp;
    }

    internal partial class ModelReferenceObject
    {
        /// <summary>The model's elements (not the components of cells) that the criteria include.</summary>
        public ElementEnumerator Scan(ElementScanCriteria ScanCriteria) =>
            new ElementEnumeratorObject(Xml.Elements("Element").Where(ScanCriteria.Includes).ToList());
    }

    internal partial class ElementObject
    {
        public CellElement AsCellElement => (string)Xml.Attribute("Type") == "Cell" ? new CellElementObject(Xml) : throw new COMException("Not a cell element");

        public string Name => (string)Xml.Attribute("Name");

        public Point3d Origin => Geometry.Parse((string)Xml.Attribute("Origin"));

        /// <summary>The box about the origins and points of the element and its components.</summary>
        public Range3d Range
        {
            get
            {
                List<Point3d> points = Xml.DescendantsAndSelf("Element")
                    .SelectMany(e => new[] { (string)e.Attribute("Origin") }.Concat(((string)e.Attribute("Points"))?.Split(' ') ?? new string[0]))
                    .Where(p => p != null).Select(Geometry.Parse).ToList();
                return new Range3d
                {
                    Low = new Point3d { X = points.Min(p => p.X), Y = points.Min(p => p.Y), Z = points.Min(p => p.Z) },
                    High = new Point3d { X = points.Max(p => p.X), Y = points.Max(p => p.Y), Z = points.Max(p => p.Z) },
                };
            }
        }
    }

    internal sealed class ElementEnumeratorObject : ElementEnumerator
    {
        private readonly List<XElement> elements;
        private int current = -1;

        internal ElementEnumeratorObject(List<XElement> elements)
        {
            this.elements = elements;
        }

        public bool MoveNext() => ++current < elements.Count;

        public Element Current => new ElementObject(elements[current]);
    }
}
