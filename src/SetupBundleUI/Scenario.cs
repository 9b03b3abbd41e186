namespace SetupBundleUI
{
    /// <summary>
    /// What detection found. Undetected, the default, means no related bundle was found.
    /// </summary>
    public enum Scenario
    {
        Undetected,
        Install,
        MajorUpgrade,
        MinorUpgrade,
        Downgrade,
        Remove,
        Repair,
        None
    }
}
