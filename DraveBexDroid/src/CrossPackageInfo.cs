using BRADETO.XamarinFormsUtils;

namespace DraveBex.Droid
{
    /// <summary>
    /// Version and package name from the installed package (AndroidManifest.xml).
    /// </summary>
    class CrossPackageInfo : ICrossPackageInfo
    {
        public string VersionName
        {
            get
            {
                var context = Android.App.Application.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public string PackageName => Android.App.Application.Context.PackageName;
    }
}
