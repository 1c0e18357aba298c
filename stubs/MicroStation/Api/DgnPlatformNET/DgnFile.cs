// Stand-in for the CAD host's design files (not a rebuild). A design file here is an XML file on
// disk, in this plain format:
//
//   <DesignFile>
//     <WorkSet Name="..." WorkSpace="..." />      the work set the file is associated with (optional)
//     <FileProperties Title="..." Comments="..." />  the file's properties (optional; DgnEC.cs)
//     <Model ID="0" Name="Default" ... >          one or more models, each with what is placed in it:
//       <Element Type="..." ... />                an element (its attributes and children by type:
//                                                 see Interop/Application.Elements.cs)
//       <Reference ... />                         an attached reference
//     </Model>
//   </DesignFile>
//
// A <Model> (DgnModel.cs; its ID is 0 when absent) may also carry Type="Normal|Sheet|Drawing" (Normal
// when absent), AnnotationScaleFactor (a number, 1 when absent) and DefaultRefLogical; a sheet model
// carries its sheet's SheetNumber, SheetSubNumber, SheetTitle1, SheetTitle2, SheetTitle3 and the
// border cell they come from: BorderCell, BorderElementID, ItemTypeInstanceID. A <Reference> carries
// ID (its element ID), File (the attached file: a full path, or relative to this file's folder; else,
// as for a document-server moniker, its bare name is looked for in this file's folder), Model (the
// attached model's name; the first model when absent), Logical (its logical name) and, when attached
// through the COM object model (Interop/DesignFiles.cs), Description, Display (true|false) and
// NewLevelDisplay.
//
// A work set's .dgnws file has the same format and holds the work set's <WorkSet> element. A file
// whose root is not <DesignFile> fails to load; changes are saved by ProcessChanges, which fails
// when the file was opened read-only or is read-only on disk.
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt
    {
        Success = 0,
        Error = 32768,
    }

    public enum DgnFileOpenMode
    {
        ReadOnly = 0,
        ReadWrite = 1,
    }

    public enum DgnSaveReason
    {
        SaveDesignFile = 1,
        ApplInitiated = 2,
    }

    public sealed class DgnDocument
    {
        private DgnDocument(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public static DgnDocument CreateForLocalFile(string fileName)
        {
            return new DgnDocument(fileName);
        }
    }

    public sealed class DgnFileOwner
    {
        internal DgnFileOwner(DgnFile file)
        {
            DgnFile = file;
        }

        public DgnFile DgnFile { get; }
    }

    public sealed partial class DgnFile
    {
        internal const string RootName = "DesignFile";

        private DgnFile(DgnDocument document, DgnFileOpenMode openMode)
        {
            Document = document;
            OpenMode = openMode;
        }

        public DgnDocument Document { get; }

        public DgnFileOpenMode OpenMode { get; }

        /// <summary>The file's content once it is loaded; null before.</summary>
        internal XDocument Xml { get; private set; }

        public static DgnFileOwner Create(DgnDocument document, DgnFileOpenMode openMode)
        {
            return new DgnFileOwner(new DgnFile(document, openMode));
        }

        /// <summary>Loads the file; the out status is Success, or Error when the file is missing or not a design file.</summary>
        public StatusInt LoadDgnFile(out StatusInt openForWriteStatus)
        {
            Xml = Read(Document.FileName);
            openForWriteStatus = Xml == null ? StatusInt.Error : StatusInt.Success;
            return openForWriteStatus;
        }

        public bool IsLoaded => Xml != null;

        /// <summary>True when the file was opened read-only or is read-only on disk.</summary>
        internal bool IsReadOnly => OpenMode == DgnFileOpenMode.ReadOnly || (File.GetAttributes(Document.FileName) & FileAttributes.ReadOnly) != 0;

        /// <summary>Saves the loaded content back to disk.</summary>
        public StatusInt ProcessChanges(DgnSaveReason reason)
        {
            if (Xml == null)
                return StatusInt.Error;
            try
            {
                if (IsReadOnly)
                    return StatusInt.Error;
                Xml.Save(Document.FileName);
                return StatusInt.Success;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return StatusInt.Error;
            }
        }

        public void Release()
        {
            Xml = null;
        }

        /// <summary>Reads a file in the design-file format, or null when it is missing or in another format.</summary>
        internal static XDocument Read(string fileName)
        {
            try
            {
                XDocument xml = XDocument.Load(fileName);
                return xml.Root?.Name == RootName ? xml : null;
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }
    }
}
