// Stand-in for the CAD host's COM object model (not a rebuild): the shared basics - the active design
// file and model, the input queue, the command state with its running primitive tool, points,
// matrices and transforms.
//
// Input: a primitive tool started by CommandState.StartPrimitive gets Start at once. A data point
// (CadInputQueue.SendDataPoint; the host program's `point X Y [Z]` line) runs the tool's Dynamics,
// when the tool started dynamics, and then its DataPoint; a reset (SendReset; the host's `reset`
// line) runs its Reset. Views have no rotation here. Messages (ShowCommand/ShowPrompt/ShowError)
// go to standard output.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdDrawingMode
    {
        Normal = 0,
        msdDrawingModeNormal = 0,
    }

    public partial interface Application
    {
        DesignFile ActiveDesignFile { get; }
        ModelReference ActiveModelReference { get; }
        CadInputQueue CadInputQueue { get; }
        CommandState CommandState { get; }
        void ShowCommand(string Command);
        void ShowPrompt(string Prompt);
        void ShowError(string Error);
        Point3d Point3dFromXYZ(double X, double Y, double Z);
        Matrix3d Matrix3dIdentity();
        Matrix3d Matrix3dInverse(ref Matrix3d Matrix);
        Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d Matrix, ref Point3d FixedPoint);
        void Quit();
    }

    public partial interface DesignFile
    {
        string FullName { get; }
        string Name { get; }
    }

    public partial interface ModelReference
    {
        void AddElement(Element Element);
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D10")]
    public partial interface CadInputQueue
    {
        void SendCommand(string Command, bool Unused = false);
        void SendDataPoint(ref Point3d Point, int View = 1, int Qualifier = 0);
        void SendReset();
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D11")]
    public partial interface CommandState
    {
        void StartPrimitive(IPrimitiveCommandEvents CommandEvents);
        void StartDefaultCommand();
        void EnableAccuSnap();
        void StartDynamics();
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D12")]
    public partial interface View
    {
        Matrix3d Rotation { get; }
    }

    /// <summary>The events of a primitive (placement) tool; the add-in implements them.</summary>
    public interface IPrimitiveCommandEvents
    {
        void Start();
        void Keyin(string Keyin);
        void Reset();
        void Cleanup();
        void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode);
        void DataPoint(ref Point3d Point, View View);
    }

    /// <summary>A 3x3 matrix by rows.</summary>
    public struct Matrix3d
    {
        public Point3d RowX;
        public Point3d RowY;
        public Point3d RowZ;

        internal Point3d Multiply(Point3d p)
        {
            return new Point3d { X = Dot(RowX, p), Y = Dot(RowY, p), Z = Dot(RowZ, p) };
        }

        private static double Dot(Point3d a, Point3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    /// <summary>A matrix and a translation: p' = Matrix * p + Translation.</summary>
    public struct Transform3d
    {
        public Matrix3d Matrix;
        public Point3d Translation;

        internal Point3d Apply(Point3d p)
        {
            Point3d m = Matrix.Multiply(p);
            return new Point3d { X = m.X + Translation.X, Y = m.Y + Translation.Y, Z = m.Z + Translation.Z };
        }
    }

    internal partial class ApplicationObject
    {
        private readonly CadInputQueueObject inputQueue;
        private readonly CommandStateObject commandState = new CommandStateObject();

        public ApplicationObject()
        {
            inputQueue = new CadInputQueueObject(commandState);
        }

        /// <summary>Ends the session: the host program stops once the add-in's call returns.</summary>
        public void Quit()
        {
            Session.Instance.QuitRequested = true;
        }

        /// <summary>The session's active design file; null when none is open.</summary>
        public DesignFile ActiveDesignFile => Session.Instance.GetActiveDgnFile() == null ? null : new DesignFileObject(Session.Instance.GetActiveDgnFile());

        /// <summary>The active file's first model (one is made when it has none).</summary>
        public ModelReference ActiveModelReference
        {
            get
            {
                DesignFileObject file = (DesignFileObject)ActiveDesignFile;
                if (file == null)
                    return null;
                XElement root = file.File.Xml.Root;
                XElement model = root.Element("Model");
                if (model == null)
                    root.Add(model = new XElement("Model", new XAttribute("ID", 0), new XAttribute("Name", "Default")));
                return new ModelReferenceObject(file, model);
            }
        }

        public CadInputQueue CadInputQueue => inputQueue;

        public CommandState CommandState => commandState;

        public void ShowCommand(string Command) => Console.WriteLine("Command: " + Command);

        public void ShowPrompt(string Prompt) => Console.WriteLine("Prompt: " + Prompt);

        public void ShowError(string Error) => Console.WriteLine("Message: " + Error);

        public Point3d Point3dFromXYZ(double X, double Y, double Z) => new Point3d { X = X, Y = Y, Z = Z };

        public Matrix3d Matrix3dIdentity() => Identity;

        internal static Matrix3d Identity => new Matrix3d { RowX = new Point3d { X = 1 }, RowY = new Point3d { Y = 1 }, RowZ = new Point3d { Z = 1 } };

        public Matrix3d Matrix3dInverse(ref Matrix3d Matrix)
        {
            Point3d a = Matrix.RowX, b = Matrix.RowY, c = Matrix.RowZ;
            double det = a.X * (b.Y * c.Z - b.Z * c.Y) - a.Y * (b.X * c.Z - b.Z * c.X) + a.Z * (b.X * c.Y - b.Y * c.X);
            if (det == 0)
                throw new COMException("Matrix is singular");
            return new Matrix3d
            {
                RowX = new Point3d { X = (b.Y * c.Z - b.Z * c.Y) / det, Y = (a.Z * c.Y - a.Y * c.Z) / det, Z = (a.Y * b.Z - a.Z * b.Y) / det },
                RowY = new Point3d { X = (b.Z * c.X - b.X * c.Z) / det, Y = (a.X * c.Z - a.Z * c.X) / det, Z = (a.Z * b.X - a.X * b.Z) / det },
                RowZ = new Point3d { X = (b.X * c.Y - b.Y * c.X) / det, Y = (a.Y * c.X - a.X * c.Y) / det, Z = (a.X * b.Y - a.Y * b.X) / det },
            };
        }

        /// <summary>The transform that applies the matrix about the fixed point.</summary>
        public Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d Matrix, ref Point3d FixedPoint)
        {
            Point3d m = Matrix.Multiply(FixedPoint);
            return new Transform3d { Matrix = Matrix, Translation = new Point3d { X = FixedPoint.X - m.X, Y = FixedPoint.Y - m.Y, Z = FixedPoint.Z - m.Z } };
        }

        /// <summary>Saves the active design file when the element is in it.</summary>
        internal static void SaveIfPlaced(XElement element)
        {
            DgnFile file = Session.Instance.GetActiveDgnFile();
            if (file?.Xml != null && element.Document == file.Xml && file.ProcessChanges(DgnSaveReason.ApplInitiated) != StatusInt.Success)
                throw new COMException("The design file is read-only: " + file.Document.FileName);
        }
    }

    internal partial class DesignFileObject
    {
        public string FullName => System.IO.Path.GetFullPath(File.Document.FileName);

        public string Name => System.IO.Path.GetFileName(File.Document.FileName);
    }

    internal partial class ModelReferenceObject
    {
        /// <summary>Adds the element to the model and saves the design file.</summary>
        public void AddElement(Element Element)
        {
            Xml.Add(((ElementObject)Element).Xml);
            ApplicationObject.SaveIfPlaced(Xml);
        }
    }

    internal sealed class CommandStateObject : CommandState
    {
        /// <summary>The running primitive tool; null under the default command.</summary>
        internal IPrimitiveCommandEvents Primitive { get; private set; }

        internal bool Dynamics { get; private set; }

        public void StartPrimitive(IPrimitiveCommandEvents CommandEvents)
        {
            Primitive?.Cleanup();
            Primitive = CommandEvents;
            Dynamics = false;
            CommandEvents.Start();
        }

        public void StartDefaultCommand()
        {
            IPrimitiveCommandEvents primitive = Primitive;
            Primitive = null;
            Dynamics = false;
            primitive?.Cleanup();
        }

        public void EnableAccuSnap()
        {
        }

        public void StartDynamics()
        {
            Dynamics = Primitive != null;
        }
    }

    internal sealed class CadInputQueueObject : CadInputQueue
    {
        private readonly CommandStateObject commandState;

        internal CadInputQueueObject(CommandStateObject commandState)
        {
            this.commandState = commandState;
        }

        /// <summary>Key-ins sent to the host's own commands (e.g. "mark", "Null") have no effect here.</summary>
        public void SendCommand(string Command, bool Unused = false)
        {
        }

        public void SendDataPoint(ref Point3d Point, int View = 1, int Qualifier = 0)
        {
            IPrimitiveCommandEvents primitive = commandState.Primitive;
            if (primitive == null)
                return;
            View view = new ViewObject();
            if (commandState.Dynamics)
                primitive.Dynamics(ref Point, view, MsdDrawingMode.Normal);
            // The tool may have reset itself in its dynamics.
            if (commandState.Primitive == primitive)
                primitive.DataPoint(ref Point, view);
        }

        public void SendReset()
        {
            commandState.Primitive?.Reset();
        }
    }

    internal sealed class ViewObject : View
    {
        /// <summary>Views here are top views: no rotation.</summary>
        public Matrix3d Rotation => ApplicationObject.Identity;
    }
}
