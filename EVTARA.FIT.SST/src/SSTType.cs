namespace EVTARA.FIT.SST
{
    /// <summary>
    /// The kinds of value a property map or list holds: a nested map, a nested list, or one of the
    /// simple types.
    /// </summary>
    public enum SSTType
    {
        Unknown,
        PropertyMap,
        PropertyList,
        Bool,
        Int,
        Long,
        Double,
        String,
        Date,
        Binary
    }
}
