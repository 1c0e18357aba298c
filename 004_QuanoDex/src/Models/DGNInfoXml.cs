using System.Collections.Generic;

/// <description>
/// The DGN data exchanged through DGNInfo.xml between QuanoDex and its CAD add-in
/// (SOLRIMEXGetDGNInfo), and kept as XML lines in the index's DGNInfo sheet. Both sides read and
/// write it with XmlSerializer, so the element names are the class and property names. Every list
/// starts empty, so a new model can take references and sheets directly.
/// </description>
namespace QuanoDex.Models
{
    public class FilesList
    {
        public List<File> Files { get; set; } = new List<File>();
    }

    /// <summary>
    /// One design file. Org* is where it is in the project (and ProjectWise), Exp* its exported
    /// copy, Imp* where it goes when a zip is brought back in.
    /// </summary>
    public class File
    {
        public string Name { get; set; }
        public string RelPath { get; set; }
        public string OrgPath { get; set; }
        public string OrgLocalPath { get; set; }
        public string OrgPWFolderID { get; set; }
        public string OrgPWDocID { get; set; }
        public string ExpLocalPath { get; set; }
        public string ImpLocalPath { get; set; }
        public string ImpPWPath { get; set; }
        public string ImpPWFolderID { get; set; }
        public string ImpPWDocID { get; set; }
        public ModelsList Models { get; set; } = new ModelsList();
    }

    public class ModelsList
    {
        public List<Model> Models { get; set; } = new List<Model>();
    }

    public class Model
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public ReferencesList References { get; set; } = new ReferencesList();
        public SheetsList Sheets { get; set; } = new SheetsList();
    }

    public class ReferencesList
    {
        public List<Reference> References { get; set; } = new List<Reference>();
    }

    /// <summary>
    /// One reference attached in a model. The flags are "true"/"false" texts; the *RelPath fields
    /// are relative to the project folder (the zip's root), the *PortableName fields are the file
    /// specification the attachment holds.
    /// </summary>
    public class Reference
    {
        public string ParentModelID { get; set; }
        public string ParentModelName { get; set; }
        public string ParentModelType { get; set; }
        public string RefFileName { get; set; }
        public string RefFullFileName { get; set; }
        public string RefModelID { get; set; }
        public string RefModelName { get; set; }
        public string LogicalName { get; set; }
        public string missingFile { get; set; }
        public string missingModel { get; set; }
        public string isFixable { get; set; }
        public string OrgParentRelPath { get; set; }
        public string OrgRefRelPath { get; set; }
        public string OrgPortableName { get; set; }
        public string ExpParentRelPath { get; set; }
        public string ExpRefRelPath { get; set; }
        public string ExpPortableName { get; set; }
        public string ImpParentRelPath { get; set; }
        public string ImpRefRelPath { get; set; }
        public string ImpPortableName { get; set; }
        public string masterRefModelID { get; set; }
        public string masterRefElementID { get; set; }
        public string masterRefNestDepth { get; set; }
        public string childRelPath { get; set; }
        public string childFolderID { get; set; }
        public string childDocID { get; set; }
        public string childFileName { get; set; }
        public string childModelID { get; set; }
        public string RefType { get; set; }
        public string RefFlags { get; set; }
    }

    public class SheetsList
    {
        public List<Sheet> Sheets { get; set; } = new List<Sheet>();
    }

    public class Sheet
    {
        public string ModelID { get; set; }
        public string ModelName { get; set; }
        public string SheetNumber { get; set; }
        public string SheetSubNumber { get; set; }
        public string SheetTitle1 { get; set; }
        public string SheetTitle2 { get; set; }
        public string SheetTitle3 { get; set; }
        public string CellName { get; set; }
        public string ElementID { get; set; }
        public string ItemTypeInstanceID { get; set; }
    }
}
