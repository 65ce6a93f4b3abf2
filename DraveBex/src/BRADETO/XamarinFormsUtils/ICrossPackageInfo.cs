namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// The installed package as the platform reports it. Each platform registers its own with DependencyService.
    /// </summary>
    public interface ICrossPackageInfo
    {
        /// <summary>Version name, e.g. "1.0.0 (1, 1)".</summary>
        string VersionName { get; }
        string PackageName { get; }
    }
}
