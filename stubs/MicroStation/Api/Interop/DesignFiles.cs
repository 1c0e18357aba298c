// Stand-in for the CAD host's COM object model (not a rebuild): opening design files, their
// properties (Title, Comments, as DgnEC.cs keeps them), their models (Models[1] is the first) and
// the reference attachments of a model: <Reference> elements, made by DgnModel.cs, in the format of
// DgnFile.cs. Property changes of an attachment reach its element with Rewrite; DesignFile.Save writes
// the file.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;

namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdV7Action
    {
        msdV7ActionAskUser = 0,
    }

    public enum MsdNewLevelDisplay
    {
        msdNewLevelDisplayAlways = 1,
    }

    [Flags]
    public enum MsdAddAttachmentFlags
    {
        msdAddAttachmentElementsVisible = 1,
    }

    public partial interface Application
    {
        /// <summary>Opens a design file for the program's own use; the active file stays as it is.</summary>
        DesignFile OpenDesignFileForProgram(string DesignFileName, bool ReadOnly = false);

        /// <summary>Opens a design file as the session's active one.</summary>
        DesignFile OpenDesignFile(string DesignFileName, bool ReadOnly = false, MsdV7Action V7Action = MsdV7Action.msdV7ActionAskUser);
    }

    public partial interface DesignFile
    {
        string Title { get; set; }
        string Comments { get; set; }
        ModelReferences Models { get; }
        void Save();
        void Close();
    }

    public partial interface ModelReference
    {
        bool IsReadOnly { get; }
        Attachments Attachments { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D40")]
    public partial interface ModelReferences
    {
        /// <summary>A model by its number, from 1.</summary>
        ModelReference this[object Index] { get; }
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D41")]
    public partial interface Attachments
    {
        Attachment AddCoincident(string FileSpecification, string ModelName, string LogicalName, string Description, bool DisplayImmediately);
        Attachment AddCoincident1(string FileSpecification, string ModelName, string LogicalName, string Description, MsdAddAttachmentFlags Flags);
    }

    [ComImport, Guid("5B5A1C6E-6D3E-4F59-9C7A-0A6B1E2C3D42")]
    public partial interface Attachment
    {
        MsdNewLevelDisplay NewLevelDisplay { get; set; }
        bool DisplayFlag { get; set; }
        void Rewrite();
        /// <summary>The host's handle of the attachment: here its element ID.</summary>
        long MdlModelRefP();
    }

    internal partial class ApplicationObject
    {
        public DesignFile OpenDesignFileForProgram(string DesignFileName, bool ReadOnly = false)
        {
            DgnFile file = DgnFile.Create(DgnDocument.CreateForLocalFile(DesignFileName), ReadOnly ? DgnFileOpenMode.ReadOnly : DgnFileOpenMode.ReadWrite).DgnFile;
            if (file.LoadDgnFile(out _) != StatusInt.Success)
                throw new COMException("Could not open " + DesignFileName);
            return new DesignFileObject(file);
        }

        /// <summary>
        /// V7Action is ignored in this stub; the host uses it to choose how a file in the older V7
        /// format is opened.
        /// </summary>
        public DesignFile OpenDesignFile(string DesignFileName, bool ReadOnly = false, MsdV7Action V7Action = MsdV7Action.msdV7ActionAskUser)
        {
            if (!Session.Instance.Open(DesignFileName, ReadOnly))
                throw new COMException("Could not open " + DesignFileName);
            return ActiveDesignFile;
        }
    }

    internal partial class DesignFileObject
    {
        public string Title
        {
            get => File.GetFileProperty("Title");
            set => File.SetFileProperty("Title", value);
        }

        public string Comments
        {
            get => File.GetFileProperty("Comments");
            set => File.SetFileProperty("Comments", value);
        }

        public ModelReferences Models => new ModelReferencesObject(this);

        public void Save()
        {
            if (File.ProcessChanges(DgnSaveReason.SaveDesignFile) != StatusInt.Success)
                throw new COMException("Could not save " + File.Document.FileName);
        }

        public void Close()
        {
            File.Release();
        }
    }

    internal partial class ModelReferenceObject
    {
        public bool IsReadOnly => DesignFile.File.IsReadOnly;

        public Attachments Attachments => new AttachmentsObject(new DgnModel(DesignFile.File, Xml));
    }

    internal sealed class ModelReferencesObject : ModelReferences
    {
        private readonly DesignFileObject designFile;

        internal ModelReferencesObject(DesignFileObject designFile)
        {
            this.designFile = designFile;
        }

        /// <summary>
        /// Only a model number works in this stub, because Convert.ToInt32 throws on a model name,
        /// which the host's collection also accepts.
        /// </summary>
        public ModelReference this[object Index] => new ModelReferenceObject(designFile, designFile.File.Xml.Root.Elements("Model").ElementAt(Convert.ToInt32(Index) - 1));
    }

    internal sealed class AttachmentsObject : Attachments
    {
        private readonly DgnModel model;

        internal AttachmentsObject(DgnModel model)
        {
            this.model = model;
        }

        public Attachment AddCoincident(string FileSpecification, string ModelName, string LogicalName, string Description, bool DisplayImmediately)
        {
            DgnAttachment reference = model.AddAttachment(FileSpecification, ModelName, LogicalName);
            reference.Xml.SetAttributeValue("Description", Description ?? "");
            var attachment = new AttachmentObject(reference) { DisplayFlag = DisplayImmediately };
            attachment.Rewrite();
            return attachment;
        }

        public Attachment AddCoincident1(string FileSpecification, string ModelName, string LogicalName, string Description, MsdAddAttachmentFlags Flags)
        {
            return AddCoincident(FileSpecification, ModelName, LogicalName, Description, Flags.HasFlag(MsdAddAttachmentFlags.msdAddAttachmentElementsVisible));
        }
    }

    internal sealed class AttachmentObject : Attachment
    {
        private readonly DgnAttachment reference;

        internal AttachmentObject(DgnAttachment reference)
        {
            this.reference = reference;
        }

        public MsdNewLevelDisplay NewLevelDisplay { get; set; }

        public bool DisplayFlag { get; set; }

        public void Rewrite()
        {
            reference.Xml.SetAttributeValue("Display", DisplayFlag ? "true" : "false");
            reference.Xml.SetAttributeValue("NewLevelDisplay", NewLevelDisplay == 0 ? null : NewLevelDisplay.ToString());
        }

        public long MdlModelRefP()
        {
            return reference.ElementId;
        }
    }
}
