namespace RALDAVIK.Common
{
    /// <summary>
    /// The languages the setup offers, each named by its two-letter ISO code.
    /// </summary>
    public enum Languages
    {
        de,
        en
    }
}
