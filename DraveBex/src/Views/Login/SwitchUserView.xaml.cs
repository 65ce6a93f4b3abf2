/*
 * Shows a popup menu for a tapped icon on the user-switching page and, once an action is picked,
 * has the bound view model remove library data for the email held in the icon's ClassId. A
 * nonempty email offers account removal behind a confirmation dialog; an empty one offers clearing
 * data with no prompt. The email is stored in a field between the click and the menu callback.
 */
using DraveBex.ViewModels.Login;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections;
using System.Collections.Generic;
using Acr.UserDialogs;
using BRADETO.XamarinFormsUtils.Forks.Xam.Plugin;

namespace DraveBex.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchUserView : ContentPage
    {
        static string removeAccountMenuItem = DraveBex.Resources.Lang.RemoveAccount;
        static string clearDataMenuItem = DraveBex.Resources.Lang.ClearData;
        /// <summary>
        /// Shared by all page instances; the selection handler compares the picked string against
        /// these same values.
        /// </summary>
        static IList popUpItems = new List<string>() { removeAccountMenuItem };
        static IList popUpItems2 = new List<string>() { clearDataMenuItem };
        string moreIconEmail;

        public SwitchUserView()
        {
            InitializeComponent();
        }

        void MoreIcon_Clicked(object sender, EventArgs e)
        {
            View more_icon = (View)sender;
            moreIconEmail = more_icon.ClassId;
            var popup = new PopupMenu {
                ItemsSource = moreIconEmail.Length > 0 ? popUpItems : popUpItems2 //ここを変えるとリスト内容変化
            };

            popup.OnItemSelected += OnmenuItemSelectedAsync;
            popup.ShowPopup(more_icon);
        }

        async void OnmenuItemSelectedAsync(string item)
        {
            if (item == removeAccountMenuItem
                || item == clearDataMenuItem) {
                //ユーザーにリソースの削除を要求する
                bool approved;
                if (item == removeAccountMenuItem) {
                    approved = await UserDialogs.Instance.ConfirmAsync(string.Format(DraveBex.Resources.Lang.RemoveAccountPrompt, moreIconEmail), DraveBex.Resources.Lang.RemoveAccountPromptTitle, DraveBex.Resources.Lang.Remove);
                } else {
                    // Clearing data needs no confirmation.
                    approved = true;
                }
                if (approved) {
                    // A maximum duration keeps the toast visible until the using block disposes it
                    // after removal finishes.
                    ToastConfig toast_config = new ToastConfig(DraveBex.Resources.Lang.RemovingAccount)
                    {
                        Duration = TimeSpan.MaxValue
                    };
                    using (UserDialogs.Instance.Toast(toast_config)) {
                        // The BindingContext must be a SwitchUserViewModel, or this cast throws.
                        await ((SwitchUserViewModel)this.BindingContext).RemoveLibraryDataAsync(moreIconEmail);
                    }
                }
            }
        }
    }
}
