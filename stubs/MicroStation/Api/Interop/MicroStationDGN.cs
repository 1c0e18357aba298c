// Stand-in for the CAD host's COM object model (not a rebuild). The interfaces carry [ComImport], as
// the host's interop assembly does, so that callers may leave out `ref` on their arguments; each is
// declared partial, with its members in the files of the parts that call them, and is implemented by
// a partial *Object class over the design-file format of DgnFile.cs:
//   ApplicationObject   the session: the active design file (Session.Instance)
//   DesignFileObject    a loaded DgnFile
//   ModelReferenceObject  a <Model> element of a design file
//   ElementObject       an <Element> of a model
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D01")]
    public partial interface Application
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D02")]
    public partial interface DesignFile
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D03")]
    public partial interface ModelReference
    {
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D04")]
    public partial interface Element
    {
    }

    public partial struct Point3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    internal partial class ApplicationObject : Application
    {
    }

    internal partial class DesignFileObject : DesignFile
    {
        internal DesignFileObject(DgnFile file)
        {
            File = file;
        }

        internal DgnFile File { get; }
    }

    internal partial class ModelReferenceObject : ModelReference
    {
        internal ModelReferenceObject(DesignFileObject designFile, XElement model)
        {
            DesignFile = designFile;
            Xml = model;
        }

        internal DesignFileObject DesignFile { get; }

        internal XElement Xml { get; }
    }

    internal partial class ElementObject : Element
    {
        internal ElementObject(XElement element)
        {
            Xml = element;
        }

        internal XElement Xml { get; }
    }
}
