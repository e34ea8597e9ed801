/*
 * When the start page appears, it checks connectivity and, if online, posts an empty request to
 * the backend for a version string. It decrypts that string and compares it with the installed
 * version. A mismatch raises the update alert; a match routes to registration when no local user
 * is stored, and to the profile page otherwise. With no internet access it pushes the retry page.
 * Errors are reported through Crashes.TrackError with a location key and are not shown to the
 * user.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using TVCompetition.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Intro : ContentPage
    {
        //Check Internet Connection
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public Intro()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returning false leaves the back press to the default handling instead of consuming it.
        /// </summary>
        protected override bool OnBackButtonPressed() { return false; }

        /// <summary>
        /// This runs on every appearance, so coming back to this page repeats the whole version
        /// check and navigation.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //Check Internet Connection
            if (IsConnected)
            {
                try
                {
                    // This stays "0" unless the backend answers OK, so a failed or non-OK request
                    // normally ends in the update alert rather than navigation.
                    var getver = "0";
                    var ver = VersionTracking.CurrentVersion;

                    //get version app
                    try
                    {
                        using (var client = new HttpClient(new HttpClientHandler()))
                        {
                            client.BaseAddress = new Uri(App.BackendUrl);

                            //Execute POST Http Request
                            var content = new StringContent("");
                            // Any failure here is reported by the inner catch and leaves getver
                            // at "0".
                            var httpResponse = await client.PostAsync("app/GetVersianApp/", content);

                            //Retrieve Response As Json String
                            if (httpResponse.StatusCode.ToString() == "OK")
                            {
                                // The response body is passed through decryption before it is used
                                // as the server's version string.
                                getver = SecurityEncryption.
                                    DecryptDataRijndael(await httpResponse.Content.ReadAsStringAsync());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "Intro.OnAppearing.GetVersianApp", "NotBackRequest" } });
                    }

                //Check Version App
                if (getver != ver)
                {
                    // The comparison is exact string equality, so for example "1.0" and "1.0.0"
                    // count as different and show the alert.
                    OnAlertYesNoClicked();
                }
                else
                {
                    try
                    {
                        // The local user lookup runs on the thread pool and is waited on; a null
                        // result sends the user to registration.
                        if (Task.Run(async () => await App.Database.GetLocalUserAsync()).Result == null)
                        {
                            await Navigation.PushAsync(new RegisterStepName());
                        }
                        else
                        {
                            await Navigation.PushAsync(new UserProfile());
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex, new Dictionary<string, string> { { "Intro.OnAppearing.LocalUser", "NotBackRequest" } });
                    }
                }
                }
                catch (Exception ex)
                {
                    // The outer catch covers failures outside the two inner blocks, such as
                    // reading the current version.
                    var dic = new Dictionary<string, string> { { "Intro.OnAppearing", "NotBackRequest" } };
                    Crashes.TrackError(ex, dic);
                }
            }
            else
            {
                await Navigation.PushAsync(new InternetAccess());
            }
        }

        //Message Alert
        private async void OnAlertYesNoClicked()
        {
            // Accepting returns true and opens the download address; declining returns false and
            // ends the process.
            var answer = await DisplayAlert("بروز رسانی", "برای بروز رسانی بر روی دکمه دانلود کلیک نمایید", "دانلود", "بعدا");

            if (answer)
            {
                Device.OpenUri(new Uri("http://download.example/"));
            }
            else
            {
                //shutdown
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
