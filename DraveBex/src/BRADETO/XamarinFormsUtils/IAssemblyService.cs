/*
 * Gives callers an assembly and a native assembly through two getters.
 */
using System.Reflection;

namespace BRADETO.XamarinFormsUtils
{
    public interface IAssemblyService
    {
        Assembly GetAssembly();
        Assembly GetNativeAssembly();
    }
}
