/*
 * Drives the phone-verification step of registration: a countdown sends a confirmation code to the
 * user's mobile and then offers a resend button, and the entered code is checked with the server
 * before the user is saved locally and sent to the intro page. The page expects a UserRegister as
 * its BindingContext, read in OnAppearing and used by every later handler. The timer callback, the
 * back button and the accept handler share the _isTimerClock, _SecondTimer and _FirstSend fields,
 * which decide when the timer stops and when a code is sent again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterStepCodeConfirm : ContentPage
    {
        /// <summary>
        /// True only when Connectivity reports full internet access, not when access is limited or
        /// local-only.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Set once the code has been sent in the current countdown so later ticks do not send it
        /// again; cleared when the countdown ends so a resend sends it again.
        /// </summary>
        private bool _FirstSend = false;

        public UserRegister _UserRegister;

        public RegisterStepCodeConfirm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ticks left in the countdown; each tick is two seconds, so 60 ticks take about two
        /// minutes before resend is allowed.
        /// </summary>
        int _SecondTimer = 60;

        /// <summary>
        /// Read by the timer callback on every tick; setting it false stops the timer at its next
        /// tick.
        /// </summary>
        bool _isTimerClock = true;

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            btnAcceptCodeConfirm.IsEnabled = true;

            if (IsConnected)
            {
                try
                {
                    // Gives null if the BindingContext is not a UserRegister.
                    _UserRegister = BindingContext as UserRegister;
                    // The resend button stays disabled until the countdown reaches zero.
                    btnSendCodeAgain.IsEnabled = false;
                    
                    ClockStartCode();
                }
                catch (Exception ex)
                {
                    var properties = new Dictionary<string, string>
                    {
                        {"RegisterStepCodeConfirm.OnAppearing", "NotBackRequest" }
                    };

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
                }
            }
            else
            {
                await Navigation.PushAsync(new Views.InternetAccess());
            }
        }

        /// <summary>
        /// Stops the countdown so the timer does not keep running after the page is left with the
        /// back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            _isTimerClock = false;
            return base.OnBackButtonPressed();
        }

        private async void btnAcceptCode(object sender, EventArgs e)
        {
            try
            {
                // Disabled while the request runs to block repeated taps; every failure path
                // enables it again.
                btnAcceptCodeConfirm.IsEnabled = false;

                lblError.IsVisible = false;
                lblError.TextColor = Color.Red;

                if (CodeConfirm.Text == null || CodeConfirm.Text == "")
                {
                    lblError.IsVisible = true;
                    lblError.Text = "کد تایید را وارد نمایید";

                    btnAcceptCodeConfirm.IsEnabled = true;

                    return;
                }

                var _code = CodeConfirm.Text;

                var checkMobileCode = await CompetitionsData.SendCodeCheck(new MobileCode
                {
                    Phone = _UserRegister.Mobile,
                    Code = _code
                });

                if (checkMobileCode)
                {
                    // Someone who has registered before already has a server id and stats, so
                    // these are copied into the local user and no new registration is sent.
                    if (_UserRegister.BeforRegister)
                    {
                        int id = _UserRegister.UserRegisterId;

                        var userLoginLocal = new LocalUser
                        {
                            UserRegisterId = id,
                            UserName = _UserRegister.Name,
                            Score = _UserRegister.Score,
                            LastQuizPackId = _UserRegister.LastQuizPackId,
                            CountCompetitionActivity = _UserRegister.CountActivity,
                            LastActivityTime = _UserRegister.LastActiveTime
                        };

                        await App.Database.InsertUserLoginAsync(userLoginLocal);

                        // Stops the countdown before leaving the page.
                        _isTimerClock = false;

                        await Navigation.PushAsync(new Intro());

                        return;
                    }

                    int userRegisterID = await CompetitionsData.SendRegister(new ApiUserRegister
                    {
                        Name = _UserRegister.Name,
                        Province = _UserRegister.Province,
                        Mobile = _UserRegister.Mobile
                    });

                    // A returned id of 0 is treated as a failed registration and shows an error
                    // instead of saving the user.
                    if (userRegisterID == 0)
                    {
                        lblError.IsVisible = true;
                        lblError.Text = "اکنون امکان ثبت نام وجود ندارد";

                        btnAcceptCodeConfirm.IsEnabled = true;

                        return;
                    }


                    // A newly registered user starts locally with zero score and activity and no
                    // last quiz pack.
                    var userLocal = new LocalUser
                    {
                        UserRegisterId = userRegisterID,
                        UserName = _UserRegister.Name,
                        Score = 0,
                        CountCompetitionActivity = 0,
                        LastQuizPackId = 0,
                        LastActivityTime = null
                    };

                    await App.Database.InsertUserLoginAsync(userLocal);

                    _isTimerClock = false;

                    await Navigation.PushAsync(new Intro());
                }
                else
                {
                    // Clears the wrong code so the user can type a new one.
                    CodeConfirm.Text = null;
                    lblError.IsVisible = true;
                    lblError.Text = "کد تایید اشتباه است";

                    btnAcceptCodeConfirm.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    {"RegisterStepCodeConfirm.btnAcceptCode", "NotBackRequest" }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);

                btnAcceptCodeConfirm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Hides the resend button, shows the countdown label and starts a two-second timer whose
        /// callback returns _isTimerClock, so the timer repeats until that flag is false.
        /// </summary>
        public async Task ClockStartCode()
        {
            btnCodeLayout.IsVisible = false;
            lblCodeLayout.IsVisible = true;

            Device.StartTimer(TimeSpan.FromSeconds(2), () => 
            {
                if (_isTimerClock)
                {
                    _SecondTimer--;

                    Device.BeginInvokeOnMainThread(() => 
                    {
                        // Shows the remaining count, for example 59 after the first tick.
                        lblChangeClock.Text = $"ارسال مجدد کد تایید ({_SecondTimer})";
                    });

                    //for first run and send
                    if (!_FirstSend)
                    {
                        // The code is sent on the first tick, about two seconds after the
                        // countdown starts, not when it starts.
                        SendCodeServer();
                        _FirstSend = true;                        
                    }

                    // At zero the counter is reset to 60, the timer stops, and the resend button
                    // and its layout are shown again.
                    if (_SecondTimer == 0)
                    {
                        _SecondTimer = 60;
                        _isTimerClock = false;                        
                        _FirstSend = false;
                        btnSendCodeAgain.IsEnabled = true;

                        btnCodeLayout.IsVisible = true;
                        lblCodeLayout.IsVisible = false;
                    }
                }

                return _isTimerClock;
            });
        }

        async void SendCodeAgain(object sender, EventArgs e)
        {
            // The flag must be true again before the countdown restarts; otherwise the first tick
            // would stop the timer.
            _isTimerClock = true;
            btnSendCodeAgain.IsEnabled = false;
            ClockStartCode();
        }

        /// <summary>
        /// Asks the server to send a code to the registering mobile; failures are only reported to
        /// App Center, so the countdown continues either way.
        /// </summary>
        public async void SendCodeServer()
        {
            try
            {
                await CompetitionsData.CodeRegisterMobileAsync(_UserRegister.Mobile.ToString());
            }
            catch (Exception ex)
            {

                var properties = new Dictionary<string, string>
                {
                    {"RegisterStepCodeConfirm.SendCodeServer", "NotBackRequest" }
                };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
            }
        }
    }
}
