namespace QuanoDex.Models
{
    /// <summary>
    /// Kind of an indexed file. The order is the order of the index's "Type" drop-down.
    /// </summary>
    public enum FileTypes
    {
        Misc,
        Sheet,
        Basemap,
        Basemap_FieldBook,
        XML,
        AlignmentXML,
        SurfaceXML,
        SurvData,
        EngData
    }
}
