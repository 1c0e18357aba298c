/*
 * Binds one grid row by keeping every property in RowData's name-keyed store, so each setter
 * notifies the grid and each getter returns its type's default until first set. The row's per-file
 * fields have counterparts with a 2 suffix on SOLRIMEX2ndaryFile, and the row's secondary files
 * hang off propSecondaryFiles.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace CreateDesignFiles
{
    /// <summary>
    /// A row of the grid: one entry of DesignFilesList.csv, the main file made for it, and the
    /// secondary files when more than one is asked for.
    /// </summary>
    public class SOLRIMEXFile : RowData
    {
        /// <summary>
        /// Flags read false until set, because Get falls back to default(bool) for a name not yet
        /// stored.
        /// </summary>
        public bool propCreate { get { return Get<bool>(); } set { Set(value); } }
        public bool propShowRowDetails { get { return Get<bool>(); } set { Set(value); } }
        public bool propExpandVisibility { get { return Get<bool>(); } set { Set(value); } }
        public bool propTextboxFocus { get { return Get<bool>(); } set { Set(value); } }
        public bool propUseCollector { get { return Get<bool>(); } set { Set(value); } }
        public bool propisScaleLocked { get { return Get<bool>(); } set { Set(value); } }
        public bool propisFolderLocked { get { return Get<bool>(); } set { Set(value); } }

        /// <summary>
        /// Strings read null, not empty, until set, so code that trims, compares or joins them must
        /// allow for null.
        /// </summary>
        public string propCategory { get { return Get<string>(); } set { Set(value); } }
        public string propType { get { return Get<string>(); } set { Set(value); } }
        public string propDescription { get { return Get<string>(); } set { Set(value); } }
        public string propCode { get { return Get<string>(); } set { Set(value); } }
        public string propFolder { get { return Get<string>(); } set { Set(value); } }
        public string propTemplateFolderName { get { return Get<string>(); } set { Set(value); } }
        public string propFile { get { return Get<string>(); } set { Set(value); } }
        public string propFileSuffix { get { return Get<string>(); } set { Set(value); } }
        public string propComments { get { return Get<string>(); } set { Set(value); } }
        public string propScale { get { return Get<string>(); } set { Set(value); } }
        /// <summary>
        /// Default and current values sit under separate keys, so changing propScale or propSeed
        /// leaves propDefaultScale and propDefaultSeed as they were.
        /// </summary>
        public string propDefaultScale { get { return Get<string>(); } set { Set(value); } }
        public string propSeed { get { return Get<string>(); } set { Set(value); } }
        public string propDefaultSeed { get { return Get<string>(); } set { Set(value); } }
        /// <summary>The path of the seed picked in the row; null while the default seed stands.</summary>
        public string propSelSeedPath { get { return Get<string>(); } set { Set(value); } }
        public string propTitle { get { return Get<string>(); } set { Set(value); } }
        public string propBaseFolder { get { return Get<string>(); } set { Set(value); } }
        public string propExpandValue { get { return Get<string>(); } set { Set(value); } }

        /// <summary>
        /// Counts and indexes read 0 until set, not -1.
        /// </summary>
        public int propNoFiles { get { return Get<int>(); } set { Set(value); } }
        public int propBaseSelIndex { get { return Get<int>(); } set { Set(value); } }
        public int propFolderSelIndex { get { return Get<int>(); } set { Set(value); } }

        /// <summary>
        /// Colors read default(Color) until set: all four channels zero, which draws as fully
        /// transparent.
        /// </summary>
        public Color propBackgroundColor { get { return Get<Color>(); } set { Set(value); } }
        public Color propValidationColor { get { return Get<Color>(); } set { Set(value); } }
        public Color propSuffixValidationColor { get { return Get<Color>(); } set { Set(value); } }
        public Color propSeedValidationColor { get { return Get<Color>(); } set { Set(value); } }

        /// <summary>
        /// Lists read null until set; the row keeps the caller's list object, not a copy, so later
        /// changes to it are shared with whoever else holds it.
        /// </summary>
        public List<string> propBaseList { get { return Get<List<string>>(); } set { Set(value); } }
        public List<string> propStructures { get { return Get<List<string>>(); } set { Set(value); } }
        public List<string> propUsedSuffixList { get { return Get<List<string>>(); } set { Set(value); } }

        /// <summary>
        /// Null until a collection is set; adding or removing files raises the collection's own
        /// change events, while assigning a new collection raises PropertyChanged for this
        /// property.
        /// </summary>
        public ObservableCollection<SOLRIMEX2ndaryFile> propSecondaryFiles { get { return Get<ObservableCollection<SOLRIMEX2ndaryFile>>(); } set { Set(value); } }
    }
}
