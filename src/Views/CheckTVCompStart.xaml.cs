/*
 * Checks whether a competition has started and prepares the local database before moving on. Each
 * time the page appears with internet access, it flips a switch whose Toggled handler downloads
 * and decrypts start data from the backend. That handler wipes and refills the local tables,
 * reconciles the stored follower-change history, then opens the competitions page. An empty reply
 * leads to a pre-start page instead, and no connection leads to an internet-access page. The back
 * button asks for confirmation and then kills the process, and caught errors are sent to App
 * Center Crashes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.ViewModels;
using Newtonsoft.Json;
using System.Diagnostics;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckTVCompStart : ContentPage
    {
        /// <summary>
        /// Only full internet access counts here; any other NetworkAccess value is treated as
        /// offline.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess ==
                                  NetworkAccess.Internet;

        public CheckTVCompStart()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (IsConnected)
            {
                try
                {
                    // Changing the switch state raises LoadingTVToggle_Toggled, which does the
                    // actual work.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Off first, so that the switch changes and the check runs again each
                        // time the page comes back into view.
                        LoadingTVToggle.IsToggled = false;
                        LoadingTVToggle.IsToggled = true;
                    });
                }
                catch (Exception ex)
                {
                    var properties = new Dictionary<string, string>
                    {
                        {"CheckTVCompStart.OnAppearing", "NotBackRequest"}
                    };
                    Crashes.TrackError(ex, properties);
                }
            }
            else
            {
                // The offline page is pushed onto the stack, so this page stays underneath it.
                await Navigation.PushAsync(new InternetAccess());
            }
        }

        /// <summary>
        /// Returning true cancels the default back navigation; the dialog is only queued and
        /// answered after this method has returned.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert("خروج", "آیا می خواهید از برنامه خارج شوید", "بله", "خیر");
                if (result)
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    currentProcess.Kill();
                }
            });

            return true;
        }

        private async void LoadingTVToggle_Toggled(object sender, ToggledEventArgs e)
        {
            // Ignores the false step that OnAppearing sets first, so the work runs once per
            // appearance.
            if (!e.Value)
            {
                return;
            }
            try
            {
                if (IsConnected)
                {
                    string response = null;
                    using (var client = new HttpClient(new HttpClientHandler()))
                    {
                        client.BaseAddress = new Uri(App.BackendUrl);
                        // GetStringAsync throws on a non-success status code, which ends in the
                        // catch block below without navigating.
                        response = await client.GetStringAsync("app/GetCheckStart");
                    }

                    // An empty or null body skips all database work and opens the pre-start page.
                    if (string.IsNullOrEmpty(response))
                    {
                        await Navigation.PushAsync(new BeforStartCompetitions());
                    }
                    else
                    {
                        // The body is decrypted first and only then parsed as JSON into
                        // ApiCacheData.
                        var json = SecurityEncryption.DecryptDataRijndael(response);
                        var apicache = JsonConvert.DeserializeObject<ApiCacheData>(json);

                        // All cached tables are cleared so that the server data replaces the
                        // previous contents rather than adding to them.
                        App.Database.DeleteAllTable();

                        await App.Database.InsertCompetitionAsync(apicache.CompetitionsId);
                        await App.Database.InsertChangeFollowerServer(apicache.ChangeFollower);

                        // Task.Run plus .Result blocks this thread until the stored history record
                        // is read.
                        var hc = Task.Run(async () => await App.Database.GetHistoryChangeFollower()).Result;

                        // No stored history, or history for another competition, creates a fresh
                        // record with ChangeFollower + 1, while matching history is kept. For
                        // example, with server competition 7, ChangeFollower 3 and stored history
                        // for competition 5, the old history and follower configuration are
                        // deleted and (7, 4) is saved.
                        if (hc == null)
                        {
                            HistoryChangeFollower cf = new HistoryChangeFollower
                            {
                                CompetitionsId = apicache.CompetitionsId,
                                ChangeFollwer = apicache.ChangeFollower + 1
                            };

                            App.Database.DeleteConfigurationFollower();
                            await App.Database.SaveHistoryChange(cf, true);
                        }
                        else if (hc.CompetitionsId != apicache.CompetitionsId)
                        {
                            App.Database.DeleteHistoryChangeFollower();
                            App.Database.DeleteConfigurationFollower();

                            HistoryChangeFollower cf = new HistoryChangeFollower
                            {
                                CompetitionsId = apicache.CompetitionsId,
                                ChangeFollwer = apicache.ChangeFollower + 1
                            };
                            await App.Database.SaveHistoryChange(cf, true);
                        }

                        // Each user is stored with only the fields the server sends here;
                        // FirstName, the winner and loser images and Description stay null.
                        foreach (var ch in apicache.ApiCacheDataUsers)
                        {
                            CompetitionUser user = new CompetitionUser
                            {
                                CompetitionUserId = ch.CompetitionUserId,
                                FirstName = null,
                                LastName = ch.LastName,
                                ImgUrlStart = ch.ImgUrlStart,
                                ImgUrlloser = null,
                                ImgUrlwinner = null,
                                Description = null,
                                VideoUrl = ch.VideoUrl,
                                ImgInformation = ch.ImgInformation
                            };
                            await App.Database.InsertCompetitionUsersAsync(user);

                        }


                        // Runs only after every user row has been inserted.
                        await Navigation.PushAsync(new Competitions());
                    }
                }
                else
                {
                    await Navigation.PushAsync(new InternetAccess());
                }
            }
            catch (Exception ex)
            {
                // The handler name is the key, so reports can be told apart from the OnAppearing
                // ones.
                var properties = new Dictionary<string, string>
                {
                    {"CheckTVCompStart.LoadingTVToggle_Toggled", "NotBackRequest"}
                };
                Crashes.TrackError(ex, properties);
            }
        }
    }
}
