using System.Threading.Tasks;

namespace BRADETO.XamarinFormsUtils.AppState
{
    /// <summary>
    /// Keeps the app's pages and view-model state over the death of its process.
    /// </summary>
    public interface IAppStatePersistence
    {
        /// <summary>Stores the pages of Application.Current.MainPage and the bags of their persistent view models.</summary>
        Task Save();

        /// <summary>Rebuilds the stored pages as the main page; false when nothing was stored or it could not be rebuilt.</summary>
        Task<bool> RestoreAsync();

        /// <summary>Forgets the stored state.</summary>
        void Reset();
    }
}
