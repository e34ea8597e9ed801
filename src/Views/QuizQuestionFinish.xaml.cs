/*
 * Shows the final quiz score passed in as the page's BindingContext, then saves it to the user's
 * record once connectivity is confirmed. OnAppearing stores the score and sets the loading switch,
 * whose Toggled handler updates the local user, sends it with a token to the server, and saves the
 * reply back to the local database. The Toggled handler relies on OnAppearing having set the score
 * field first. If there is no internet, the user is sent to the InternetAccess page instead. The
 * back button asks for confirmation before ending the app.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.ViewModels;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizQuestionFinish : ContentPage
    {
        /// <summary>
        /// Set in OnAppearing and read later by the Toggled handler, which adds it to the stored
        /// user total.
        /// </summary>
        private int getscore;


        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public QuizQuestionFinish()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (IsConnected)
            {
                // A BindingContext of 7, for example, shows 7 and later adds 7 to the user's
                // Score.
                getscore = Convert.ToInt32(BindingContext);

                lblScore.Text = string.Format("امتیاز مسابقه: {0}", getscore);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The Switch raises Toggled only when its value changes, so this starts the
                    // save only if the switch was off.
                    LoadingFinishToggle.IsToggled = true;
                });
            }
            else
            {
                await Navigation.PushAsync(new InternetAccess());
            }
        }

        #region Back to Login , Register and Forget Password View

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                bool answer = await DisplayAlert("خروج", "آیا می خواهید از برنامه خارج شوید", "بله", "خیر");

                if (answer) System.Diagnostics.Process.GetCurrentProcess().Kill();
            });
            // Returning true stops the default back navigation; only accepting the dialog ends the
            // process.
            return true;
        }

        #endregion

        private async void LoadingFinishToggle_Toggled(object sender, ToggledEventArgs e)
        {
            await Task.Delay(1000);

            if (IsConnected)
            {
                LocalUser LocalUserData = Task.Run(async () => await App.Database.GetLocalUserAsync()).Result;

                LocalUserData.Score += getscore;
                LocalUserData.CountCompetitionActivity += 1;

                string token = Task.Run(async () => await GetTokenRegister.GetTokenAsync()).Result;

                // The server reply overwrites the local LastActivityTime and Rating before the
                // local save.
                QuizFinishUpdate getResult = await CompetitionsData.QuizPackUpdate(LocalUserData, token);
                LocalUserData.LastActivityTime = getResult.TimeAnswer;
                LocalUserData.Rating = getResult.Rating;

                // accessing database
                await App.Database.UpdateLocalUserAsync(LocalUserData);

                await Task.Delay(5000);
                await Navigation.PushAsync(new UserProfile());
            }
            else
            {
                await Navigation.PushAsync(new InternetAccess());
            }
        }


    }
}
