/*
 * Shows the live competition screen: one followed contestant and five others, a polling loop, and
 * answer buttons that change the locally stored user's score. On each appearance the page reads
 * the playing state from the local database. It puts the follower in slot one and the remaining
 * users in slots two to six, then awaits ServiceLoop while the _isTimerStart flag stays set.
 * Leaving through the change-follower button or the exit dialog clears that flag. Each answer
 * handler compares its choice with the static _ApiAnswer, updates the local user's score, stores
 * the question id as answered, and fades from the question panel to the logo and answer panels.
 * Every failure is reported to App Center Crashes with a key naming the handler.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TouchEffect;
using TVCompetition.Models;
using TVCompetition.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionsPlaying : ContentPage
    {
        /// <summary>
        /// Only full internet access counts as connected; any other NetworkAccess value, such as
        /// local-only or constrained access, sends OnAppearing to the offline page.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        bool _isTimerStart = true;
        bool _isTimerRunning;
        int _TrueAnswer;
        /// <summary>
        /// This is static, so a received answer outlives this page instance.
        /// </summary>
        public static ApiSendUserAnswer _ApiAnswer;
        bool _IsTimerStartPercent = true;
        public CompetitionsPlaying()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Runs as async void, so an exception that escaped the try would not reach the caller; the
        /// try/catch around the whole online path keeps every failure inside Crashes reporting.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set again on every appearance, because the change-follower handler
            // clears it when leaving the page.
            _isTimerStart = true;
            // The button label is reset on each appearance, since the page instance can be shown
            // again after navigation.
            btnChangeFollower.Text = "تغییر دنبال کننده";
            if (IsConnected)
            {
                try
                {
                    PlayingTVAppViewModel TVAppLocal = App.Database.GetPlayingTVAppViewModel();
                    // The local database is read once more when CompetitionConfiguration is
                    // missing. If it is still missing, the follower lookup below throws and the
                    // catch reports it, rather than the page holding the main thread.
                    if (TVAppLocal.CompetitionConfiguration == null)
                    {
                        TVAppLocal = App.Database.GetPlayingTVAppViewModel();
                    }
                    CompetitionConfiguration CompetitionConfigurationLocal = TVAppLocal.CompetitionConfiguration;
                    List<CompetitionUser> CompetitionUsersListLocal = TVAppLocal.CompetitionUsersList;
                    // The follower is matched by CompetitionUserId; if no user matches,
                    // UserFollower is null and the next line throws, which the catch below
                    // reports to Crashes.
                    CompetitionUser UserFollower = CompetitionUsersListLocal.Where(i => i.CompetitionUserId == CompetitionConfigurationLocal.FollowerId).FirstOrDefault();
                    // The remaining list drops every user whose id equals the follower id, so the
                    // follower never appears twice; the users left keep their database order for
                    // slots two to six.
                    CompetitionUsersListLocal = CompetitionUsersListLocal.Where(i => i.CompetitionUserId != CompetitionConfigurationLocal.FollowerId).ToList();
                    //user 1
                    ImgComp1.Source = new UriImageSource { Uri = new Uri(UserFollower.ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
                    lblComp1.Text = UserFollower.FullName;
                    // Each touch target carries the contestant's CompetitionUserId as its command
                    // parameter, so a tap hands that id to whatever command the view binds.
                    Touch1.CommandParameter = UserFollower.CompetitionUserId;



                    //user 2
                    ImgComp2.Source = new UriImageSource { Uri = new Uri(CompetitionUsersListLocal[0].ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
                    lblComp2.Text = CompetitionUsersListLocal[0].FullName;
                    Touch2.CommandParameter = CompetitionUsersListLocal[0].CompetitionUserId;

                    //user 3
                    ImgComp3.Source = new UriImageSource { Uri = new Uri(CompetitionUsersListLocal[1].ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
                    lblComp3.Text = CompetitionUsersListLocal[1].FullName;
                    Touch3.CommandParameter = CompetitionUsersListLocal[1].CompetitionUserId;

                    //user 4
                    ImgComp4.Source = new UriImageSource { Uri = new Uri(CompetitionUsersListLocal[2].ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
                    lblComp4.Text = CompetitionUsersListLocal[2].FullName;
                    Touch4.CommandParameter = CompetitionUsersListLocal[2].CompetitionUserId;

                    //user 5
                    ImgComp5.Source = new UriImageSource { Uri = new Uri(CompetitionUsersListLocal[3].ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
                    lblComp5.Text = CompetitionUsersListLocal[3].FullName;
                    Touch5.CommandParameter = CompetitionUsersListLocal[3].CompetitionUserId;

                    //user 6
                    ImgComp6.Source = new UriImageSource { Uri = new Uri(CompetitionUsersListLocal[4].ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };
                    lblComp6.Text = CompetitionUsersListLocal[4].FullName;
                    Touch6.CommandParameter = CompetitionUsersListLocal[4].CompetitionUserId;
                    // ServiceLoop is awaited last, so it starts only after all six slots are
                    // filled.
                    await ServiceLoop();
                }
                catch (Exception ex)
                {
                    // The property key names the failing method so crash reports from the
                    // different handlers in this page can be told apart.
                    Dictionary<string, string> diag_dict = new Dictionary<string, string>
                    {
                        { "CompetitionsPlaying.OnAppearing", "NotBackRequest" },
                    };
                    Crashes.TrackError(ex, diag_dict);
                }
            }
            else
            {
                // When offline, the page pushes InternetAccess and does not read the database or
                // start the loop.
                await Navigation.PushAsync(new InternetAccess());
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back press, so the page is never popped this way;
        /// the dialog runs later on the main thread, and answering no leaves the page as it was.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("خروج", "آیا می خواهید از برنامه خارج شوید", "بله", "خیر");
                if (answer)
                {
                    // The flag is cleared so the polling loop stops before the process ends.
                    _isTimerStart = false;
                    // Confirming exit kills the whole process, not just this page.
                    Process.GetCurrentProcess().Kill();

                }
            });
            return true;
        }

        /// <summary>
        /// Clearing _isTimerStart before the push lets the polling loop see the flag and stop while
        /// the follower list page is in front.
        /// </summary>
        async void ChangeFollower(object sender, EventArgs e)
        {
            // The button is enabled again only on failure. After a successful push it stays
            // disabled.
            btnChangeFollower.IsEnabled = false;
            try
            {
                _isTimerStart = false;
                await Navigation.PushAsync(new Competitions());

            }
            catch (Exception ex)
            {
                Dictionary<string, string> diag_dict = new Dictionary<string, string>
                    {
                        { "CompetitionsPlaying.ChangeFollower", "NotBackRequest" },
                    };
                Crashes.TrackError(ex, diag_dict);
                btnChangeFollower.IsEnabled = true;
            }
        }

        /// <summary>
        /// When offline the method waits half a second and returns; when online it finishes at once
        /// with no other work.
        /// </summary>
        async public void UpdateAnswerAudience()
        {
            if (!IsConnected)
            {
                await Task.Delay(500);
                return;
            }
        }


        /// <summary>
        /// Each of the three shown answer handlers follows the same steps and differs only in the
        /// option number it writes and compares.
        /// </summary>
        async void Button_Clicked1(System.Object sender, System.EventArgs e)
        {
            // All four buttons are disabled first, so a second tap cannot score the same question
            // twice; they stay disabled after success and come back only in the catch.
            btn1.IsEnabled = false;
            btn2.IsEnabled = false;
            btn3.IsEnabled = false;
            btn4.IsEnabled = false;
            try
            {
                // The chosen option is written into the shared static answer object before
                // scoring, so any later reader of _ApiAnswer sees the user's choice.
                _ApiAnswer.AnswerNumber = "1";
                // The database call runs on a pool thread, and Result blocks this handler until
                // the local user row is loaded.
                var LocalUserData = Task.Run(async () => await App.Database.GetLocalUserAsync()).Result;
                // The answer is correct when the option number equals the True string. Example:
                // True "1" with Score 40 gives 50; for a wrong answer, Score 40 drops to 30.
                if (_ApiAnswer.True == "1")
                {
                    // A correct answer always adds 10, with no upper bound checked here.
                    LocalUserData.Score += 10;
                    // Each answer counts as one more activity.
                    LocalUserData.CountCompetitionActivity += 1;
                    // LastActivityTime holds the Persian calendar year, month and day joined by
                    // slashes, with no zero padding, so month and day take one or two digits.
                    PersianCalendar persian = new PersianCalendar();
                    DateTime now = DateTime.Now;
                    string date = string.Format("{0}/{1}/{2}", persian.GetYear(now), persian.GetMonth(now), persian.GetDayOfMonth(now));
                    LocalUserData.LastActivityTime = date;
                    // Rating is reset to "0" after every scored answer.
                    LocalUserData.Rating = "0";
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }
                else if (LocalUserData.Score >= 10)
                {
                    LocalUserData.Score -= 10;
                    LocalUserData.CountCompetitionActivity += 1;
                    PersianCalendar persian = new PersianCalendar();
                    DateTime now = DateTime.Now;
                    string date = string.Format("{0}/{1}/{2}", persian.GetYear(now), persian.GetMonth(now), persian.GetDayOfMonth(now));
                    LocalUserData.LastActivityTime = date;
                    LocalUserData.Rating = "0";
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }

                // The question is recorded as answered in every case, including a wrong answer
                // that left the score unchanged.
                CheckAnswerQuestions Question = new CheckAnswerQuestions();

                // Convert.ToInt32 throws FormatException on a non-numeric id, and the catch then
                // reports it and re-enables the buttons; a null id becomes 0.
                Question.CompetitionQuestionId = Convert.ToInt32(_ApiAnswer.CompetitionQuestionId);
                // Wait blocks until the insert finishes, so the answer row is stored before the
                // panels begin to change.
                Task.Run(async () => await App.Database.InsertAnswerAsync(Question)).Wait();

                // The question panel fades out in 250 ms and is hidden. The logo then fades in
                // over 1000 ms, then the answer panel over 2000 ms, about 3.25 seconds in all.
                await TopQuestions.FadeTo(0, 250);
                TopQuestions.IsVisible = false;
                TopLogo.IsVisible = true;
                // Opacity is set to 0 before IsVisible is applied on screen, so each panel appears
                // faded out and then fades in rather than flashing at full opacity.
                TopLogo.Opacity = 0;
                await TopLogo.FadeTo(1, 1000);
                TopHowAnswer.IsVisible = true;
                TopHowAnswer.Opacity = 0;
                await TopHowAnswer.FadeTo(1, 2000);
            }
            catch (Exception ex)
            {
                Dictionary<string, string> diag_dict = new Dictionary<string, string>
                    {
                        { "Questions.Button_Clicked1", "NotBackRequest" },
                    };
                // An error at any step, including after the score has been saved, re-enables all
                // buttons. A later tap can then score the same question again.
                Crashes.TrackError(ex, diag_dict);
                btn1.IsEnabled = true;
                btn2.IsEnabled = true;
                btn3.IsEnabled = true;
                btn4.IsEnabled = true;
            }
        }

        async void Button_Clicked2(System.Object sender, System.EventArgs e)
        {
            btn1.IsEnabled = false;
            btn2.IsEnabled = false;
            btn3.IsEnabled = false;
            btn4.IsEnabled = false;
            try
            {
                // Same flow as option one: write "2", compare it with True, score, record the
                // question and switch the panels.
                _ApiAnswer.AnswerNumber = "2";
                var LocalUserData = Task.Run(async () => await App.Database.GetLocalUserAsync()).Result;
                if (_ApiAnswer.True == "2")
                {
                    LocalUserData.Score += 10;
                    LocalUserData.CountCompetitionActivity += 1;
                    PersianCalendar persian = new PersianCalendar();
                    DateTime now = DateTime.Now;
                    string date = string.Format("{0}/{1}/{2}", persian.GetYear(now), persian.GetMonth(now), persian.GetDayOfMonth(now));
                    LocalUserData.LastActivityTime = date;
                    LocalUserData.Rating = "0";
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }
                else if (LocalUserData.Score >= 10)
                {
                    LocalUserData.Score -= 10;
                    LocalUserData.CountCompetitionActivity += 1;
                    PersianCalendar persian = new PersianCalendar();
                    DateTime now = DateTime.Now;
                    string date = string.Format("{0}/{1}/{2}", persian.GetYear(now), persian.GetMonth(now), persian.GetDayOfMonth(now));
                    LocalUserData.LastActivityTime = date;
                    LocalUserData.Rating = "0";
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }

                CheckAnswerQuestions Question = new CheckAnswerQuestions();

                Question.CompetitionQuestionId = Convert.ToInt32(_ApiAnswer.CompetitionQuestionId);
                Task.Run(async () => await App.Database.InsertAnswerAsync(Question)).Wait();

                await TopQuestions.FadeTo(0, 250);
                TopQuestions.IsVisible = false;
                TopLogo.IsVisible = true;
                TopLogo.Opacity = 0;
                await TopLogo.FadeTo(1, 1000);
                TopHowAnswer.IsVisible = true;
                TopHowAnswer.Opacity = 0;
                await TopHowAnswer.FadeTo(1, 2000);
            }
            catch (Exception ex)
            {
                Dictionary<string, string> diag_dict = new Dictionary<string, string>
                    {
                        { "Questions.Button_Clicked2", "NotBackRequest" },
                    };
                Crashes.TrackError(ex, diag_dict);
                btn1.IsEnabled = true;
                btn2.IsEnabled = true;
                btn3.IsEnabled = true;
                btn4.IsEnabled = true;
            }
        }
        async void Button_Clicked3(System.Object sender, System.EventArgs e)
        {
            btn1.IsEnabled = false;
            btn2.IsEnabled = false;
            btn3.IsEnabled = false;
            btn4.IsEnabled = false;
            try
            {
                // Same flow as option one, for option "3".
                _ApiAnswer.AnswerNumber = "3";
                var LocalUserData = Task.Run(async () => await App.Database.GetLocalUserAsync()).Result;
                if (_ApiAnswer.True == "3")
                {
                    LocalUserData.Score += 10;
                    LocalUserData.CountCompetitionActivity += 1;
                    PersianCalendar persian = new PersianCalendar();
                    DateTime now = DateTime.Now;
                    string date = string.Format("{0}/{1}/{2}", persian.GetYear(now), persian.GetMonth(now), persian.GetDayOfMonth(now));
                    LocalUserData.LastActivityTime = date;
                    LocalUserData.Rating = "0";
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }
                else if (LocalUserData.Score >= 10)
                {
                    LocalUserData.Score -= 10;
                    LocalUserData.CountCompetitionActivity += 1;
                    PersianCalendar persian = new PersianCalendar();
                    DateTime now = DateTime.Now;
                    string date = string.Format("{0}/{1}/{2}", persian.GetYear(now), persian.GetMonth(now), persian.GetDayOfMonth(now));
                    LocalUserData.LastActivityTime = date;
                    LocalUserData.Rating = "0";
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }

                CheckAnswerQuestions Question = new CheckAnswerQuestions();

                Question.CompetitionQuestionId = Convert.ToInt32(_ApiAnswer.CompetitionQuestionId);
                Task.Run(async () => await App.Database.InsertAnswerAsync(Question)).Wait();

                await TopQuestions.FadeTo(0, 250);
                TopQuestions.IsVisible = false;
                TopLogo.IsVisible = true;
                TopLogo.Opacity = 0;
                await TopLogo.FadeTo(1, 1000);
                TopHowAnswer.IsVisible = true;
                TopHowAnswer.Opacity = 0;
                await TopHowAnswer.FadeTo(1, 2000);
            }
            catch (Exception ex)
            {
                Dictionary<string, string> diag_dict = new Dictionary<string, string>
                    {
                        { "Questions.Button_Clicked3", "NotBackRequest" },
                    };
                Crashes.TrackError(ex, diag_dict);
                btn1.IsEnabled = true;
                btn2.IsEnabled = true;
                btn3.IsEnabled = true;
                btn4.IsEnabled = true;
            }
        }
    }
}
