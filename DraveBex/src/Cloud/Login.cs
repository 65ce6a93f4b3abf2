/*
 * Signs a user into a cloud library and syncs it, returning whether it worked and leaving a
 * localized message in ErrorMessage on failure. The email overload looks the library up by name
 * and sets its password first; the parameterless one uses the current library. The splash screen's
 * signing-in flag is raised for the attempt and lowered afterwards, tolerating a disposed view
 * model. Logout shows a toast while the current library signs out.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using ValdaNex;
using DraveBex.Resources;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Intro;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace DraveBex.Cloud
{
    public class Login
    {
		public string ErrorMessage { get; set; }
		private ICloud cloud;

		public ICloud Cloud
		{
			get => cloud;
			set
			{
				cloud = value;
			}
		}

		public ICloudLibrary Library { get; private set; }

        public Login(ICloud cloud)
        {
			Cloud = cloud;
		}

		internal async Task<bool> LoginAsync(string email, string password, bool allowOfflineMode)
		{
			var lib = Cloud.FindLibraryByName(email);

			await lib.Initialization;

            lib.Password = password;

			return await LoginAsync(lib, allowOfflineMode);
		}

		internal async Task<bool> LoginAsync(bool allowOfflineMode)
		{
			return await LoginAsync(cloud.CurrentLibrary, allowOfflineMode);
		}

		internal async Task<bool> LoginAsync(ICloudLibrary lib, bool allowOfflineMode, bool allowSyncError = false)
		{
			// Library is recorded before the attempt, so it is set even when login fails.
			Library = lib;
			bool success = false;

			SplashViewModel splashViewModel = ViewModelLocator.Resolve<SplashViewModel>();
			
            try
            {
				splashViewModel.SigningIn = true;
            }
			catch(ObjectDisposedException)
            {
				splashViewModel = null;
            }
			try
            {
				ErrorMessage = "";
				success = await lib.Login();
                if (!success)
                {
					ErrorMessage = Lang.CloudAuthError;
					return false;
				}

				// success stays false during the sync so that only a catch clause can turn a
				// failed sync into success.
				success = false;
				await lib.Sync(false);
				success = true;
			}
			catch (CloudLibraryException cex)
            {
				// Evaluates as (connection failed and offline allowed) or sync errors allowed;
				// either way the user counts as signed in without a completed sync.
				if (cex.Cause == CloudLibraryException.ErrorCause.ConnectionFailed & allowOfflineMode | allowSyncError)
				{
					success = true;
				}
				else
				{
					ErrorMessage = DraveBex.Localization.CloudExceptions.Translate(cex);
					return false;
				}
			}
			catch (CloudLibrarySyncException cex)
            {
				if (cex.Cause == CloudLibrarySyncException.SyncErrorCause.NetworkUnavailable | allowSyncError)
                {
					success = true;
                }
				else
				{
					ErrorMessage = DraveBex.Localization.CloudExceptions.Translate(cex);
					return false;
				}
            }
            catch (Exception ex)
            {
				// Unexpected errors are tracked and fail with ErrorMessage left empty.
				Crashes.TrackError(ex, new Dictionary<string, string>() { { "Library", "LoginError" } });
				return false;
			}
			finally
			{
                try
                {
					if(splashViewModel != null)
						splashViewModel.SigningIn = false;
                }
				catch(ObjectDisposedException)
                {
					// singleton may have been disposed
                }
			}

			if (success) {
				cloud.CurrentUserIsAnonymous = false;
			}
			return success;
		}

		internal async Task<bool> LogoutAsync()
		{
			if (cloud.CurrentLibrary.IsUserLoggedIn)
			{
				ToastConfig config = new ToastConfig(Lang.SigningOut)
				{
					Duration = TimeSpan.MaxValue,
				};

				// The toast has unlimited duration and is disposed once Logout completes.
				using (UserDialogs.Instance.Toast(config))
				{
					await cloud.CurrentLibrary.Logout();
				}
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
