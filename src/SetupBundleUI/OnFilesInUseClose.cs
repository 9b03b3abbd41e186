namespace SetupBundleUI
{
    /// <summary>
    /// The answer on the files in use page; OnExecuteFilesInUse waits while it is none.
    /// </summary>
    public enum OnFilesInUseClose
    {
        none,
        retry,
        cancel,
        filesInUseRadioClose,
        filesInUseRadioDontClose
    }
}
