using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TVCompetition.ViewModels;
using TVCompetition.Models;
using System.Globalization;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;

namespace TVCompetition.Views
{
    public partial class CompetitionsPlaying : ContentPage
    {
        /// <summary>
        /// ادامه سوال جواب ندادن به فراخوانی بازگشت
        /// </summary>
        private async void Button_Clicked4(object sender, EventArgs e)
        {
            //توقف نمایش گزینه های پاسخ
            btn1.IsEnabled = false;
            btn2.IsEnabled = false;
            btn3.IsEnabled = false;
            btn4.IsEnabled = false;

            // On any failure, the error is reported and the answer buttons are enabled again so
            // the player can retry. On success they stay disabled.
            try
            {
                // انتخاب شماره جواب در 
                _ApiAnswer.AnswerNumber = "4";

                // فراخوانی اطلاعات  محلی کاربر
                var LocalUserData = Task.Run(async () => { return await App.Database.GetLocalUserAsync(); }).Result;

                // A wrong answer only costs points when the score is at least 10, so the score
                // never goes below zero. Below that, the profile is left unchanged: no date stamp
                // and no update.
                if (_ApiAnswer.True == "4") // بررسی جواب صحیح و افزودن امتیاز
                {
                    // شمارش فعالیت ها و امتیاز ها
                    LocalUserData.Score += 10;
                    // Each answer counts as one more activity.
                    LocalUserData.CountCompetitionActivity += 1;

                    // تحیه تاریخ فعالیت
                    PersianCalendar pc = new PersianCalendar();
                    DateTime CurD = DateTime.Now;
                    // The date has no zero padding, so the 5th of the 3rd month of 1398 gives
                    // "1398/3/5". Compared as text, such dates do not sort in calendar order.
                    string CurrentDate = String.Format("{0}/{1}/{2}", pc.GetYear(CurD), pc.GetMonth(CurD), pc.GetDayOfMonth(CurD));
                    LocalUserData.LastActivityTime = CurrentDate;

                    LocalUserData.Rating = "0";

                    // بروز رسانی  اطلاعاتی کاربر باتاریج بروزرسانی
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }
                else if (LocalUserData.Score >= 10) // بررسی جواب غلط و کم کردن امتیاز
                {
                    // شمارش فعالیت ها و امتیاز ها
                    LocalUserData.Score -= 10;
                    LocalUserData.CountCompetitionActivity += 1;

                    // تحیه تاریخ فعالیت
                    PersianCalendar pc = new PersianCalendar();
                    DateTime CurD = DateTime.Now;
                    string CurrentDate = String.Format("{0}/{1}/{2}", pc.GetYear(CurD), pc.GetMonth(CurD), pc.GetDayOfMonth(CurD));
                    LocalUserData.LastActivityTime = CurrentDate;
                    LocalUserData.Rating = "0";

                    // بروز رسانی  اطلاعاتی کاربر باتاریج بروزرسانی
                    await App.Database.UpdateLocalUserAsync(LocalUserData);
                }

                var Check = new CheckAnswerQuestions();
                // Convert.ToInt32 throws on text that is not a number. That lands in the catch
                // block, which skips recording the answer and the animation.
                Check.CompetitionQuestionId = Convert.ToInt32(_ApiAnswer.CompetitionQuestionId);

                // اطلاعات ساخته شده
                Task.Run(async () => { await App.Database.InsertAnswerAsync(Check); }).Wait();

                // اجرای افکت انیمیشن بازگشت به قبل و معکوس
                await TopQuestions.FadeTo(0, 250, null);
                //غیر فعال سازی ستون بالا شامل سوال وجوایز
                TopQuestions.IsVisible = false;
                //فعال سازی ستون بالا شامل لوگو
                TopLogo.IsVisible = true;
                //انیمیشنی ظهوررر عالی
                TopLogo.Opacity = 0;
                await TopLogo.FadeTo(1, 1000);

                //فعال سازی ستون بالا شامل بیا با هم بازی کریم
                TopHowAnswer.IsVisible = true;
                TopHowAnswer.Opacity = 0;
                await TopHowAnswer.FadeTo(1, 2000);
            }
            catch (Exception ex)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "Questions."+ nameof(Button_Clicked4), "NotBackRequest"}
                };

                Crashes.TrackError(ex, attributes);

                btn1.IsEnabled = true;
                btn2.IsEnabled = true;
                btn3.IsEnabled = true;
                btn4.IsEnabled = true;
            }
        }
    }
}
