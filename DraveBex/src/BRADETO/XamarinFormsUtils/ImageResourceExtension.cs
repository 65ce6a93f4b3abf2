/*
 * Turns an image name into an ImageSource read from the embedded resources of the app assembly. It
 * serves XAML markup through ProvideValue and ImageResourceConverter through FromName. The
 * resource id is the assembly's simple name, then ".Resources.Images.", then the name, e.g.
 * assembly DraveBex with Source "LogoColour.png" gives "DraveBex.Resources.Images.LogoColour.png".
 */
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// An image embedded in the app assembly as "&lt;assembly&gt;.Resources.Images.&lt;Source&gt;",
    /// e.g. {utils:ImageResource LogoColour.png}.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            return FromName(Source);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        internal static ImageSource FromName(string name)
        {
            // Null or empty names give no image instead of a lookup.
            if (string.IsNullOrEmpty(name))
                return null;
            // The assembly is looked up again on every call; when none is found the result is
            // null.
            var assembly = FindAppAssembly();
            return assembly == null ? null : ImageSource.FromResource($"{assembly.GetName().Name}.Resources.Images.{name}", assembly);
        }

        // The app assembly: the one of the running Application, else the first that embeds images.
        private static Assembly FindAppAssembly()
        {
            var app = Application.Current;
            // Only a subclass of Application points to the app assembly; a bare Application does
            // not, so the search falls back to the loaded assemblies.
            if (app != null && app.GetType() != typeof(Application))
                return app.GetType().Assembly;
            // Dynamic assemblies are skipped; the first assembly holding a resource under its own
            // prefix wins, so load order decides among several.
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic
                && a.GetManifestResourceNames().Any(n => n.StartsWith(a.GetName().Name + ".Resources.Images.", StringComparison.Ordinal)));
        }
    }
}
