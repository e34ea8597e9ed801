/*
 * Retry page reached from Intro when there is no internet access: its button pushes a fresh Intro
 * once the device reports internet access, and otherwise does nothing.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InternetAccess : ContentPage
    {
        /// <summary>
        /// This is re-read on every access, so each retry tap sees the current network state.
        /// </summary>
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public InternetAccess()
        {
            InitializeComponent();
        }

        //Retry
        private void Button_Clicked(object sender, EventArgs e)
        {
            //Check Internet Connection
            if (IsConnected)
            {
                Navigation.PushAsync(new Intro());
            }
        }
    }
}
