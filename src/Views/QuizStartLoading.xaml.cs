/*
 * Runs a quiz start check when the page appears. Switching LoadingToggle on raises its Toggled
 * event. With internet access, that handler fetches a token and passes it to
 * CompetitionsData.QuizPack. A true result opens QuizQuestions, while false shows a daily-limit
 * message and a back button. Without access the handler opens InternetAccess. The hardware back
 * button asks whether to quit and kills the process on yes.
 */
using System;
using System.Threading.Tasks;
using TVCompetition.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizStartLoading : ContentPage
    {
        //internet
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        public QuizStartLoading()
        {
            InitializeComponent();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Setting the switch on raises Toggled, which starts the connectivity and quota
                // check in LoadingToggle_Toggled.
                LoadingToggle.IsToggled = true;
            });
        }
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("خروج", "آیا می خواهید از برنامه خارج شوید", "بله", "خیر");
                if (answer)
                {
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            });
            // Returning true cancels the default back navigation, so only the dialog's answer can
            // leave the page.
            return true;
        }
        private async void LoadingToggle_Toggled(object sender, ToggledEventArgs e)
        {
            // Turning the switch off after a refusal raises Toggled too, and must not ask again.
            if (!e.Value)
            {
                return;
            }
            if (IsConnected)
            {
                // The token is fetched anew on every check and handed straight to QuizPack.
                string _token = await GetTokenRegister.GetTokenAsync();
                bool check = await CompetitionsData.QuizPack(_token);
                if (check)
                {
                    await Navigation.PushAsync(new Views.QuizQuestions());
                }
                //بیشتر از سقف مجاز است 24 ساعت تلاش کنید
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Switching off here raises Toggled with false, which the early return
                        // ignores.
                        LoadingToggle.IsToggled = false;
                        lblStartCompetitions.Text = "شما به سقف پاسخ روزانه به سوالات رسیده اید ";
                        lblLimitTime.Text = "بعد از 24 ساعت دوباره تلاش نمایید";
                        BezanLoading.IsVisible = false;
                        btnBack.IsVisible = true;
                        lblLimitTime.IsVisible = true;
                    });
                }
            }
            else
            {
                await Navigation.PushAsync(new Views.InternetAccess());
            }
        }
        private async void BackUserProfile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new Views.UserProfile());
        }
    }
}
