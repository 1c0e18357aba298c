using System.Collections.Generic;
using System.Windows.Media;

namespace CreateDesignFiles
{
    /// <summary>
    /// A further file of a row, shown in the row's details when its count is more than one. Its
    /// category, type, description and code are the parent row's.
    /// </summary>
    public class SOLRIMEX2ndaryFile : RowData
    {
        public bool propUseCollector2 { get { return Get<bool>(); } set { Set(value); } }

        public string propBaseFolder2 { get { return Get<string>(); } set { Set(value); } }
        public string propFolder2 { get { return Get<string>(); } set { Set(value); } }
        public string propFile2 { get { return Get<string>(); } set { Set(value); } }
        public string propFileSuffix2 { get { return Get<string>(); } set { Set(value); } }
        public string propComments2 { get { return Get<string>(); } set { Set(value); } }
        public string propScale2 { get { return Get<string>(); } set { Set(value); } }
        public string propSeed2 { get { return Get<string>(); } set { Set(value); } }
        /// <summary>The path of the seed picked in the row; null while the default seed stands.</summary>
        public string propSelSeedPath2 { get { return Get<string>(); } set { Set(value); } }
        public string propTitle2 { get { return Get<string>(); } set { Set(value); } }

        public int propBaseSelIndex2 { get { return Get<int>(); } set { Set(value); } }
        public int propFolderSelIndex2 { get { return Get<int>(); } set { Set(value); } }

        public Color propValidationColor2 { get { return Get<Color>(); } set { Set(value); } }
        public Color propSeedValidationColor2 { get { return Get<Color>(); } set { Set(value); } }

        public List<string> propBaseList2 { get { return Get<List<string>>(); } set { Set(value); } }
        public List<string> propStructures2 { get { return Get<List<string>>(); } set { Set(value); } }
        public List<string> propUsedSuffixList2 { get { return Get<List<string>>(); } set { Set(value); } }
    }
}
