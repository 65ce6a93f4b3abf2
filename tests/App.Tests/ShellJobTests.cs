/*
 * Drives the launched app through its menu, intro, login, sign-up, password reset, user switching
 * and cutter choice, then checks pages, settings and the local cloud service. Each test begins
 * with Start, which logs out every library and leaves an anonymous user at Arrange. Helpers act as
 * a user would: they set list selections and entry texts and send clicks or taps through Main,
 * while Until polls for the page reached. Accounts are created directly on the service with fresh
 * GUID addresses, and dialogs and opened links are read back from UserDialogs.Shown and
 * Browser.Opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using DraveBex.DroidHost;
using DraveBex.Models;
using DraveBex.Settings;
using DraveBex.ViewModels;
using DraveBex.ViewModels.Arrange;
using DraveBex.Views.Arrange;
using DraveBex.Views.BluetoothLE;
using DraveBex.Views.Intro;
using DraveBex.Views.Login;
using ValdaNex;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Browser = Xamarin.Essentials.Browser;
using Lang = DraveBex.Resources.Translator;

namespace App.Tests
{
    // The shell and account jobs, from the start, with the cloud service.
    public class ShellJobTests : AppRun
    {
        private static ISettings settings => ViewModelLocator.Resolve<ISettings>();
        private static ICloud cloud => ViewModelLocator.Resolve<ICloud>();

        // an account on the server only
        private static string Account()
        {
            // The GUID makes each address unique, so repeated runs against the same service don't
            // hit an existing account.
            var email = $"u{Guid.NewGuid():N}@mail.example";
            // Creates the account by handing the request text straight to the service, not through
            // the app; secret1 is the password that SignIn and the tests use later.
            var (status, reply) = Cloud.Service.Handle(new CloudRequest("create_user",
                new CoudRequestMethodParameters { Email = email, Password = "secret1" }.Add("name", "U").Add("news", false)).ToString(), Cloud.Url);
            // Fails here unless the service answered 200 with success true, so a later sign-in
            // failure can't come from an account that was never made.
            Assert.True(status == 200 && (bool)reply["success"]);
            return email;
        }

        // starts anonymous, nobody to sign in by itself, at Arrange
        private static AndroidSystem Start()
        {
            // Cloud is read only for the effect of reading it, before the app launches; the value
            // is discarded.
            _ = Cloud;
            var system = LaunchToArrange();
            // The library list is built through Main, then each Logout task is waited on in turn,
            // so no account stays signed in when the test begins.
            foreach (var library in Main(() => cloud.GetLibraries().Select(cloud.FindLibraryByName).ToList()))
                library.Logout().GetAwaiter().GetResult();
            // The menu view model is re-initialized with true after the user is marked anonymous,
            // so the menu reflects the signed-out state.
            Main(() => { cloud.CurrentUserIsAnonymous = true; ((MenuViewModel)MenuPage.BindingContext).Initialize(true); });
            return system;
        }

        // (these on the main thread)
        private static FlyoutView Flyout => (FlyoutView)((NavigationPage)Application.Current.MainPage).RootPage;

        private static MenuView MenuPage => (MenuView)Flyout.Flyout;

        // taps the menu item as a user does
        private static void Menu(string id) => Main(() =>
        {
            var list = MenuPage.ListView;
            // Selects the item as a tap would; Single throws unless exactly one menu item has the
            // id.
            list.SelectedItem = ((IEnumerable<LibraryMenuItem>)list.ItemsSource).Single(i => i.Id == id);
        });

        private static Page Front => Application.Current.MainPage is NavigationPage nav ? nav.CurrentPage : Application.Current.MainPage;

        /// <summary>
        /// The first label in the menu holds the signed-in user's email; after a switch to the
        /// default profile the tests expect it to be empty.
        /// </summary>
        private static string LoggedUser => MenuPage.Descendants().OfType<Label>().First().Text;

        private static T Named<T>(Element root, string name) where T : Element => Main(() => root.FindByName<T>(name));

        private static void Type(Element root, string name, string text) => Main(() => { root.FindByName<Entry>(name).Text = text; });

        private static void Tap(View view) => Main(() => ((IButtonController)view).SendClicked());

        private static Button ButtonWith(Element root, string text) => Main(() => root.Descendants().OfType<Button>().Single(b => b.Text == text));

        private static T Wait<T>(Func<Page, bool> done = null) where T : Page
        {
            // Polls until the front page is a T and, when done is given, done accepts it; the
            // method then returns Top cast to T.
            Until(() => Front is T page && (done == null || done(page)));
            return (T)Top;
        }

        // signs in from the menu with the login page
        private static void SignIn(string email, string password, bool remember = false)
        {
            var login = OpenLogin();
            Type(login, "Email", email);
            Type(login, "Password", password);
            if (remember)
                Tap(Named<View>(login, "RememberPassword_CheckBox"));
            Tap(Named<Button>(login, "Signin"));
            // Sign-in counts as finished only once the flyout is in front again and the menu shows
            // this email, so the next step starts from a settled menu.
            Until(() => Front is FlyoutView && LoggedUser == email);
        }

        // the login page, from the menu: straight, or through "add another user" when accounts are known
        private static LoginView OpenLogin()
        {
            // The menu item is SignIn while nobody is logged in and SwitchUser after that; either
            // item may lead to the login page or to the switch-user list.
            Menu(Main(() => ((MenuViewModel)MenuPage.BindingContext).LoggedIn) ? "SwitchUser" : "SignIn");
            Until(() => Front is LoginView || Front is SwitchUserView);
            // From the switch-user list, the login page is reached through the add-another-user
            // entry, so callers always get a LoginView.
            return Top is SwitchUserView switchUser ? AddUser(switchUser) : (LoginView)Top;
        }

        private static LoginView AddUser(SwitchUserView page)
        {
            // The entry is found by its translated label text, so this step follows the current
            // language.
            TapUser(page, Lang.GetString("AddAnotherUser"));
            return Wait<LoginView>();
        }

        /// <summary>
        /// Single requires exactly one TapGestureRecognizer on the frame; SendTapped passes the
        /// frame itself as the sender.
        /// </summary>
        private static void TapFrame(Frame frame) => frame.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(frame);

        /// <summary>
        /// The first frame containing a label with the given text is tapped; account rows and the
        /// add-another-user entry are told apart this way.
        /// </summary>
        private static void TapUser(SwitchUserView page, string name) => Main(() =>
            TapFrame(page.Descendants().OfType<Frame>().First(f => f.Descendants().OfType<Label>().Any(l => l.Text == name))));

        [Fact]
        public void IntroConsentAcceptedAndRememberedOverviewToTheEnd()
        {
            Start();
            // With both font settings off, the next launch must show the intro's font consent
            // prompt.
            Main(() => { settings.RememberFontsConsent = false; settings.UseGoogleFonts = false; });

            Launch();
            var intro = Wait<IntroView>();
            // Remember is ticked before Accept, so both UseGoogleFonts and RememberFontsConsent
            // must end up true.
            Tap(Named<View>(intro, "Remember"));
            Tap(Main(() => intro.Descendants().OfType<Button>().Single(b => b.ClassId == "Accept")));
            Assert.True(Main(() => settings.UseGoogleFonts && settings.RememberFontsConsent));

            Tap(Named<Button>(intro, "Next"));
            var over = Wait<OverView>();
            var next = ButtonWith(over, Lang.GetString("Next"));
            // Five Next taps walk through the overview; the button's text must then read Continue,
            // and a sixth tap leaves for the flyout.
            for (var i = 0; i < 5; i++)
                Tap(next);
            Assert.Equal(Lang.GetString("Continue"), Main(() => next.Text));
            Tap(next);
            Wait<FlyoutView>();

            Launch();
            var again = Wait<IntroView>();
            // At the next launch the consent overlay, found as the grid with this background
            // color, must stay hidden now that the answer is remembered.
            Assert.False(Main(() => again.Descendants().OfType<Grid>().Single(g => g.BackgroundColor == Color.FromHex("#DD000000")).IsVisible));
        }

        [Fact]
        public void MenuShowsVersionAndRunsItsCommands()
        {
            Start();
            Assert.Contains(Main(() => MenuPage.Descendants().OfType<Label>().Select(l => l.Text).ToList()), t => t == "1.0.0");

            Menu("SignIn");
            Until(() => Front is LoginView || Front is SwitchUserView);
            // The login or switch-user page is popped, so the next menu item starts from the
            // flyout.
            Main(() => Application.Current.MainPage.Navigation.PopAsync());
            Menu("ReplayOverview");
            Tap(ButtonWith(Wait<OverView>(), Lang.GetString("Skip")));
            Wait<FlyoutView>();
            Menu("TermsOfUse");
            Assert.Equal(Lang.GetString("TermsTitle"), Wait<HtmlView>().Title);
            Main(() => Application.Current.MainPage.Navigation.PopAsync());
            Menu("BluetoothSettings");
            Wait<BluetoothLEView>();
            Main(() => Application.Current.MainPage.Navigation.PopAsync());

            // Non-default values are set first so that ResetDefaults has something to undo: the
            // mat size goes back to null, consent turns off and the known device list becomes
            // empty.
            Main(() => { settings.MatSize = "matType_Cameo24x24"; settings.RememberFontsConsent = true; settings.KnownBTDevices = new List<string> { "x" }; });
            Menu("ResetDefaults");
            Assert.True(Main(() => settings.MatSize == null && !settings.RememberFontsConsent && settings.KnownBTDevices.Count == 0));

            // A fonts directory is created in the cache so that ResetCache can be seen removing
            // it; the wait also requires ClearingCache to be the last dialog shown.
            var fonts = Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "fonts");
            Directory.CreateDirectory(fonts);
            Menu("ResetCache");
            Until(() => !Directory.Exists(fonts) && UserDialogs.Shown.Last() == Lang.GetString("ClearingCache"));

            // Help and SDSOutApp each open one browser page, so the count grows by two and the
            // first new entry is the help link.
            var opened = Browser.Opened.Count;
            Menu("Help");
            Menu("SDSOutApp");
            Until(() => Browser.Opened.Count == opened + 2);
            Assert.Contains("help", Browser.Opened[opened].ToString());
            Menu("Rate");
            // After Rate, the menu must have no SendFeedback item.
            Assert.DoesNotContain(Main(() => MenuPage.ListView.ItemsSource.Cast<LibraryMenuItem>()), i => i.Id == "SendFeedback");
        }

        [Fact]
        public void CutterChosenInPopupAndInChooseViewIsKeptAndTheMatResets()
        {
            // No cutter chosen yet: at the next start Arrange asks for one when it first appears.
            Start();
            // Clearing MachineType makes the launch ask for a cutter; the mat size set here must
            // then be replaced by the chosen cutter's mat.
            Main(() => { settings.MachineType = null; settings.MatSize = "matType_Cameo24x24"; });
            // Popups already open are counted first, so the wait detects only the new one.
            var opened = Main(() => Xamarin.CommunityToolkit.Extensions.NavigationExtensions.OpenPopups.Count);
            LaunchToArrange();
            Until(() => Xamarin.CommunityToolkit.Extensions.NavigationExtensions.OpenPopups.Count > opened);
            var job = ViewModelLocator.Resolve<DraveBex.Cutting.ICutJobManager>().ActiveCutJob;
            var popup = Main(() => (ChoosePopupView)Xamarin.CommunityToolkit.Extensions.NavigationExtensions.OpenPopups.Last());
            Main(() =>
            {
                var list = popup.FindByName<CollectionView>("chooseList");
                // The Portrait that differs from the job's current cutter is chosen, so the
                // selection is a real change; for example, a current cutter-portrait3 leads to
                // cutter-portrait4.
                var id = job.GetCutter.CutterSpecID == "cutter-portrait3" ? "cutter-portrait4" : "cutter-portrait3";
                list.SelectedItem = list.ItemsSource.Cast<DraveBex.Cutting.CutterSpec>().Single(c => c.CutterSpecID == id);
            });
            var chosen = Main(() => settings.MachineType);
            Assert.StartsWith("cutter-portrait", chosen);
            // Each Portrait brings its own mat: cutter-portrait3 expects matType_Portrait and
            // cutter-portrait4 expects matType_Portrait4.
            Assert.Equal(chosen == "cutter-portrait3" ? "matType_Portrait" : "matType_Portrait4", Main(() => settings.MatSize));
            // Choosing a cutter must also close the popup.
            Assert.DoesNotContain(popup, Main(() => Xamarin.CommunityToolkit.Extensions.NavigationExtensions.OpenPopups));

            // The change-machine button on the front page, found by its StyleId, opens the full
            // ChooseView.
            Tap(Main(() => Front.Descendants().OfType<ImageButton>().Single(b => b.StyleId == "ChangeMachineButton")));
            var choose = Wait<ChooseView>();
            Main(() => { var list = choose.FindByName<CollectionView>("chooseList"); list.SelectedItem = list.ItemsSource.Cast<DraveBex.Cutting.CutterSpec>().Single(c => c.CutterSpecID == "cutter-cameo4"); });
            // Choosing cutter-cameo4 from the list must clear the saved mat size and leave the job
            // on the matType_Cameo12x12 mat.
            Assert.True(Main(() => settings.MachineType == "cutter-cameo4" && settings.MatSize == null && job.CuttingMat.Name == "matType_Cameo12x12"));
            Tap(Named<Button>(choose, "Continue"));
            Wait<FlyoutView>();
        }

        [Fact]
        public void SignInWithRememberedPasswordSignsInAtTheNextStartThenSignOut()
        {
            Start();
            var email = Account();
            SignIn(email, "secret1", remember: true);

            // the next start: a new process begins signed out; the splash shows while it signs in
            Main(() => cloud.CurrentUserIsAnonymous = true);
            // The new start skips the intro; the remembered credentials must then sign the same
            // account in, with a SplashView shown along the way.
            var system = Launch();
            Tap(Named<Button>(Wait<IntroView>(), "Skip"));
            Until(() => Front is FlyoutView && LoggedUser == email);
            Assert.Contains(system.Shown, p => p is SplashView);

            Menu("SwitchUser");
            // Choosing the default profile signs out: the menu shows no email, and the account's
            // library is neither logged in nor auto-logged-in.
            TapUser(Wait<SwitchUserView>(), Lang.GetString("DefaultProfileLibrary"));
            Until(() => Front is FlyoutView && LoggedUser == "");
            Assert.False(Main(() => cloud.FindLibraryByName(email).IsUserLoggedIn || cloud.FindLibraryByName(email).IsAutoLoggedIn));
        }

        [Fact]
        public void SignUpCreatesTheAccountAndSignsIn()
        {
            Start();
            var email = $"new{Guid.NewGuid():N}@mail.example";
            var signUp = OpenSignUp();
            Type(signUp, "Password", "secret1");
            // A mismatched confirmation must make the validator label visible with the match
            // message, before any other field is filled.
            Type(signUp, "ConfirmPassword", "secret2");
            var mismatch = Named<Label>(signUp, "ConfirmPasswordValidatorError");
            Assert.True(Main(() => mismatch.IsVisible && mismatch.Text == Lang.GetString("ValidationErrorConfirmPasswordMatch")));
            // FillSignUp sets both passwords to secret1, which must hide the mismatch label.
            FillSignUp(signUp, email, agree: true);
            Assert.False(Main(() => mismatch.IsVisible));
            Tap(Named<Button>(signUp, "SignUpButton"));
            Until(() => Front is FlyoutView && LoggedUser == email);
            // Confirms that the account exists by authenticating directly with the service using
            // the same password; Item1 is the status code.
            Assert.Equal(200, Cloud.Service.Handle(new CloudRequest("authenticate_user", new CoudRequestMethodParameters { Email = email, Password = "secret1" }, false).ToString(), Cloud.Url).Item1);
        }

        [Fact]
        public void LoginAndSignUpComeBackWithWhatWasTypedAndStillSignUp()
        {
            var system = Start();
            var login = OpenLogin();
            Type(login, "Email", "typed@mail.example");
            Tap(ButtonWith(login, Lang.GetString("SignUp")));
            var email = $"new{Guid.NewGuid():N}@mail.example";
            FillSignUp(Wait<SignUpView>(), email, agree: true);
            var state = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "appstate.json");
            // Pausing the app is expected to write appstate.json, and the wait is for that file to
            // appear.
            system.Pause();
            Until(() => File.Exists(state));

            Launch();
            // The state file is deleted after the relaunch, so it is not restored again at a later
            // start.
            File.Delete(state);
            var signUp = Wait<SignUpView>();
            // The login page must still sit under the sign-up page in the navigation stack and
            // keep the email that was typed.
            Assert.Equal("typed@mail.example", Main(() => Application.Current.MainPage.Navigation.NavigationStack.OfType<LoginView>().Single().FindByName<Entry>("Email").Text));
            var entries = Main(() => signUp.Descendants().OfType<Entry>().ToList());
            Assert.Equal(email, Main(() => entries.Single(e => e.Keyboard == Keyboard.Email).Text));
            Assert.Equal("New User", Main(() => entries.First(e => e.Placeholder == null).Text));
            // Passwords are not restored: the field comes back empty or null and has to be typed
            // again before signing up.
            Assert.Empty(Main(() => signUp.FindByName<Entry>("Password").Text ?? ""));
            Type(signUp, "Password", "secret1");
            Type(signUp, "ConfirmPassword", "secret1");
            Tap(Named<Button>(signUp, "SignUpButton"));
            Until(() => Front is FlyoutView && LoggedUser == email);
        }

        private static SignUpView OpenSignUp()
        {
            Tap(ButtonWith(OpenLogin(), Lang.GetString("SignUp")));
            return Wait<SignUpView>();
        }

        private static void FillSignUp(SignUpView page, string email, bool agree) => Main(() =>
        {
            // The email entry is the one with the email keyboard and the name entry is the first
            // one without a placeholder; the name is always New User.
            var entries = page.Descendants().OfType<Entry>().ToList();
            entries.Single(e => e.Keyboard == Keyboard.Email).Text = email;
            entries.First(e => e.Placeholder == null).Text = "New User";
            page.FindByName<Entry>("Password").Text = "secret1";
            page.FindByName<Entry>("ConfirmPassword").Text = "secret1";
            // With agree, each custom CheckBox on the page gets one click; with agree false, the
            // boxes are left as they are.
            if (agree)
                foreach (var box in page.Descendants().OfType<DraveBex.Views.Controls.CheckBox>())
                    ((IButtonController)box).SendClicked();
        });

        [Fact]
        public void ForgotPasswordSendsTheResetMail()
        {
            Start();
            var email = Account();
            var forgot = OpenForgotPassword();
            var send = Named<Button>(forgot, "SendButton");
            // The malformed address nobody@mail must keep Send disabled, and the registered
            // address must enable it.
            Type(forgot, "Email", "nobody@mail");
            Assert.False(Main(() => send.IsEnabled));
            Type(forgot, "Email", email);
            Assert.True(Main(() => send.IsEnabled));
            Tap(send);
            Until(() => Front is LoginView);
            Assert.Equal(Lang.GetString("ForgotPasswordCompleted"), UserDialogs.Shown.Last());
            using var http = new HttpClient();
            // The service's admin outbox page must list a mail addressed to the account.
            Assert.Contains("To: " + email, http.GetStringAsync(Cloud.Url + "/admin/outbox").Result);
        }

        private static ForgotPasswordView OpenForgotPassword()
        {
            var login = OpenLogin();
            // The forgot-password button is triggered with SendPressed, not SendClicked.
            Main(() => ((IButtonController)login.FindByName<Button>("ForgotPassword")).SendPressed());
            return Wait<ForgotPasswordView>();
        }

        [Fact]
        public void SwitchUserSignsInTheChosenAccountAddAndRemoveAccounts()
        {
            Start();
            string a = Account(), b = Account();
            // b signs in before a, so a is the current user and b has to be picked from the
            // switch-user list.
            SignIn(b, "secret1");
            SignIn(a, "secret1");

            Menu("SwitchUser");
            TapUser(Wait<SwitchUserView>(), b);
            Until(() => Front is FlyoutView && LoggedUser == b);
            Assert.Equal(b, Main(() => cloud.CurrentLibrary.Email));

            // ConfirmAnswer and ActionSheetChoice answer the dialogs in advance: the account's
            // action sheet picks RemoveAccount and the confirmation is accepted.
            UserDialogs.ConfirmAnswer = true;
            Menu("SwitchUser");
            var page = Wait<SwitchUserView>();
            Dialogs.ActionSheetChoice = Lang.GetString("RemoveAccount");
            // The image button on the account's row carries the account email as its ClassId.
            Tap(Main(() => page.Descendants().OfType<ImageButton>().Single(i => i.ClassId == a)));
            Until(() => !cloud.GetLibraries().Contains(a) && !page.Descendants().OfType<Label>().Any(l => l.Text == a));
            // ActionSheetChoice is reset so that later action sheets are not answered with this
            // choice.
            Dialogs.ActionSheetChoice = null;
        }

        [Fact]
        public void TermsAndPrivacyShowTheirTextsAndLinksOpen()
        {
            Start();
            Menu("TermsOfUse");
            var terms = Wait<HtmlView>();
            var web = Main(() => terms.Descendants().OfType<WebView>().Single());
            // The terms page must show the translated TermsHtml as an HTML source.
            Assert.Equal(Lang.GetString("TermsHtml"), Main(() => ((HtmlWebViewSource)web.Source).Html));

            // Navigation to an outside https address must reach Browser.Opened.
            Main(() => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, "https://www.example.com/terms")));
            Until(() => Browser.Opened.LastOrDefault()?.ToString() == "https://www.example.com/terms");
            // A localhost privacy link must open a second HtmlView in the app, with the privacy
            // title and text.
            Main(() => ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, "http://localhost/privacy")));
            // done rejects the terms page, so the wait ends only on the new privacy page.
            var privacy = Wait<HtmlView>(p => p != terms);
            Assert.Equal(Lang.GetString("PrivacyPolicyTitle"), privacy.Title);
            Assert.Equal(Lang.GetString("PrivacyPolicyHtml"), Main(() => ((HtmlWebViewSource)privacy.Descendants().OfType<WebView>().Single().Source).Html));
        }

        /// <summary>
        /// Polls the front page's labels for this exact text; error messages shown on the page are
        /// checked this way, and dialogs through UserDialogs.Shown.
        /// </summary>
        private static void UntilShown(string text) => Until(() => Front.Descendants().OfType<Label>().Any(l => l.Text == text));

        [Fact]
        public void FontConsentDeclinedWithoutRememberIsAskedAgain()
        {
            Start();
            Main(() => { settings.RememberFontsConsent = false; settings.UseGoogleFonts = true; });
            // Two launches in a row: declining without Remember must bring the prompt back each
            // time.
            foreach (var _ in new[] { 1, 2 })
            {
                Launch();
                var intro = Wait<IntroView>();
                var consent = Main(() => intro.Descendants().OfType<Grid>().Single(g => g.BackgroundColor == Color.FromHex("#DD000000")));
                Assert.True(Main(() => consent.IsVisible));
                Tap(Main(() => intro.Descendants().OfType<Button>().Single(b => b.ClassId == "Decline")));
                // After Decline, the overlay hides and both font settings must be false.
                Assert.False(Main(() => consent.IsVisible || settings.UseGoogleFonts || settings.RememberFontsConsent));
            }
        }

        [Fact]
        public void SignInRefusesAnEmptyFieldAndAWrongPassword()
        {
            Start();
            var email = Account();
            var login = OpenLogin();
            Type(login, "Email", email);
            // Completing the password field while it is empty must leave Signin disabled.
            Main(() => ((IEntryController)login.FindByName<Entry>("Password")).SendCompleted());
            Assert.False(Main(() => login.FindByName<Button>("Signin").IsEnabled));

            Type(login, "Password", "wrong");
            Tap(Named<Button>(login, "Signin"));
            // A wrong password must show CloudAuthError on the page, keep the login page on top
            // and leave the user anonymous.
            UntilShown(Lang.GetString("CloudAuthError"));
            Assert.Same(login, Top);
            Assert.True(Main(() => cloud.CurrentUserIsAnonymous));
        }

        [Fact]
        public void SignUpRefusesUntickedAgreementsAndARegisteredAddress()
        {
            Start();
            var signUp = OpenSignUp();
            // With the agreements unticked, sign-up must be refused with the ValidationErrorTerms
            // dialog.
            FillSignUp(signUp, Account(), agree: false);
            Tap(Named<Button>(signUp, "SignUpButton"));
            Until(() => UserDialogs.Shown.Last() == Lang.GetString("ValidationErrorTerms"));

            // Account creates an address that is already on the server, so the service must report
            // it as registered.
            FillSignUp(signUp, Account(), agree: true);
            Tap(Named<Button>(signUp, "SignUpButton"));
            UntilShown(Lang.GetString("CloudAlreadyRegistered"));
            Assert.Same(signUp, Top);
        }

        [Fact]
        public void ForgotPasswordRefusesAnUnknownAddress()
        {
            Start();
            // A fresh GUID address that no account has.
            var email = $"nobody{Guid.NewGuid():N}@mail.example";
            var forgot = OpenForgotPassword();
            Type(forgot, "Email", email);
            Tap(Named<Button>(forgot, "SendButton"));
            Until(() => UserDialogs.Shown.Last() == Lang.GetString("CloudAccountNotFound"));
            Assert.Same(forgot, Top);
            // No mail in the outbox may mention this address.
            Assert.DoesNotContain(Cloud.Service.Outbox, m => m.Contains(email));
        }
    }
}
