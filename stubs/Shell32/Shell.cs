// Stand-in for the Windows shell's zip folder, Shell32 (Microsoft Shell Controls and Automation; not
// a rebuild): NameSpace opens a folder or a zip file, Items lists a zip file's top-level entries, and
// CopyHere extracts such an item into a folder through System.IO.Compression.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(object vDir)
        {
            return new Folder((string)vDir);
        }
    }

    public class Folder
    {
        internal Folder(string path)
        {
            Path = path;
        }

        internal string Path { get; }

        public FolderItems Items()
        {
            using (ZipArchive zip = ZipFile.OpenRead(Path))
                return new FolderItems(zip.Entries.Select(entry => entry.FullName.Split('/')[0]).Distinct()
                                                   .Select(name => new FolderItem(this, name)).ToList());
        }

        /// <summary>
        /// Extracts a zip file's item (a file, or a folder with all it holds) into this folder,
        /// overwriting what is there: the shell's options for no dialog and yes to all, which are the
        /// only ones the callers give, are how this stand-in always works.
        /// </summary>
        public void CopyHere(object vItem, object vOptions)
        {
            var item = (FolderItem)vItem;
            using (ZipArchive zip = ZipFile.OpenRead(item.Parent.Path))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName == item.Name || e.FullName.StartsWith(item.Name + "/")))
                {
                    string target = System.IO.Path.Combine(Path, entry.FullName);
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(target, true);
                }
            }
        }
    }

    public class FolderItems : IEnumerable
    {
        private readonly List<FolderItem> items;

        internal FolderItems(List<FolderItem> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class FolderItem
    {
        internal FolderItem(Folder parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        internal Folder Parent { get; }

        internal string Name { get; }
    }
}
