/*
 * Gives reflection access to the assembly that holds this service's own code.
 */
using System.Reflection;

namespace BRADETO.XamarinFormsUtils
{
    public class AssemblyService : IAssemblyService
    {
        public Assembly GetAssembly()
        {
            return typeof(AssemblyService).GetTypeInfo().Assembly;
        }
        public Assembly GetNativeAssembly()
        {
            // Resolves to the assembly containing this currently executing method.
            return Assembly.GetExecutingAssembly();
        }
    }
}
