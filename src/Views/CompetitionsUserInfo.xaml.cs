/*
 * Shows one competition contestant and lets the user either confirm a follower choice or continue
 * to the playing page. On each appearance with internet access, it reads the local follower
 * counters to label and enable the ChoiceFollower button. It then loads the contestant record,
 * binds it to the page and adds a video player when the record has a video URL. The click handler
 * reads the same counters; when the button offers a follower change, it reports the change to the
 * server, spends one change from the local history and stores the new id before navigating on.
 * Each block reports its failures to App Center instead of throwing them.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TVCompetition.Models;
using TVCompetition.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompetitionsUserInfo : ContentPage
    {
        /// <summary>
        /// True only for full Internet access; any other NetworkAccess value, including constrained
        /// access, sends OnAppearing to the InternetAccess page.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
        public CompetitionsUserInfo()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Holds the player made on the latest appearance that had a video, so the click handler
        /// can take it out of _StackVideo.
        /// </summary>
        FormsVideoLibrary.VideoPlayer _VideoPlayer { set; get; }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (IsConnected == true)
            {


                #region دنبال کننده
                try
                {
                    ChangeFollower _changeServer = Task.Run(async () => await App.Database.GetChangeFollower()).Result;
                    // Reads once more when no row exists yet. An empty table then ends in the catch
                    // below, with the button left disabled, rather than holding the page.
                    if (_changeServer == null)
                    {
                        _changeServer = Task.Run(async () => await App.Database.GetChangeFollower()).Result;
                    }

                    // Remaining local follower changes; the same double read as above applies to a
                    // missing row.
                    HistoryChangeFollower _historyChange = Task.Run(async () => await App.Database.GetHistoryChangeFollower()).Result;
                    if (_historyChange == null)
                    {
                        _historyChange = Task.Run(async () => await App.Database.GetHistoryChangeFollower()).Result;
                    }
                    ////تغییر تعداد دنبال کننده توسط تلویزیون ////
                    if (_changeServer.ChangeFollowerServer >= _historyChange.ChangeFollwer || _changeServer.ChangeFollowerServer <= _historyChange.ChangeFollwer)
                    {
                        // A nonzero remaining count offers the follower choice. Zero sets the
                        // continue text, which the click handler checks so that it can skip the
                        // server call.
                        if (_historyChange.ChangeFollwer != 0)
                        {
                            ChoiceFollower.Text = "انتخاب به عنوان دنبال کننده";
                        }
                        else
                        {
                            ChoiceFollower.Text = "ادامه بازی";
                        }
                    }
                    else
                    {
                        ChoiceFollower.Text = "ادامه بازی";
                    }
                    // Reached only when both records were read without an exception.
                    ChoiceFollower.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    // The property key tells this block's failures apart from those of the video
                    // block below.
                    var properties = new Dictionary<string, string> { { "CompetitionsUserInfo.OnAppearing.Try1", "NotBackRequest" } };
                    Crashes.TrackError(ex, properties);
                }
                #endregion
                #region فیلم و جزئیات پادشاه و ملکه
                try
                {
                    // On arrival, the BindingContext holds the contestant id. It is replaced below
                    // with the full record so that the FullName and ImgInformation bindings in the
                    // XAML resolve; a later appearance takes the id from that record.
                    var QueenId = this.BindingContext;
                    int Queen = QueenId is CompetitionUser shown ? shown.CompetitionUserId : System.Convert.ToInt32(QueenId);
                    CompetitionUser obj = Task.Run(async () => await App.Database.GetCompetitionUserSingleAsync(Queen)).Result;
                    if (obj == null)
                    {
                        obj = Task.Run(async () => await App.Database.GetCompetitionUserSingleAsync(Queen)).Result;
                    }
                    this.BindingContext = obj;
                    // new Uri throws on a null or relative ImgUrlStart, which ends the block
                    // before the video is set up. TimeSpan(1,0,0,0) keeps the cached image for one
                    // day.
                    SelectFollower.Source = new UriImageSource { Uri = new Uri(obj.ImgUrlStart), CachingEnabled = true, CacheValidity = new TimeSpan(1, 0, 0, 0) };

                    ////نمایش پخش کننده ویدیو ////
                    var videoUrl = obj.VideoUrl ?? "";
                    // A record without a video URL gets no player, and _VideoPlayer keeps any
                    // earlier one.
                    if (string.IsNullOrWhiteSpace(videoUrl) == false)
                    {
                        _VideoPlayer = new FormsVideoLibrary.VideoPlayer();
                        _VideoPlayer.Source = new FormsVideoLibrary.FileVideoSource { File = videoUrl };
                        _VideoPlayer.Play();
                        _VideoPlayer.IsTabStop = true;
                        _VideoPlayer.HeightRequest = 235;
                        _StackVideo.Children.Add(_VideoPlayer);

                    }




                }
                catch (Exception ex)
                {
                    var properties = new Dictionary<string, string> { { "CompetitionsUserInfo.OnAppearing", "NotBackRequest" } };
                    Crashes.TrackError(ex, properties);
                }
                #endregion


            }
            else
            {
                // Without Internet access nothing is loaded; the InternetAccess page is pushed on
                // top of this one.
                await Navigation.PushAsync(new InternetAccess());
            }

        }
        /// <summary>
        /// تغییر کاربر دنبال کننده
        /// </summary>
        private async void ChoiceFollower_Clicked(object sender, EventArgs e)
        {
            try
            {


                // Disabled first so repeated taps cannot start a second run while this one awaits;
                // only the catch re-enables it.
                ChoiceFollower.IsEnabled = false;
                _StackVideo.Children.Remove(_VideoPlayer);
                CacheUserInfo _cacheInfo = Task.Run(async () => await App.Database.GetUserInfo()).Result;
                int _CompetitionUserId = _cacheInfo.CompetitionUserId;
                var _objActive = new ServiceActiveUser();
                _objActive.AfterUserId = _CompetitionUserId;
                // Zero is sent as the previous follower when no follower configuration is stored.
                _objActive.BeforUserId = 0;
                CompetitionConfiguration _configure = Task.Run(async () => await App.Database.GetConfigurationFollower()).Result;
                if (_configure != null)
                {
                    _objActive.BeforUserId = _configure.FollowerId;
                }
                // The label set in OnAppearing decides the path: the continue text skips the
                // server call and goes straight to CompetitionsPlaying.
                if (ChoiceFollower.Text != "ادامه بازی")
                {

                    ChangeFollower _changeServer = Task.Run(async () => await App.Database.GetChangeFollower()).Result;
                    HistoryChangeFollower _historyChange = Task.Run(async () => await App.Database.GetHistoryChangeFollower()).Result;
                    ////تغییر تعداد دنبال کننده توسط تلویزیون ////
                    if (_changeServer.ChangeFollowerServer >= _historyChange.ChangeFollwer || _changeServer.ChangeFollowerServer <= _historyChange.ChangeFollwer)
                    {
                        if (_historyChange.ChangeFollwer != 0)
                        {

                            await CompetitionsData.SendActiveFollower(_objActive);
                            // Spends one change only after the server call returns; for example, 3
                            // remaining becomes 2. If SendActiveFollower throws, the count and the
                            // config are left unchanged.
                            _historyChange.ChangeFollwer = _historyChange.ChangeFollwer - 1;
                            await App.Database.SaveHistoryChange(_historyChange, false);
                            // Records the chosen user id through App.Database after the history is
                            // saved.
                            App.Database.SaveConfig(_CompetitionUserId);
                        }

                    }
                }

                // Reached on both paths once no earlier step threw.
                await Navigation.PushAsync(new CompetitionsPlaying());

            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> { { "CompetitionsUserInfo.ChoiceFollower_Clicked", "NotBackRequest" } };
                Crashes.TrackError(ex, properties);
                // Lets the user retry after a failure; the video player removed above is not added
                // back.
                ChoiceFollower.IsEnabled = true;
            }
        }
    }
}
