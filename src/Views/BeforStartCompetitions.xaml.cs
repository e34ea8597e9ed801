/*
 * A waiting page shown before a competition starts. On each appearance with internet access, it
 * loads a title and description from CompetitionsData, then polls the backend every ten seconds
 * until a non-empty reply opens the Intro page. Without internet it opens InternetAccess instead.
 * _isTimerStartCompetitions says whether polling should go on; it is cleared by the back button,
 * the profile button, or the move to Intro. _isTimerRunning stops a second timer from starting
 * while one is still scheduled.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using TVCompetition.Models;
using TVCompetition.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BeforStartCompetitions : ContentPage
	{
        /// <summary>
        /// Read fresh on each access; only full internet access counts as connected.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
        /// <summary>
        /// Polling permission. Every navigation away from this page sets it false, and the timer
        /// ends at its next tick.
        /// </summary>
        private bool _isTimerStartCompetitions = true;
        /// <summary>
        /// True while a timer is scheduled; each tick copies the polling flag into it.
        /// </summary>
        private bool _isTimerRunning;
        public BeforStartCompetitions ()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false keeps the default back navigation, after stopping further polls.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _isTimerStartCompetitions = false;
            return false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set again on every appearance, because leaving the page clears it.
            _isTimerStartCompetitions = true;
            if (IsConnected)
            {
                try
                {
                    var response = await CompetitionsData.PageBeforeStart();

                    // On a null reply the description label is left unchanged and only the title
                    // is set.
                    if (response!=null)
                    {
                        lblTitle.Text = response.Title;
                        lblDescription.Text = response.Description;
                    }
                    else
                    {
                        lblTitle.Text = "منتظر شروع مسابقه بمانید";
                    }
                    // Only schedules the timer, so this await finishes without waiting for any
                    // poll.
                    await ServiceLoop();
                }
                catch (Exception ex)
                {
                    // Failures here go to App Center, and polling does not start for this
                    // appearance.
                    var attributes = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"BeforStartCompetitions.OnAppearing", "NotBackRequest"}
                    };
                    Crashes.TrackError(ex, attributes);
                }
            }
            else
            {
                await Navigation.PushAsync(new InternetAccess());
            }
        }
        public async Task ServiceLoop()
        {
            // A timer still running from an earlier appearance goes on polling, so no second one
            // starts beside it.
            if (_isTimerRunning)
            {
                return;
            }
            _isTimerRunning = true;
            // Device.StartTimer repeats the callback every ten seconds for as long as it returns
            // true.
            Device.StartTimer(new TimeSpan(0, 0, 10), () =>
            {
                try
                {
                    // A new client is built on each tick and disposed by the using block inside
                    // the task.
                    var handler = new HttpClientHandler();
                    var client = new HttpClient(handler);
                    client.BaseAddress = new Uri(App.BackendUrl);
                    // StartNew with an async lambda returns at the first await, so the exception
                    // handler below never sees failures from GetStringAsync; the continuation
                    // after the task reports them.
                    var task = Task.Factory.StartNew(async () =>
                    {
                        using (client)
                        {
                            // Checked again inside the task, since the flag may have been cleared
                            // after the tick began.
                            if (_isTimerStartCompetitions)
                            {
                                var response = await client.GetStringAsync("app/ServiceLoop");

                                // Any non-whitespace body starts the competition; its content is
                                // not read.
                                if (string.IsNullOrWhiteSpace(response) == false)
                                {
                                    // Navigation has to run on the UI thread. Clearing the flag
                                    // there makes the next tick end the timer.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        _isTimerStartCompetitions = false;
                                        Navigation.PushAsync(new Intro());
                                    });

                                }
                            }
                        }
                    }).Unwrap();
                    // Runs only when the task faults, and reports the first inner exception.
                    task.ContinueWith(t => Crashes.TrackError(t.Exception.InnerException, new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"BeforStartCompetitions.ServiceLoop", "NotBackRequest"}
                    }), TaskContinuationOptions.OnlyOnFaulted);
                    // While the flag is true the timer keeps going. Once it ends, _isTimerRunning
                    // is false again, so a later appearance can start a new timer.
                    return _isTimerRunning = _isTimerStartCompetitions;
                }
                catch (Exception ex)
                {
                    var attributes = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"CompetitionsPlaying.ServiceLoop", "NotBackRequest"}
                    };
                    Crashes.TrackError(ex, attributes);
                }

                return _isTimerRunning = _isTimerStartCompetitions;
            });
        }

        private void BackBtnProfile_Clicked(object sender, EventArgs e)
        {
            // Stops polling before leaving for the profile page.
            _isTimerStartCompetitions = false;
            Navigation.PushAsync(new UserProfile());
        }
        private void StopTimerAndOpenIntro()
        {
            _isTimerStartCompetitions = false;
            Navigation.PushAsync(new Intro());
        }
    }
}
