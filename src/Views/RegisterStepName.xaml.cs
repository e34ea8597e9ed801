/*
 * Collects the user's nickname during registration. When the page appears it resets the form and,
 * if online, starts a fresh UserRegister; otherwise it opens InternetAccess. Continue only
 * validates the entry and switches LoadingToggleName on. The toggle's Toggled handler then does
 * the server check: it shows an error if the name is taken, or stores the name and pushes
 * RegisterStepProvince. The shared _apiUserRegister travels to later pages as their
 * BindingContext.
 */
using System;
using System.Collections.Generic;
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
    public partial class RegisterStepName : ContentPage
    {
        /// <summary>
        /// Recreated on every online appearance, so coming back to this page discards values
        /// gathered earlier.
        /// </summary>
        public UserRegister _apiUserRegister;

        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public RegisterStepName()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the hardware back button to its default handling.
            return false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The click handlers disable these buttons before navigating, so they must be
            // re-enabled when the user returns.
            btnContinueRegister.IsEnabled = true;
            btnbeforeRegister.IsEnabled = true;
            lblErrorName.Text = "";
            lblErrorName.IsVisible = false;

            if (IsConnected)
            {
                _apiUserRegister = new UserRegister();
                YourName.Text = null;
                BezanLoadingName.IsVisible = false;
                BezanLoadingName.IsEnabled = false;
                BezanLoadingName.IsRunning = false;
                // Setting the toggle to false also raises Toggled, but the handler ignores false
                // values.
                LoadingToggleName.IsToggled = false;
            }
            else
            {
                // Not awaited, so OnAppearing returns before the push completes.
                Navigation.PushAsync(new InternetAccess());
            }
        }

        private void BtnContinue(object sender, EventArgs e)
        {
            btnContinueRegister.IsEnabled = false;
            lblErrorName.Text = "";
            lblErrorName.IsVisible = false;
            try
            {
                #region Check Entry

                // Only null or empty text is rejected; whitespace-only names pass through to the
                // server check.
                if (YourName.Text == null || YourName.Text == "")
                {
                    DisplayAlert("", "نام مستعار خود را وارد نمایید", "متوجه شدم");
                    btnContinueRegister.IsEnabled = true;
                    return;
                }

                #endregion

                #region Checkin Name Exist or Not

                // Turning the toggle on is what starts the name check in LoadingToggle_Toggled.
                // Continue stays disabled until that check reports a taken name.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    LoadingToggleName.IsToggled = true;
                });

                #endregion

            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception, new Dictionary<string, string>()
                {
                    {
                        "RegisterStepName.BtnContinue","NotBackRequest"
                    }
                });
                btnContinueRegister.IsEnabled = true;
            }
        }

        private void BeforRegister(object sender, EventArgs e)
        {
            btnbeforeRegister.IsEnabled = false;
            try
            {
                // Flags the shared registration object before it is handed to RegisterStepMobile
                // as its binding context.
                _apiUserRegister.BeforRegister = true;
                Navigation.PushAsync(new RegisterStepMobile { BindingContext = _apiUserRegister });
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception, new Dictionary<string, string>()
                {
                    {
                        "RegisterStepName.BeforRegister","NotBackRequest"
                    }
                });
                btnbeforeRegister.IsEnabled = true;
            }
        }

        private async void LoadingToggle_Toggled(object sender, ToggledEventArgs e)
        {
            if (IsConnected)
            {
                // Only a switch to true runs the check. When offline, the else branch navigates
                // away for either value.
                if (e.Value)
                {
                    string _name = YourName.Text;
                    await LoadingActiveStart();
                    // A true result means the nickname is already registered.
                    var checkerName = await CompetitionsData.CheckNameClient(_name);
                    if (checkerName)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            btnContinueRegister.IsEnabled = true;
                            await LoadingActiveStop();
                            lblErrorName.Text = "نام مستعار قبلا ثبت شده است";
                            lblErrorName.IsVisible = true;
                            // Turning the toggle back off lets the next Continue press change it
                            // to true again and re-raise Toggled.
                            LoadingToggleName.IsToggled = false;
                        });
                    }
                    else
                    {
                        await LoadingActiveStop();
                        // The name is stored only after the server reports it free.
                        _apiUserRegister.Name = _name;
                        await Navigation.PushAsync(new RegisterStepProvince { BindingContext = _apiUserRegister });
                    }
                }
            }
            else
            {
                await Navigation.PushAsync(new InternetAccess());
            }
        }

        /// <summary>
        /// Posts the change to the main thread without waiting, so the returned task completes
        /// before the indicator is actually shown.
        /// </summary>
        private async Task LoadingActiveStart()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                BezanLoadingName.IsVisible = true;
                BezanLoadingName.IsEnabled = true;
                BezanLoadingName.IsRunning = true;
            });
        }
        private async Task LoadingActiveStop()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                BezanLoadingName.IsVisible = false;
                BezanLoadingName.IsEnabled = false;
                BezanLoadingName.IsRunning = false;
            });
        }
    }
}
