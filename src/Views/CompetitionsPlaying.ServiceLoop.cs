using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.ViewModels;
using TVCompetition.Services;

namespace TVCompetition.Views
{
    public partial class CompetitionsPlaying : ContentPage
    {
        /// <summary>
        /// Starts the seven-second polling timer and then completes at once. The returned task
        /// never waits for any polling, so callers must not treat its completion as "first
        /// state loaded".
        /// </summary>
        public async Task ServiceLoop()
        {
            // A timer still running from an earlier appearance goes on polling, so no second one
            // starts beside it.
            if (_isTimerRunning)
            {
                return;
            }
            _isTimerRunning = true;
            CompetitionsPlaying competitionsPlaying = this;
            // Device.StartTimer runs the callback on the main thread and keeps repeating
            // while it returns true. Every exit path returns _isTimerStart, so clearing
            // that flag anywhere is the only way polling stops.
            Device.StartTimer(new TimeSpan(0, 0, 7), delegate
            {
                try
                {
                    // The contestant ids are read here, on the main thread, because the
                    // CommandParameter of a view must not be touched from the background
                    // task below. Convert.ToInt32 turns a null parameter into 0 and throws
                    // FormatException on non-numeric text; that exception lands in the
                    // catch at the bottom and the tick is skipped.
                    int userid1 = Convert.ToInt32(competitionsPlaying.Touch1.CommandParameter);
                    int userid2 = Convert.ToInt32(competitionsPlaying.Touch2.CommandParameter);
                    int userid3 = Convert.ToInt32(competitionsPlaying.Touch3.CommandParameter);
                    int userid4 = Convert.ToInt32(competitionsPlaying.Touch4.CommandParameter);
                    int userid5 = Convert.ToInt32(competitionsPlaying.Touch5.CommandParameter);
                    int userid6 = Convert.ToInt32(competitionsPlaying.Touch6.CommandParameter);
                    // StartNew with an async delegate returns a Task<Task>. Anything thrown
                    // after the first await inside it, such as a failed request, a decrypt
                    // error or bad JSON, surfaces on that inner task and never reaches the
                    // catch below; the continuation after it reports them. The timer
                    // callback returns without waiting for the request.
                    Task.Factory.StartNew(async delegate
                    {
                        // The flag is checked again here because it can be cleared between
                        // the timer firing and this task starting, for example by a
                        // previous tick that navigated away.
                        if (competitionsPlaying._isTimerStart)
                        {
                            string res = null;
                            // A new client is created for each poll and disposed as soon
                            // as the body has been read. Nothing is shared between ticks.
                            using (HttpClient httpClient = new HttpClient((HttpMessageHandler)new HttpClientHandler()))
                            {
                                httpClient.BaseAddress = new Uri(App.BackendUrl);
                                // GetStringAsync throws on a non-success status, so this
                                // branch only ever sees the body of a successful response.
                                res = await httpClient.GetStringAsync("app/ServiceLoop");
                            }
                            // An empty or whitespace body is taken as the signal to leave
                            // the game page.
                            if (string.IsNullOrWhiteSpace(res))
                            {
                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    // The flag is cleared before the push so that the next
                                    // timer tick returns false and stops. The timer would
                                    // otherwise keep polling behind the profile page.
                                    competitionsPlaying._isTimerStart = false;
                                    competitionsPlaying.Navigation.PushAsync((Page)new UserProfile());
                                });
                            }
                            else
                            {
                                // The body is encrypted, so it must be decrypted before it
                                // can be parsed as JSON. Deserializing the raw response
                                // would fail.
                                string data2 = SecurityEncryption.DecryptDataRijndael(res);
                                ServiceLoopData _server = JsonConvert.DeserializeObject<ServiceLoopData>(data2);
                                // The results of these two database calls are not used in
                                // this method. They are still awaited one after another,
                                // before the user lookup.
                                await App.Database.GetConfigurationFollower();
                                await App.Database.GetCheckTurnLightOffKey(_server.ServiceConfig.TurnLightOffKeyId);
                                LocalUser _userreg = await App.Database.GetLocalUserAsync();
                                bool beforquestionAnswer = false;
                                // The server is asked whether this user has already
                                // answered only when a question is both present (id not 0)
                                // and active. Otherwise beforquestionAnswer stays false.
                                if (_server.ServiceQuestion.QuestionId != 0 && _server.ServiceConfig.ActiveQuestion)
                                    beforquestionAnswer = await CompetitionClass.CheckBeforAnswer(_server.ServiceQuestion.QuestionId);
                                // Every UI change below is marshaled back to the main
                                // thread, because this code runs on a background task.
                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    if (_server.ServiceConfig.ActiveQuestion)
                                    {
                                        // The question is shown only if the user has not
                                        // answered it and the question panel is hidden.
                                        // Without the visibility check, each seven-second
                                        // poll would reset the answer, the texts and the
                                        // fade while the user is reading.
                                        if (!beforquestionAnswer && competitionsPlaying.TopQuestions.IsVisible == false)
                                        {
                                            // A fresh static answer is started for each newly
                                            // shown question. AnswerNumber "0" means nothing has
                                            // been chosen yet. The correct answer is copied from
                                            // the server here.
                                            CompetitionsPlaying._ApiAnswer = new ApiSendUserAnswer();
                                            CompetitionsPlaying._ApiAnswer.CompetitionQuestionId = _server.ServiceQuestion.QuestionId.ToString();
                                            CompetitionsPlaying._ApiAnswer.UserRegisterId = _userreg.UserRegisterId.ToString();
                                            CompetitionsPlaying._ApiAnswer.AnswerNumber = "0";
                                            CompetitionsPlaying._ApiAnswer.True = _server.ServiceQuestion.TrueAnswer;
                                            competitionsPlaying.TopLogo.IsVisible = false;
                                            competitionsPlaying.TopHowAnswer.IsVisible = false;
                                            competitionsPlaying.TopQuestions.IsVisible = true;
                                            // Opacity is set to 0 before the panel fades in, so
                                            // it animates from invisible to opaque over 2000 ms.
                                            // The fade is not awaited, and the texts are filled
                                            // while it runs.
                                            competitionsPlaying.TopQuestions.Opacity = 0.0;
                                            competitionsPlaying.TopQuestions.FadeTo(1.0, 2000U, (Easing)null);
                                            Vibration.Vibrate();
                                            competitionsPlaying.lblQuestion.Text = _server.ServiceQuestion.Title;
                                            competitionsPlaying.btn1.Text = _server.ServiceQuestion.Answer1;
                                            competitionsPlaying.btn2.Text = _server.ServiceQuestion.Answer2;
                                            competitionsPlaying.btn3.Text = _server.ServiceQuestion.Answer3;
                                            competitionsPlaying.btn4.Text = _server.ServiceQuestion.Answer4;
                                            // All four buttons are enabled again, because a
                                            // previous question may have left them disabled.
                                            competitionsPlaying.btn1.IsEnabled = true;
                                            competitionsPlaying.btn2.IsEnabled = true;
                                            competitionsPlaying.btn3.IsEnabled = true;
                                            competitionsPlaying.btn4.IsEnabled = true;
                                        }
                                    }
                                    else if (competitionsPlaying.TopQuestions.IsVisible || competitionsPlaying.TopHowAnswer.IsVisible)
                                    {
                                        competitionsPlaying.TopLogo.IsVisible = true;
                                        competitionsPlaying.TopQuestions.IsVisible = false;
                                        competitionsPlaying.TopHowAnswer.IsVisible = false;
                                    }
                                    // Each light record is matched by UserId against the
                                    // six ids read at the start of the tick. Because this
                                    // is an else-if chain, a record updates only the first
                                    // slot with that id. For example, if two slots both
                                    // hold 0, only slot one changes. Slots with no
                                    // matching record keep their previous images.
                                    foreach (ServiceLight lu in (IEnumerable<ServiceLight>)_server.ServiceLights)
                                    {
                                        if (userid1 == lu.UserId)
                                        {
                                            // Each light image is set on every poll, to green
                                            // for on and red for off, so the images always
                                            // reflect the latest server state.
                                            if (lu.LightOne)
                                                competitionsPlaying.LightOneUserOne.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightOneUserOne.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightTwo)
                                                competitionsPlaying.LightTwoUserOne.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightTwoUserOne.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightThree)
                                                competitionsPlaying.LightThreeUserOne.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightThreeUserOne.Source = (ImageSource)"redalarm.png";
                                            // All three lights off disables the contestant. The
                                            // IsEnabled check makes the red border and the
                                            // disable happen only on the transition, not on
                                            // every poll.
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (competitionsPlaying.Touch1.IsEnabled)
                                                {
                                                    competitionsPlaying.ImgComp1.BorderColor = Color.Red;
                                                    competitionsPlaying.Touch1.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                // Any light still on re-enables a contestant who was
                                                // disabled earlier, so the server can bring a
                                                // contestant back.
                                                competitionsPlaying.ImgComp1.BorderColor = Color.FromHex("#00f017");
                                                if (!competitionsPlaying.Touch1.IsEnabled)
                                                    competitionsPlaying.Touch1.IsEnabled = true;
                                            }
                                        }
                                        else if (userid2 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                competitionsPlaying.LightOneUserTwo.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightOneUserTwo.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightTwo)
                                                competitionsPlaying.LightTwoUserTwo.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightTwoUserTwo.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightThree)
                                                competitionsPlaying.LightThreeUserTwo.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightThreeUserTwo.Source = (ImageSource)"redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (competitionsPlaying.Touch2.IsEnabled)
                                                {
                                                    competitionsPlaying.ImgComp2.BorderColor = Color.Red;
                                                    competitionsPlaying.Touch2.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                competitionsPlaying.ImgComp2.BorderColor = Color.White;
                                                if (!competitionsPlaying.Touch2.IsEnabled)
                                                    competitionsPlaying.Touch2.IsEnabled = true;
                                            }
                                        }
                                        else if (userid3 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                competitionsPlaying.LightOneUserThree.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightOneUserThree.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightTwo)
                                                competitionsPlaying.LightTwoUserThree.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightTwoUserThree.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightThree)
                                                competitionsPlaying.LightThreeUserThree.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightThreeUserThree.Source = (ImageSource)"redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (competitionsPlaying.Touch3.IsEnabled)
                                                {
                                                    competitionsPlaying.ImgComp3.BorderColor = Color.Red;
                                                    competitionsPlaying.Touch3.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                competitionsPlaying.ImgComp3.BorderColor = Color.White;
                                                if (!competitionsPlaying.Touch3.IsEnabled)
                                                    competitionsPlaying.Touch3.IsEnabled = true;
                                            }
                                        }
                                        else if (userid4 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                competitionsPlaying.LightOneUserFour.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightOneUserFour.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightTwo)
                                                competitionsPlaying.LightTwoUserFour.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightTwoUserFour.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightThree)
                                                competitionsPlaying.LightThreeUserFour.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightThreeUserFour.Source = (ImageSource)"redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (competitionsPlaying.Touch4.IsEnabled)
                                                {
                                                    competitionsPlaying.ImgComp4.BorderColor = Color.Red;
                                                    competitionsPlaying.Touch4.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                competitionsPlaying.ImgComp4.BorderColor = Color.White;
                                                if (!competitionsPlaying.Touch4.IsEnabled)
                                                    competitionsPlaying.Touch4.IsEnabled = true;
                                            }
                                        }
                                        else if (userid5 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                competitionsPlaying.LightOneUserFive.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightOneUserFive.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightTwo)
                                                competitionsPlaying.LightTwoUserFive.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightTwoUserFive.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightThree)
                                                competitionsPlaying.LightThreeUserFive.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightThreeUserFive.Source = (ImageSource)"redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (competitionsPlaying.Touch5.IsEnabled)
                                                {
                                                    competitionsPlaying.ImgComp5.BorderColor = Color.Red;
                                                    competitionsPlaying.Touch5.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                competitionsPlaying.ImgComp5.BorderColor = Color.White;
                                                if (!competitionsPlaying.Touch5.IsEnabled)
                                                    competitionsPlaying.Touch5.IsEnabled = true;
                                            }
                                        }
                                        else if (userid6 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                competitionsPlaying.LightOneUserSix.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightOneUserSix.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightTwo)
                                                competitionsPlaying.LightTwoUserSix.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightTwoUserSix.Source = (ImageSource)"redalarm.png";
                                            if (lu.LightThree)
                                                competitionsPlaying.LightThreeUserSix.Source = (ImageSource)"greenalarm.png";
                                            else
                                                competitionsPlaying.LightThreeUserSix.Source = (ImageSource)"redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (competitionsPlaying.Touch6.IsEnabled)
                                                {
                                                    competitionsPlaying.ImgComp6.BorderColor = Color.Red;
                                                    competitionsPlaying.Touch6.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                competitionsPlaying.ImgComp6.BorderColor = Color.White;
                                                if (!competitionsPlaying.Touch6.IsEnabled)
                                                    competitionsPlaying.Touch6.IsEnabled = true;
                                            }
                                        }
                                    }
                                });
                            }
                        }
                    }).Unwrap().ContinueWith(t => Microsoft.AppCenter.Crashes.Crashes.TrackError(t.Exception.InnerException, new Dictionary<string, string>() { { "CompetitionsPlaying.ServiceLoop", "NotBackRequest" } }), TaskContinuationOptions.OnlyOnFaulted);
                    // This return value decides whether the timer fires again in seven
                    // seconds.
                    return competitionsPlaying._isTimerRunning = competitionsPlaying._isTimerStart;
                }
                catch (Exception ex)
                {
                    // The property tags the error in App Center as coming from this
                    // polling loop. Only errors thrown synchronously in this tick are
                    // reported here.
                    Dictionary<string, string> dictionary = new Dictionary<string, string>() { { "CompetitionsPlaying.ServiceLoop", "NotBackRequest" } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, (IDictionary<string, string>)dictionary);
                    // Polling keeps going after a reported error, as long as the flag is
                    // still set.
                    return competitionsPlaying._isTimerRunning = competitionsPlaying._isTimerStart;
                }
            });
        }
    }
}
