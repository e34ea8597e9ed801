using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Push;
using System;
using System.IO;
using TVCompetition.Data;
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TVCompetition
{
    public partial class App : Application
    {
        public static string BackendUrl = "https://quiz-backend.example/api/";
        public static int TimeOutSeconds = 2;
        /// <summary>
        /// Backing field for Database; it stays null until Database is first read.
        /// </summary>
        private static CompetitionDatabase database;
        /// <summary>
        /// Builds the database file path under LocalApplicationData on first access, then returns
        /// that same instance on every later read.
        /// </summary>
        public static CompetitionDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new CompetitionDatabase(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Competition.db3")
                          );
                }
                return database;
            }


        }

        public App()
        {
            InitializeComponent();

            // Wrapping Intro in a NavigationPage gives later pages a stack to push onto.
            MainPage = new NavigationPage(new Intro());
        }

        protected override void OnStart()
        {
            // One semicolon-separated string carries a key per platform, and Analytics, Crashes
            // and Push start together.
            AppCenter.Start("android=<ANDROID_APP_SECRET>;" +
                "ios=<IOS_APP_SECRET>;",
                typeof(Analytics), typeof(Crashes), typeof(Push));
        }

        /// <summary>
        /// Nothing is saved on sleep or restored on resume.
        /// </summary>
        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
