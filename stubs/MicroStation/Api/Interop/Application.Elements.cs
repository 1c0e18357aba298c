// Stand-in for the CAD host's COM object model (not a rebuild): elements, their symbology, cells from
// a cell library, text styles and the active settings. Elements are kept in a model of the design
// file (DgnFile.cs) as <Element Type="..."> with these attributes:
//   all      Level (level name), Color (colour index), LineWeight, LineStyle (line style name),
//            GraphicGroup (number); and any property a property handler set, under its access string
//            (e.g. IsAnnotation="false")
//   Line     Points="x,y,z x,y,z"
//   Shape    Points="x,y,z ..." (closed: the last vertex repeats the first), Fill="0|1"
//   Text     Text, Origin="x,y,z", TextStyle (style name), Height, Width, Italic
//   Cell     Name, Origin="x,y,z"; its components are child <Element>s
// Definitions stand at the root of a design file: <Level Name="..."/>, <LineStyle Name="..."/>,
// <TextStyle Name="..." Height="..." Width="..." Italic="true|false"/>. The line styles "0" to "7"
// are built in. The root's NextGraphicGroup attribute holds the next graphic group number, a model's
// AnnotationScaleFactor attribute its sheet's annotation scale (1 when absent).
//
// A cell library (.cel) is a file in the design-file format: each <Model> is a cell, named by its
// Name, with its elements about (0,0,0). It is found by name in the folders of MS_CELL. A level or
// text style that the design file lacks is taken from the attached cell library, which holds the
// work space's standards, and copied into the design file; a name found in neither fails.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdFillMode
    {
        NotFilled = 0,
        msdFillModeNotFilled = 0,
    }

    public enum MsdConversionMode
    {
        Prompt = 0,
    }

    public partial interface Application
    {
        void AttachCellLibrary(string CellLibrary, MsdConversionMode ConvertFromV7 = MsdConversionMode.Prompt);
        CellLibrary AttachedCellLibrary { get; }
        Settings ActiveSettings { get; }
        int CurrentGraphicGroup { get; }
        int UpdateGraphicGroupNumber();
        ShapeElement CreateShapeElement1(Element Template, ref Point3d[] Vertices, MsdFillMode FillMode);
        CellElement CreateCellElement1(string Name, ref Element[] Elements, ref Point3d Origin, bool IsPointCell);
        CellElement CreateCellElement2(string CellName, ref Point3d Origin, ref Point3d Scale, bool TrueScale, ref Matrix3d Rotation);
        LineElement CreateLineElement2(Element Template, ref Point3d StartPoint, ref Point3d EndPoint);
        TextElement CreateTextElement1(Element Template, string Text, ref Point3d Origin, ref Matrix3d Rotation);
        PropertyHandler CreatePropertyHandler(Element Element);
    }

    public partial interface DesignFile
    {
        Levels Levels { get; }
        LineStyles LineStyles { get; }
        TextStyles TextStyles { get; }
    }

    public partial interface ModelReference
    {
        SheetDefinition GetSheetDefinition();
    }

    public partial interface Element
    {
        Level Level { get; set; }
        int LineWeight { get; set; }
        LineStyle LineStyle { get; set; }
        int Color { get; set; }
        int GraphicGroup { get; set; }
        void Redraw(MsdDrawingMode DrawMode = MsdDrawingMode.Normal);
        void Rewrite();
        void Transform(ref Transform3d Transform);
        bool IsTextElement();
        TextElement AsTextElement();
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D20")]
    public partial interface CellElement : Element
    {
        /// <summary>Steps to the next component (the first one from the header); false past the last.</summary>
        bool MoveToNextElement(bool StepInto, ref int NestDepth);
        Element CopyCurrentElement();
        void ReplaceCurrentElement(Element Element);
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D21")]
    public partial interface LineElement : Element
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D22")]
    public partial interface ShapeElement : Element
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D23")]
    public partial interface TextElement : Element
    {
        string Text { get; set; }
        TextStyle TextStyle { get; set; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D24")]
    public partial interface TextStyle
    {
        double Height { get; set; }
        double Width { get; set; }
        bool IsItalic { get; set; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D25")]
    public partial interface Level
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D26")]
    public partial interface LineStyle
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D27")]
    public partial interface Levels
    {
        Level this[string Name] { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D28")]
    public partial interface LineStyles
    {
        LineStyle this[string Name] { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D29")]
    public partial interface TextStyles
    {
        TextStyle this[string Name] { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D2A")]
    public partial interface Settings
    {
        /// <summary>The active text style; setting it makes a copy of the given style the active one.</summary>
        TextStyle TextStyle { get; set; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D2B")]
    public partial interface SheetDefinition
    {
        double AnnotationScaleFactor { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D2C")]
    public partial interface CellLibrary
    {
        string FullName { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D2D")]
    public partial interface PropertyHandler
    {
        bool SelectByAccessString(string AccessString);
        bool SetValue(ref object Value);
    }

    internal partial class ApplicationObject
    {
        private readonly SettingsObject settings = new SettingsObject();

        /// <summary>The attached cell library; null before one is attached.</summary>
        internal static CellLibraryObject CellLibrary { get; private set; }

        /// <summary>Attaches a library found by name in the folders of MS_CELL (or by its path).</summary>
        public void AttachCellLibrary(string CellLibrary, MsdConversionMode ConvertFromV7 = MsdConversionMode.Prompt)
        {
            string path = File.Exists(CellLibrary) ? CellLibrary : ConfigurationManager.GetVariable("MS_CELL").Split(';')
                .Where(f => f.Trim() != "").Select(f => Path.Combine(f.Trim(), CellLibrary)).FirstOrDefault(File.Exists);
            XDocument xml = path == null ? null : DgnFile.Read(path);
            if (xml == null)
                throw new COMException("Cell library not found on MS_CELL: " + CellLibrary);
            ApplicationObject.CellLibrary = new CellLibraryObject(Path.GetFullPath(path), xml);
        }

        public CellLibrary AttachedCellLibrary => CellLibrary;

        public Settings ActiveSettings => settings;

        public int CurrentGraphicGroup => (int?)ActiveRoot.Attribute("NextGraphicGroup") ?? 1;

        public int UpdateGraphicGroupNumber()
        {
            int next = CurrentGraphicGroup + 1;
            ActiveRoot.SetAttributeValue("NextGraphicGroup", next);
            return next;
        }

        private static XElement ActiveRoot => Bentley.MstnPlatformNET.Session.Instance.GetActiveDgnFile().Xml.Root;

        public ShapeElement CreateShapeElement1(Element Template, ref Point3d[] Vertices, MsdFillMode FillMode)
        {
            return new ShapeElementObject(NewElement("Shape", Template, new XAttribute("Points", Geometry.Format(Vertices)), new XAttribute("Fill", (int)FillMode)));
        }

        public CellElement CreateCellElement1(string Name, ref Element[] Elements, ref Point3d Origin, bool IsPointCell)
        {
            return new CellElementObject(NewElement("Cell", null, new XAttribute("Name", Name), new XAttribute("Origin", Geometry.Format(Origin)),
                Elements.Select(e => new XElement(((ElementObject)e).Xml))));
        }

        /// <summary>A cell of the attached library, scaled and rotated about its origin and placed at Origin.</summary>
        public CellElement CreateCellElement2(string CellName, ref Point3d Origin, ref Point3d Scale, bool TrueScale, ref Matrix3d Rotation)
        {
            XElement cell = CellLibrary?.Xml.Root.Elements("Model").FirstOrDefault(m => string.Equals((string)m.Attribute("Name"), CellName, StringComparison.OrdinalIgnoreCase))
                ?? throw new COMException("Cell not found in the attached library: " + CellName);
            var placed = new CellElementObject(NewElement("Cell", null, new XAttribute("Name", CellName), new XAttribute("Origin", Geometry.Format(default(Point3d))),
                cell.Elements("Element").Select(e => new XElement(e))));
            foreach (XElement text in placed.Xml.Descendants("Element").Where(e => e.Attribute("Height") != null))
            {
                text.SetAttributeValue("Height", (double)text.Attribute("Height") * Scale.Y);
                text.SetAttributeValue("Width", (double)text.Attribute("Width") * Scale.X);
            }
            Point3d scale = Scale;
            Geometry.Map(placed.Xml, p => new Point3d { X = p.X * scale.X, Y = p.Y * scale.Y, Z = p.Z * scale.Z });
            var transform = new Transform3d { Matrix = Rotation, Translation = Origin };
            placed.Transform(ref transform);
            return placed;
        }

        public LineElement CreateLineElement2(Element Template, ref Point3d StartPoint, ref Point3d EndPoint)
        {
            return new LineElementObject(NewElement("Line", Template, new XAttribute("Points", Geometry.Format(new[] { StartPoint, EndPoint }))));
        }

        /// <summary>A text in the active text style.</summary>
        public TextElement CreateTextElement1(Element Template, string Text, ref Point3d Origin, ref Matrix3d Rotation)
        {
            var text = new TextElementObject(NewElement("Text", Template, new XAttribute("Text", Text), new XAttribute("Origin", Geometry.Format(Origin))));
            text.TextStyle = settings.TextStyle;
            return text;
        }

        public PropertyHandler CreatePropertyHandler(Element Element) => new PropertyHandlerObject(((ElementObject)Element).Xml);

        /// <summary>A new element, with the template's symbology when there is one.</summary>
        private static XElement NewElement(string type, Element template, params object[] content)
        {
            XElement element = new XElement("Element", new XAttribute("Type", type));
            if (template != null)
            {
                foreach (string name in new[] { "Level", "Color", "LineWeight", "LineStyle" })
                    element.SetAttributeValue(name, (string)((ElementObject)template).Xml.Attribute(name));
            }
            element.Add(content);
            return element;
        }
    }

    internal partial class DesignFileObject : Levels, LineStyles, TextStyles
    {
        public Levels Levels => this;

        public LineStyles LineStyles => this;

        public TextStyles TextStyles => this;

        Level Levels.this[string Name] => new LevelObject((string)Definition("Level", Name).Attribute("Name"));

        LineStyle LineStyles.this[string Name] => new LineStyleObject(Name.Length == 1 && Name[0] >= '0' && Name[0] <= '7' ? Name : (string)Definition("LineStyle", Name).Attribute("Name"));

        TextStyle TextStyles.this[string Name] => new TextStyleObject(Definition("TextStyle", Name), "Name");

        /// <summary>A definition of the file, or one copied into it from the attached cell library.</summary>
        private XElement Definition(string kind, string name)
        {
            Func<XElement, XElement> find = root => root?.Elements(kind).FirstOrDefault(d => string.Equals((string)d.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
            XElement definition = find(File.Xml.Root);
            if (definition != null)
                return definition;
            definition = find(ApplicationObject.CellLibrary?.Xml.Root)
                ?? throw new COMException(kind + " not found: " + name);
            File.Xml.Root.AddFirst(definition = new XElement(definition));
            return definition;
        }
    }

    internal partial class ModelReferenceObject : SheetDefinition
    {
        public SheetDefinition GetSheetDefinition() => this;

        public double AnnotationScaleFactor => new ModelInfo(Xml).AnnotationScaleFactor;
    }

    internal partial class ElementObject
    {
        public Level Level
        {
            get => Xml.Attribute("Level") == null ? null : new LevelObject((string)Xml.Attribute("Level"));
            set => Xml.SetAttributeValue("Level", ((LevelObject)value)?.Name);
        }

        public int LineWeight
        {
            get => (int?)Xml.Attribute("LineWeight") ?? 0;
            set => Xml.SetAttributeValue("LineWeight", value);
        }

        public LineStyle LineStyle
        {
            get => new LineStyleObject((string)Xml.Attribute("LineStyle") ?? "0");
            set => Xml.SetAttributeValue("LineStyle", ((LineStyleObject)value)?.Name);
        }

        public int Color
        {
            get => (int?)Xml.Attribute("Color") ?? 0;
            set => Xml.SetAttributeValue("Color", value);
        }

        public int GraphicGroup
        {
            get => (int?)Xml.Attribute("GraphicGroup") ?? 0;
            set => Xml.SetAttributeValue("GraphicGroup", value);
        }

        /// <summary>Nothing is drawn here.</summary>
        public void Redraw(MsdDrawingMode DrawMode = MsdDrawingMode.Normal)
        {
        }

        /// <summary>Saves the design file when the element is in it.</summary>
        public void Rewrite() => ApplicationObject.SaveIfPlaced(Xml);

        public void Transform(ref Transform3d Transform)
        {
            Transform3d transform = Transform;
            Geometry.Map(Xml, transform.Apply);
        }

        public bool IsTextElement() => (string)Xml.Attribute("Type") == "Text";

        public TextElement AsTextElement() => IsTextElement() ? new TextElementObject(Xml) : throw new COMException("Not a text element");
    }

    internal sealed class CellElementObject : ElementObject, CellElement
    {
        private int current = -1;

        internal CellElementObject(XElement element) : base(element)
        {
        }

        public bool MoveToNextElement(bool StepInto, ref int NestDepth)
        {
            current++;
            bool found = current < Xml.Elements("Element").Count();
            NestDepth = found ? 1 : 0;
            return found;
        }

        public Element CopyCurrentElement()
        {
            XElement element = new XElement(Xml.Elements("Element").ElementAt(current));
            return (string)element.Attribute("Type") == "Text" ? new TextElementObject(element) : new ElementObject(element);
        }

        public void ReplaceCurrentElement(Element Element)
        {
            Xml.Elements("Element").ElementAt(current).ReplaceWith(new XElement(((ElementObject)Element).Xml));
        }
    }

    internal sealed class LineElementObject : ElementObject, LineElement
    {
        internal LineElementObject(XElement element) : base(element)
        {
        }
    }

    internal sealed class ShapeElementObject : ElementObject, ShapeElement
    {
        internal ShapeElementObject(XElement element) : base(element)
        {
        }
    }

    internal sealed class TextElementObject : ElementObject, TextElement
    {
        internal TextElementObject(XElement element) : base(element)
        {
        }

        public string Text
        {
            get => (string)Xml.Attribute("Text");
            set => Xml.SetAttributeValue("Text", value);
        }

        /// <summary>The element's own style: changing it changes the element.</summary>
        public TextStyle TextStyle
        {
            get => new TextStyleObject(Xml, "TextStyle");
            set => ((TextStyleObject)value).CopyTo(Xml, "TextStyle");
        }
    }

    /// <summary>A text style over the attributes of a definition, a text element or the active settings.</summary>
    internal sealed class TextStyleObject : TextStyle
    {
        private readonly XElement xml;
        private readonly string nameAttribute;

        internal TextStyleObject(XElement xml, string nameAttribute)
        {
            this.xml = xml;
            this.nameAttribute = nameAttribute;
        }

        public string Name => (string)xml.Attribute(nameAttribute);

        public double Height
        {
            get => (double?)xml.Attribute("Height") ?? 1;
            set => xml.SetAttributeValue("Height", value);
        }

        public double Width
        {
            get => (double?)xml.Attribute("Width") ?? 1;
            set => xml.SetAttributeValue("Width", value);
        }

        public bool IsItalic
        {
            get => (bool?)xml.Attribute("Italic") ?? false;
            set => xml.SetAttributeValue("Italic", value);
        }

        internal void CopyTo(XElement target, string targetNameAttribute)
        {
            target.SetAttributeValue(targetNameAttribute, Name);
            target.SetAttributeValue("Height", Height);
            target.SetAttributeValue("Width", Width);
            target.SetAttributeValue("Italic", IsItalic);
        }
    }

    internal sealed class SettingsObject : Settings
    {
        private TextStyleObject textStyle = new TextStyleObject(new XElement("TextStyle", new XAttribute("Name", "Style (none)")), "Name");

        public TextStyle TextStyle
        {
            get => textStyle;
            set
            {
                XElement copy = new XElement("TextStyle");
                ((TextStyleObject)value).CopyTo(copy, "Name");
                textStyle = new TextStyleObject(copy, "Name");
            }
        }
    }

    internal sealed class LevelObject : Level
    {
        internal LevelObject(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal sealed class LineStyleObject : LineStyle
    {
        internal LineStyleObject(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    internal sealed class CellLibraryObject : CellLibrary
    {
        internal CellLibraryObject(string fullName, XDocument xml)
        {
            FullName = fullName;
            Xml = xml;
        }

        public string FullName { get; }

        internal XDocument Xml { get; }
    }

    internal sealed class PropertyHandlerObject : PropertyHandler
    {
        private readonly XElement xml;
        private string accessString;

        internal PropertyHandlerObject(XElement xml)
        {
            this.xml = xml;
        }

        public bool SelectByAccessString(string AccessString)
        {
            accessString = AccessString;
            return true;
        }

        /// <summary>Sets the selected property on the element; a placed element is saved.</summary>
        public bool SetValue(ref object Value)
        {
            if (accessString == null)
                return false;
            xml.SetAttributeValue(accessString, Value);
            ApplicationObject.SaveIfPlaced(xml);
            return true;
        }
    }

    /// <summary>Points as they are written in element attributes.</summary>
    internal static class Geometry
    {
        internal static string Format(Point3d p)
        {
            return string.Join(",", new[] { p.X, p.Y, p.Z }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
        }

        internal static string Format(Point3d[] points) => string.Join(" ", points.Select(Format));

        internal static Point3d Parse(string text)
        {
            double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d { X = v[0], Y = v[1], Z = v.Length > 2 ? v[2] : 0 };
        }

        /// <summary>Maps every point of an element and its components.</summary>
        internal static void Map(XElement element, Func<Point3d, Point3d> map)
        {
            foreach (XElement e in element.DescendantsAndSelf("Element"))
            {
                if (e.Attribute("Origin") != null)
                    e.SetAttributeValue("Origin", Format(map(Parse((string)e.Attribute("Origin")))));
                if (e.Attribute("Points") != null)
                    e.SetAttributeValue("Points", Format(((string)e.Attribute("Points")).Split(' ').Select(s => map(Parse(s))).ToArray()));
            }
        }
    }
}
