/*
 * The contract for moving between pages. Callers name the target by its ViewModelBase subclass and
 * may pass one parameter. Login, auto-login, going back (one step or to a given view model) and
 * the start hook belong to the same contract.
 */
using System.Threading.Tasks;

using DraveBex.ViewModels;

namespace DraveBex.Navigation
{
    /// <summary>
    /// Page navigation by view model type (NavigationService, MasterDetailNavigationService).
    /// </summary>
    public interface INavigationService
    {
        ViewModelBase CurrentPageViewModel { get; }
        ViewModelBase FlyoutPageViewModel { get; }

        Task NavigateToAsync<TViewModel>() where TViewModel : ViewModelBase;
        /// <summary>
        /// When setMainPage is false, which is the default, the page is not made the main page.
        /// </summary>
        Task NavigateToAsync<TViewModel>(object parameter, bool setMainPage = false) where TViewModel : ViewModelBase;
        Task NavigateToLoginAsync(bool cloudLoginRequired = false);
        Task TryAutoLogin(string email = null, bool startup = true);
        Task GoBackAsync();
        Task GoBackToAsync<TViewModel>();
        void OnStart();
    }
}
