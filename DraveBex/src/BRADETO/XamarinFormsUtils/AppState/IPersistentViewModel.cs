using System.Collections.Generic;
using System.Threading.Tasks;

namespace BRADETO.XamarinFormsUtils.AppState
{
    /// <summary>
    /// A view model whose state is kept by IAppStatePersistence: a page's binding context, or the value of a
    /// view's bindable property of this type.
    /// </summary>
    public interface IPersistentViewModel
    {
        Task Save(IDictionary<string, string> bag);

        Task RestoreAsync(IDictionary<string, string> bag);
    }
}
