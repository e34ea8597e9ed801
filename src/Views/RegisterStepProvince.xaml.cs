/*
 * Handles the province step of a registration flow. On appearing it requires internet access,
 * reads the UserRegister handed over as BindingContext and goes to the name step if no name is
 * set. Choosing a province stores it on that object and pushes the mobile step with the same
 * object. Exceptions are sent to App Center Crashes instead of being shown.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using TVCompetition.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterStepProvince : ContentPage
    {
        public UserRegister _apiUserRegister;
        public bool IsConnected { get => Connectivity.NetworkAccess == NetworkAccess.Internet; }
        public RegisterStepProvince()
        {
            InitializeComponent();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (IsConnected)
            {
                try
                {
                    // A context that is not a UserRegister gives null here, so the Name check
                    // throws and lands in the catch below.
                    _apiUserRegister = BindingContext as UserRegister;
                    if (_apiUserRegister.Name == null)
                    {
                        Navigation.PushAsync(new RegisterStepName());
                    }
                    else
                    {
                        PickerProvince.Title = "";
                    }

                }
                catch (Exception ex)
                {
                    var attributes = new Dictionary<string, string> {
                    { "RegisterStepProvince.OnAppearing", "NotBackRequest" }
                    };
                    Crashes.TrackError(ex, attributes);
                }
            }
            else
            {
                Navigation.PushAsync(new InternetAccess());
            }
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (Picker)sender;
                int selectedIndex = picker.SelectedIndex;

                // An index of -1 means no selection, so nothing is stored and no page is pushed.
                if (selectedIndex != -1)
                {
                    _apiUserRegister.Province = picker.Items[selectedIndex];
                    // The same instance travels on, carrying the name and province to the next
                    // step.
                    Navigation.PushAsync(new RegisterStepMobile { BindingContext = _apiUserRegister });
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> {
                    { "RegisterStepProvince.Picker_SelectedIndexChanged", "NotBackRequest" }
                    };
                Crashes.TrackError(ex, attributes);
            }
        }
    }
}
