namespace ProjectMap
{
    /// <summary>
    /// The KMZ settings that the KMZ Settings dialog shows and keeps; Methods.setKMZDefaults gives
    /// them their defaults.
    /// </summary>
    public static class KMZSettingValues
    {
        public static string kmzFileName;
        public static string kmzPlaceName;
        public static string kmzPointFolderName;
        public static string kmzIconScale;
        public static string kmzLabelScale;
        public static string kmzPointName;
        public static string kmzLineFolderName;
        public static string kmzLineWidth;
        public static string kmzLineName;
    }
}
