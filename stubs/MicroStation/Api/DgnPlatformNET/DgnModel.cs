// Stand-in for the CAD host's models, references and sheet definitions (not a rebuild): the <Model>
// elements of a design file and their <Reference> children, in the format of DgnFile.cs.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Bentley.DgnPlatformNET
{
    public enum DgnModelType
    {
        Normal = 0,
        Sheet = 1,
        Drawing = 2,
    }

    public sealed partial class DgnFile
    {
        /// <summary>The models of the loaded file, in file order; none before it is loaded.</summary>
        public IEnumerable<ModelIndex> GetModelIndexCollection()
        {
            return Xml == null ? Enumerable.Empty<ModelIndex>() : Xml.Root.Elements("Model").Select(m => new ModelIndex(m)).ToList();
        }

        /// <summary>The model with the given ID; null, with an Error status, when the file holds none.</summary>
        public DgnModel LoadRootModelById(out StatusInt status, int modelId)
        {
            XElement model = Xml?.Root.Elements("Model").FirstOrDefault(m => ((int?)m.Attribute("ID") ?? 0) == modelId);
            status = model == null ? StatusInt.Error : StatusInt.Success;
            return model == null ? null : new DgnModel(this, model);
        }
    }

    public sealed class ModelIndex
    {
        internal ModelIndex(XElement model)
        {
            Id = (int?)model.Attribute("ID") ?? 0;
            Name = (string)model.Attribute("Name") ?? "";
        }

        public int Id { get; }

        public string Name { get; }
    }

    public abstract class DgnModelRef
    {
        internal DgnModelRef(DgnFile file, XElement model)
        {
            File = file;
            Xml = model;
        }

        internal DgnFile File { get; }

        internal XElement Xml { get; }

        /// <summary>A copy of the model's settings; SetModelInfo stores changes made to it.</summary>
        public ModelInfo GetModelInfo()
        {
            return new ModelInfo(Xml);
        }

        /// <summary>The references attached in the model.</summary>
        public IEnumerable<DgnAttachment> GetDgnAttachments()
        {
            return Xml.Elements("Reference").Select(r => new DgnAttachment(File, r)).ToList();
        }

        /// <summary>
        /// Attaches a model of another file: a new reference with the next element ID of the file. Without
        /// a logical name it takes the attached model's default one. ProcessChanges saves it.
        /// </summary>
        internal DgnAttachment AddAttachment(string fileName, string modelName, string logicalName)
        {
            long id = File.Xml.Root.Descendants("Reference").Select(r => (long?)r.Attribute("ID") ?? 0).DefaultIfEmpty(0).Max() + 1;
            var reference = new XElement("Reference", new XAttribute("ID", id), new XAttribute("File", fileName),
                new XAttribute("Model", modelName ?? ""), new XAttribute("Logical", logicalName ?? ""));
            Xml.Add(reference);
            var attachment = new DgnAttachment(File, reference);
            if (string.IsNullOrEmpty(logicalName))
                reference.SetAttributeValue("Logical", attachment.GetDgnModel()?.GetModelInfo().DefaultRefLogical ?? "");
            return attachment;
        }
    }

    public sealed class DgnModel : DgnModelRef
    {
        internal DgnModel(DgnFile file, XElement model) : base(file, model)
        {
        }

        public int GetModelId()
        {
            return (int?)Xml.Attribute("ID") ?? 0;
        }

        /// <summary>Stores the settings in the model; ProcessChanges saves them.</summary>
        public StatusInt SetModelInfo(ModelInfo info)
        {
            Xml.ReplaceAttributes(info.Xml.Attributes());
            return StatusInt.Success;
        }
    }

    public sealed class ModelInfo
    {
        internal ModelInfo(XElement model)
        {
            Xml = new XElement(model.Name, model.Attributes());
        }

        internal XElement Xml { get; }

        public string Name => (string)Xml.Attribute("Name") ?? "";

        public DgnModelType ModelType => (string)Xml.Attribute("Type") == "Sheet" ? DgnModelType.Sheet
            : (string)Xml.Attribute("Type") == "Drawing" ? DgnModelType.Drawing : DgnModelType.Normal;

        public double AnnotationScaleFactor
        {
            get => (double?)Xml.Attribute("AnnotationScaleFactor") ?? 1;
            set => Xml.SetAttributeValue("AnnotationScaleFactor", value);
        }

        public string DefaultRefLogical
        {
            get => (string)Xml.Attribute("DefaultRefLogical") ?? "";
            set => Xml.SetAttributeValue("DefaultRefLogical", value);
        }

        /// <summary>The sheet of a sheet model; null for other models.</summary>
        public SheetDefinition GetSheetDefinition()
        {
            return ModelType == DgnModelType.Sheet ? new SheetDefinition(Xml) : null;
        }
    }

    /// <summary>A sheet model's number and titles, and the border cell they are read from.</summary>
    public sealed class SheetDefinition
    {
        private readonly XElement model;

        internal SheetDefinition(XElement model)
        {
            this.model = model;
        }

        public string SheetNumber => (string)model.Attribute("SheetNumber") ?? "";

        public string SheetSubNumber => (string)model.Attribute("SheetSubNumber") ?? "";

        public string SheetTitle1 => (string)model.Attribute("SheetTitle1") ?? "";

        public string SheetTitle2 => (string)model.Attribute("SheetTitle2") ?? "";

        public string SheetTitle3 => (string)model.Attribute("SheetTitle3") ?? "";

        public string BorderCellName => (string)model.Attribute("BorderCell") ?? "";

        public string BorderElementId => (string)model.Attribute("BorderElementID") ?? "";

        public string ItemTypeInstanceId => (string)model.Attribute("ItemTypeInstanceID") ?? "";
    }

    /// <summary>A reference attached in a model: a model of another design file.</summary>
    public sealed class DgnAttachment
    {
        private readonly DgnFile parent;
        private readonly XElement reference;

        internal DgnAttachment(DgnFile parent, XElement reference)
        {
            this.parent = parent;
            this.reference = reference;
        }

        internal XElement Xml => reference;

        public long ElementId => (long?)reference.Attribute("ID") ?? 0;

        /// <summary>The file as the attachment names it: a full path, or one relative to the parent file's folder.</summary>
        public string AttachFileName => (string)reference.Attribute("File") ?? "";

        /// <summary>The attached model's name; empty for the file's first model.</summary>
        public string AttachModelName => (string)reference.Attribute("Model") ?? "";

        public string LogicalName => (string)reference.Attribute("Logical") ?? "";

        /// <summary>
        /// The full path of the attached file: the name as given when it is a full path, else relative
        /// to the parent file's folder, else the bare file name in that folder; empty when none of
        /// them exists.
        /// </summary>
        public string GetAttachFullFileSpec()
        {
            string name = AttachFileName.Replace('\\', Path.DirectorySeparatorChar);
            string folder = Path.GetDirectoryName(Path.GetFullPath(parent.Document.FileName));
            foreach (string candidate in new[] { Path.Combine(folder, name), Path.Combine(folder, Path.GetFileName(name)) })
            {
                if (name != "" && System.IO.File.Exists(candidate))
                    return Path.GetFullPath(candidate);
            }
            return "";
        }

        /// <summary>The attached model, loaded from its file; null when the file or the model is missing.</summary>
        public DgnModel GetDgnModel()
        {
            string fileName = GetAttachFullFileSpec();
            XDocument xml = fileName == "" ? null : DgnFile.Read(fileName);
            XElement model = xml?.Root.Elements("Model").FirstOrDefault(m => AttachModelName == "" || (string)m.Attribute("Name") == AttachModelName);
            return model == null ? null : new DgnModel(DgnFile.Create(DgnDocument.CreateForLocalFile(fileName), DgnFileOpenMode.ReadOnly).DgnFile, model);
        }

        /// <summary>Repoints the attachment to another file; ProcessChanges saves it.</summary>
        public StatusInt SetAttachFileName(string fileName)
        {
            reference.SetAttributeValue("File", fileName);
            return StatusInt.Success;
        }
    }
}
