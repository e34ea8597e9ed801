/*
 * Handles the mobile-number step of a registration flow that serves both new sign-ups and
 * returning users, chosen by the BeforRegister flag on the UserRegister passed in as
 * BindingContext. OnAppearing stores that object in _ApiUserRegister and may redirect to the name
 * step or an offline page, so it must run before the button handler uses the field. NextPhoneStep
 * validates the number, asks CompetitionsData whether it is already registered, and either shows
 * an error or pushes RegisterStepCodeConfirm with the same updated object.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using TVCompetition.Models;
using TVCompetition.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterStepMobile : ContentPage
    {
        /// <summary>
        /// Assigned by OnAppearing, then read and updated by NextPhoneStep before it becomes the
        /// next page's BindingContext.
        /// </summary>
        public UserRegister _ApiUserRegister;

        public bool IsConnected
        {
            get
            {
                // Only full internet access counts, so local-only or any other NetworkAccess value
                // makes this false and sends OnAppearing to the InternetAccess page.
                return Connectivity.NetworkAccess == NetworkAccess.Internet;
            }
        }


        public RegisterStepMobile()
        {
            InitializeComponent();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resets the busy state each time the page shows, including on return from a later
            // page, so the button can be used again.
            activity.IsEnabled = false;
            activity.IsVisible = false;
            activity.IsRunning = false;
            NextPhonePage.IsEnabled = true;

            if (IsConnected)
            {
                try
                {
                    lblErrorPhone.IsVisible = false;
                    // The field ends up null when BindingContext is not a UserRegister, and the
                    // next line then throws into the catch below.
                    _ApiUserRegister = BindingContext as UserRegister;
                    // For a new sign-up, the name step is pushed unless Name and Province are both
                    // already set, which is the case when coming back from that step.
                    if (_ApiUserRegister.BeforRegister == false)
                    {
                        if(_ApiUserRegister.Name != null && _ApiUserRegister.Province != null)
                        {
                            return;
                        }
                        Navigation.PushAsync(new RegisterStepName());
                    }

                  

                }
                catch (Exception ex)
                {
                    Dictionary<string, string> attributes = new Dictionary<string, string>()
                    {
                        { nameof(RegisterStepMobile)+"."+nameof(OnAppearing),
                            "NotBackRequest"}
                    };

                    // Errors are logged to App Center with the method name as the attribute key,
                    // and the page stays as it is.
                    Crashes.TrackError(ex, attributes);

                }
            }
            else
            {
                Navigation.PushAsync(new InternetAccess());
            }







        }

        private async void NextPhoneStep(object sender, EventArgs e)
        {
            activity.IsRunning = true;
            activity.IsEnabled = true;
            activity.IsVisible = true;
            // Disabling the button while the lookup runs keeps a second tap from starting a
            // parallel request.
            NextPhonePage.IsEnabled = false;
            try
            {
                lblErrorPhone.IsVisible = false;

                if (EntryMobile.Text == null | EntryMobile.Text == "")
                {
                    lblErrorPhone.Text = "شماره همراه را وارد نمایید";
                    lblErrorPhone.IsVisible = true;
                    NextPhonePage.IsEnabled = true;
                    activity.IsRunning = false;
                    activity.IsEnabled = false;
                    activity.IsVisible = false;
                    return;
                }

                // Requires exactly eleven digits and nothing else, so 09121234567 passes, while
                // +989121234567 (thirteen characters with a plus sign) or a ten-digit number
                // fails.
                Regex CheckMobile = new Regex("^[0-9]{11}$");
                if (CheckMobile.IsMatch(EntryMobile.Text))
                {
                    // اگر بعد ورود باشد بررسی کنیم که 
                    //کاربر ثبت نام شده یا خیر
                    LocalUser DuplicatRegister = await CompetitionsData.CheckDuplicatRegisterAsync(EntryMobile.Text);
                    if (_ApiUserRegister.BeforRegister == true)
                    {
                        // An id of 0 means the lookup found no account, and a returning user
                        // without an account cannot continue.
                        if (DuplicatRegister.UserRegisterId == 0)
                        {
                            lblErrorPhone.Text = "این شماره قبلا ثبت نام نشده است";
                            lblErrorPhone.IsVisible = true;
                            NextPhonePage.IsEnabled = true;
                            activity.IsRunning = false;
                            activity.IsEnabled = false;
                            activity.IsVisible = false;
                            return;
                        }
                        // Copies the stored account details into the shared object so later pages
                        // see the existing user's id, score and activity.
                        _ApiUserRegister.UserRegisterId = DuplicatRegister.UserRegisterId;
                        _ApiUserRegister.Name = DuplicatRegister.UserName;
                        _ApiUserRegister.Mobile = EntryMobile.Text;
                        _ApiUserRegister.Score = DuplicatRegister.Score;
                        _ApiUserRegister.CountActivity = DuplicatRegister.CountCompetitionActivity;
                        _ApiUserRegister.LastQuizPackId = DuplicatRegister.LastQuizPackId;
                        _ApiUserRegister.LastActiveTime = DuplicatRegister.LastActivityTime;

                        await Navigation.PushAsync(new RegisterStepCodeConfirm
                        {
                            BindingContext = _ApiUserRegister
                        });
                    }
                    else
                    {
                        //بررسی ثبت نام قبلی
                        if (DuplicatRegister.UserRegisterId == 0)
                        {
                            // A new sign-up continues only when the number is unused; otherwise
                            // the else branch reports it as taken.
                            _ApiUserRegister.Mobile = EntryMobile.Text;
                            await Navigation.PushAsync(new RegisterStepCodeConfirm
                            {
                                BindingContext = _ApiUserRegister
                            });

                        }
                        else
                        {
                            lblErrorPhone.Text = "این شماره قبلا ثبت نام شده است";
                            lblErrorPhone.IsVisible = true;
                            NextPhonePage.IsEnabled = true;
                            activity.IsRunning = false;
                            activity.IsEnabled = false;
                            activity.IsVisible = false;
                        }

                    }



                }
                else
                {
                    lblErrorPhone.Text = "شماره همراه اشتباه است";
                    lblErrorPhone.IsVisible = true;
                    NextPhonePage.IsEnabled = true;
                    activity.IsRunning = false;
                    activity.IsEnabled = false;
                    activity.IsVisible = false;
                }







            }

            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>()
                    {
                        { nameof(RegisterStepMobile)+"."+nameof(NextPhoneStep),
                            "NotBackRequest"}
                    };
                Crashes.TrackError(ex, attributes);

                // Restores the button and hides the spinner so the user can retry after a failed
                // lookup or navigation.
                NextPhonePage.IsEnabled = true;
                activity.IsRunning = false;
                activity.IsEnabled = false;
                activity.IsVisible = false;
            }
        }
    }
}
