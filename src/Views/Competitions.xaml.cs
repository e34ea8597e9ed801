/*
 * Fills a page of six contestant slots from the local database and then colours and enables each
 * slot from live light data fetched from the backend. OnAppearing clears stored user info, may
 * push CompetitionsPlaying, and loads the contestant list. Each slot gets its picture and name,
 * and its CompetitionUserId goes into the matching TouchView's CommandParameter. GetLightUser
 * reads those ids back, so it must run after they are set. A tap disables all six slots, stores
 * the chosen id through InsertUserInfo and opens CompetitionsUserInfo; on return, OnAppearing
 * deletes that stored info again and rebuilds the slots.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using TouchEffect;
using TouchEffect.EventArgs;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Competitions : ContentPage {
        /// <summary>
        /// True only when Xamarin.Essentials reports full internet access; a limited, local or
        /// unknown connection counts as offline.
        /// </summary>
        public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;

        public Competitions() {
            InitializeComponent();
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            // Clears what a tap saved through InsertUserInfo, so no earlier selection carries over
            // each time the page comes back into view.
            App.Database.DeleteUserInfo();
            if (IsConnected) {
                try {
                    // The database call runs on a pool thread and this thread waits for its result
                    // before the page goes on.
                    var change = Task.Run(async () =>
                        await App.Database.GetHistoryChangeFollower()
                    ).Result;
                    if (change != null) {
                        // A stored ChangeFollwer of 0 pushes CompetitionsPlaying, and the method
                        // carries on after that push, so this page is still filled in underneath.
                        if (change.ChangeFollwer == 0) {

                            await Navigation.PushAsync(new CompetitionsPlaying());
                        }
                    }

                    var listCompUser = Task.Run(async () =>
                               await App.Database.GetCompetitionUsersAsync()
                   ).Result;
                    // Calls the database again, with no delay and no limit, until it returns a
                    // non-null list.
                    while (listCompUser == null) {
                        listCompUser = Task.Run(async () =>
                              await App.Database.GetCompetitionUsersAsync()
                          ).Result;
                    }




                    // Entries 0 to 5 fill slots 1 to 6 in order. With a list shorter than six the
                    // indexer throws, the catch below records the error, and later slots and the
                    // light check are skipped. Each image is cached for one day (TimeSpan of 1
                    // day, 0 hours, 0 minutes, 0 seconds).
                    ImgComp1.Source = new UriImageSource {
                        Uri = new Uri(listCompUser[0].ImgUrlStart),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                    lblComp1.Text = listCompUser[0].FullName;
                    // The id stored here is the only link between the slot and its contestant; the
                    // tap handler and GetLightUser both read it back.
                    Touch1.CommandParameter = listCompUser[0].CompetitionUserId;
                    ImgComp2.Source = new UriImageSource {
                        Uri = new Uri(listCompUser[1].ImgUrlStart),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                    lblComp2.Text = listCompUser[1].FullName;
                    Touch2.CommandParameter = listCompUser[1].CompetitionUserId;
                    ImgComp3.Source = new UriImageSource {
                        Uri = new Uri(listCompUser[2].ImgUrlStart),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                    lblComp3.Text = listCompUser[2].FullName;
                    Touch3.CommandParameter = listCompUser[2].CompetitionUserId;
                    ImgComp4.Source = new UriImageSource {
                        Uri = new Uri(listCompUser[3].ImgUrlStart),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                    lblComp4.Text = listCompUser[3].FullName;
                    Touch4.CommandParameter = listCompUser[3].CompetitionUserId;
                    ImgComp5.Source = new UriImageSource {
                        Uri = new Uri(listCompUser[4].ImgUrlStart),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                    lblComp5.Text = listCompUser[4].FullName;
                    Touch5.CommandParameter = listCompUser[4].CompetitionUserId;
                    ImgComp6.Source = new UriImageSource {
                        Uri = new Uri(listCompUser[5].ImgUrlStart),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(1, 0, 0, 0)
                    };
                    lblComp6.Text = listCompUser[5].FullName;
                    Touch6.CommandParameter = listCompUser[5].CompetitionUserId;


                    // Runs last because it matches light data against the ids set in the
                    // CommandParameters above.
                    await GetLightUser();
                } catch (Exception ex) {
                    // Any failure in the block above, whether in the database, URI parsing,
                    // indexing or the light check, is recorded with this key and the page stays as
                    // far as it got.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> {
                    { "Competitions.OnAppearing", "NotBackRequest"}, });
                }
            } else {

                // With no internet access nothing is loaded and the InternetAccess page is pushed
                // instead.
                await Navigation.PushAsync(new InternetAccess());
            }
        }

        protected override bool OnBackButtonPressed() {
            // Returning false leaves the back press to Xamarin.Forms' default handling.
            return false;
        }

        /// <summary>
        /// Works from sender rather than Touch1, so the same handler can serve any of the six slots
        /// it is attached to.
        /// </summary>
        async void Touch1_Completed(TouchView sender, TouchCompletedEventArgs args) {
            // All six slots are disabled first, so further taps cannot start a second save or
            // navigation while the awaits below run. Only GetLightUser turns slots back on, when
            // the page appears again, and only those with a light on.
            Touch1.IsEnabled = false;
            Touch2.IsEnabled = false;
            Touch3.IsEnabled = false;
            Touch4.IsEnabled = false;
            Touch5.IsEnabled = false;
            Touch6.IsEnabled = false;
            int compId = Convert.ToInt32(sender.CommandParameter);
            // The id is stored before navigation and is deleted again in OnAppearing when this
            // page reappears.
            await App.Database.InsertUserInfo(compId);

            try {
                // The raw CommandParameter, not the converted int, becomes the binding context of
                // the info page.
                await Navigation.PushAsync(new CompetitionsUserInfo { BindingContext = sender.CommandParameter });
            } catch (Exception ex) {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> {
                { "Competitions.Touch1_Completed", "NotBackRequest"}, });
            }


        }

        /// <summary>
        /// Asks the backend for the current light states and styles each slot. Any of LightOne,
        /// LightTwo or LightThree on gives a white border and an enabled slot; all three off gives
        /// a red border and a disabled slot. For example LightOne false, LightTwo true and
        /// LightThree false counts as lit.
        /// </summary>
        public async Task GetLightUser() {
            try {
                // Convert.ToInt32 turns a null CommandParameter into 0, so a slot that was never
                // filled has id 0.
                int id1 =Convert.ToInt32(Touch1.CommandParameter);
                int id2 = Convert.ToInt32(Touch2.CommandParameter);
                int id3 = Convert.ToInt32(Touch3.CommandParameter);
                int id4 = Convert.ToInt32(Touch4.CommandParameter);
                int id5 = Convert.ToInt32(Touch5.CommandParameter);
                int id6 = Convert.ToInt32(Touch6.CommandParameter);


                HttpClientHandler handler = new HttpClientHandler();
                string ServiceLoopBD;
                using (var client = new HttpClient(handler)) {
                    client.BaseAddress = new Uri(App.BackendUrl);

                    // The relative path is resolved against App.BackendUrl set as BaseAddress.
                    ServiceLoopBD = await client.GetStringAsync($"app/ServiceLoop");
                }
                // The response body must be decrypted before it can be parsed; the JSON
                // deserializer sees only the decrypted text.
                ServiceLoopBD = SecurityEncryption.DecryptDataRijndael(ServiceLoopBD);
                ServiceLoopData dataLight = JsonConvert.DeserializeObject<ServiceLoopData>(ServiceLoopBD);
                // Entries whose UserId matches no slot are ignored, and a slot with no matching
                // entry keeps its current border and enabled state.
                foreach (var item in dataLight.ServiceLights) {
                    // The else-if chain sends each entry to the first slot whose id matches. If
                    // two slots held the same id, only the lower-numbered one would be updated.
                    if(id1== item.UserId) {
                        if(item.LightOne||item.LightTwo||item.LightThree) {
                            ImgComp1.BorderColor = Color.White;
                            // Re-enables a slot that a tap disabled, once the backend reports one
                            // of its lights on.
                            if(!Touch1.IsEnabled) {
                                Touch1.IsEnabled = true;
                            }
                        } else {
                            // With every light off, the border turns red, also for a contestant
                            // that a tap has already disabled.
                            ImgComp1.BorderColor = Color.Red;
                            if(Touch1.IsEnabled) {
                                Touch1.IsEnabled = false;
                            }


                        }
                    } else if(id2 == item.UserId) {
                        if(item.LightOne || item.LightTwo || item.LightThree) {
                            ImgComp2.BorderColor = Color.White;
                            if(!Touch2.IsEnabled) {
                                Touch2.IsEnabled = true;
                            }
                        } else {
                            ImgComp2.BorderColor = Color.Red;
                            if(Touch2.IsEnabled) {
                                Touch2.IsEnabled = false;
                            }

                        }
                    } else if(id3 == item.UserId) {
                        if(item.LightOne || item.LightTwo || item.LightThree) {
                            ImgComp3.BorderColor = Color.White;
                            if(!Touch3.IsEnabled) {
                                Touch3.IsEnabled = true;
                            }
                        } else {
                            ImgComp3.BorderColor = Color.Red;
                            if(Touch3.IsEnabled) {
                                Touch3.IsEnabled = false;
                            }
                        }
                    } else if(id4 == item.UserId) {
                        if(item.LightOne || item.LightTwo || item.LightThree) {
                            ImgComp4.BorderColor = Color.White;
                            if(!Touch4.IsEnabled) {
                                Touch4.IsEnabled = true;
                            }
                        } else {
                            ImgComp4.BorderColor = Color.Red;
                            if(Touch4.IsEnabled) {
                                Touch4.IsEnabled = false;
                            }
                        }
                    } else if(id5 == item.UserId) {
                        if(item.LightOne || item.LightTwo || item.LightThree) {
                            ImgComp5.BorderColor = Color.White;
                            if(!Touch5.IsEnabled) {
                                Touch5.IsEnabled = true;
                            }
                        } else {
                            ImgComp5.BorderColor = Color.Red;
                            if(Touch5.IsEnabled) {
                                Touch5.IsEnabled = false;
                            }

                        }
                    } else if(id6 == item.UserId) {
                        if(item.LightOne || item.LightTwo || item.LightThree) {
                            ImgComp6.BorderColor = Color.White;
                            if(!Touch6.IsEnabled) {
                                Touch6.IsEnabled = true;
                            }
                        } else {
                            ImgComp6.BorderColor = Color.Red;
                            if(Touch6.IsEnabled) {
                                Touch6.IsEnabled = false;
                            }

                        }
                    }
                }

            } catch (Exception ex) {
                // Network, decryption or parse failures are recorded under this key, and every
                // slot keeps the state it had before the call.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, new Dictionary<string, string> {
                { "Competitions.GetLightUser", "NotBackRequest"}, });
            }
        }
    }
}
