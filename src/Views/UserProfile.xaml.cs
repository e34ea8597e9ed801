/*
 * A Xamarin.Forms profile page that, each time it appears, clears stored quiz packs and fills its
 * labels from the local user record, showing a placeholder name when none exists. Two buttons push
 * the competition pages onto the navigation stack, and the back button asks before ending the
 * process.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfile : ContentPage
    {


       /// <summary>
       /// True only for full internet access; limited or local-only access counts as offline.
       /// </summary>
       public bool IsConnected{
             get{
                 return Connectivity.NetworkAccess == NetworkAccess.Internet;
             }
         }

        public UserProfile() 
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.Database.DeleteAllQuizPack();

            var t = Task.Run(async () => {
                return await App.Database.GetLocalUserAsync();
            });

            // Result waits synchronously for the lookup, so the labels are filled before
            // OnAppearing returns.
            var user = t.Result;

            if (user != null)
            {
                UserName.Text = user.UserName;
                lblScore.Text = user.Score.ToString();
                lblActiveCount.Text = user.CountCompetitionActivity.ToString();

                // When the stored time is null or empty, the label keeps its previous text.
                if (!String.IsNullOrEmpty(user.LastActivityTime))
                {
                    lblLastActiveTime.Text = user.LastActivityTime;
                }
            }
            else
            {
                UserName.Text = "نام کاربری";
            }
         
        }

        private async void StartCompetitions_Clicked(object sender, EventArgs e)
        {
         
            await Navigation.PushAsync(new QuizStartLoading());
     
        }
     
        private async void StartTVAPPCompetitions_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CheckTVCompStart());
        }

        /// <summary>
        /// Returning true at once stops the default back navigation; the dialog runs later on the
        /// main thread, and answering yes kills the process.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            
            Device.BeginInvokeOnMainThread(async () => {
                var answer = await DisplayAlert("خروج", "آیا می خواهید از برنامه خارج شوید", "بله", "خیر");
                if (answer) System.Diagnostics.Process.GetCurrentProcess().Kill();
            });

            return true;
        }
    }
}
