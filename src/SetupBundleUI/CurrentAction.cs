namespace SetupBundleUI
{
    /// <summary>
    /// The action the user or the command line started; None until one is planned.
    /// </summary>
    public enum CurrentAction
    {
        None,
        Install,
        MajorUpgrade,
        Repair,
        Uninstall
    }
}
