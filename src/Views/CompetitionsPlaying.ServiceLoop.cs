/*
 * Polls the backend every seven seconds while a competition is being played and shows the reply on
 * this page. Each tick reads the six player slots' ids from the touch controls. It then starts a
 * task that fetches the encrypted service-loop payload, decrypts and deserializes it, and consults
 * the local database. It hands the result to the main thread, which shows or hides the question
 * panel and paints each player's three lights. Two page fields coordinate the timer: _isTimerStart
 * says whether polling should go on, and _isTimerRunning keeps a second timer from starting; an
 * empty reply clears _isTimerStart, which ends the timer on a following tick.
 */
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
        /// Returns an already completed task, since nothing in the method body is awaited; all the
        /// polling happens inside the timer callback. Repeated calls are harmless while a timer is
        /// live, because only the first one gets past the guard.
        /// </summary>
        public async Task ServiceLoop()
        {
            // A timer still running from an earlier appearance goes on polling, so no second one
            // starts beside it.
            if (_isTimerRunning)
            {
                return;
            }
            // Set before the timer is created, so a call arriving during the first seven-second
            // wait already sees the guard. It is cleared only through the callback's return
            // statement, once _isTimerStart has become false.
            _isTimerRunning = true;
            // Device.StartTimer repeats the callback every seven seconds for as long as the
            // callback returns true. The first call comes after one interval, not immediately.
            Device.StartTimer(new TimeSpan(0, 0, 7), delegate
            {
                try
                {
                    // The slot ids are read again on every tick, so a change to a touch control's
                    // CommandParameter is picked up from the next poll. Convert.ToInt32 turns a
                    // null parameter into 0 and throws on a non-numeric one, which lands in the
                    // catch below.
                    int userid1 = Convert.ToInt32(Touch1.CommandParameter);
                    int userid2 = Convert.ToInt32(Touch2.CommandParameter);
                    int userid3 = Convert.ToInt32(Touch3.CommandParameter);
                    int userid4 = Convert.ToInt32(Touch4.CommandParameter);
                    int userid5 = Convert.ToInt32(Touch5.CommandParameter);
                    int userid6 = Convert.ToInt32(Touch6.CommandParameter);
                    // StartNew with an async delegate returns a Task<Task>. Anything thrown
                    // after the first await inside it, such as a failed request, a decrypt
                    // error or bad JSON, surfaces on that inner task and never reaches the
                    // catch below; the continuation after it reports them. The timer
                    // callback returns without waiting for the request.
                    Task.Factory.StartNew(async delegate
                    {
                        // Checked inside the task rather than before starting it. The tick after a
                        // stop therefore still schedules a task, which does nothing, and then
                        // returns false to end the timer.
                        if (_isTimerStart)
                        {
                            string res = null;
                            // A new client is created for each poll and disposed as soon as the
                            // body string has been read. GetStringAsync throws on a non-success
                            // status, which faults the task.
                            using (HttpClient httpClient = new HttpClient(new HttpClientHandler()))
                            {
                                httpClient.BaseAddress = new Uri(App.BackendUrl);
                                res = await httpClient.GetStringAsync("app/ServiceLoop");
                            }
                            // An empty or whitespace body ends play: polling is switched off and
                            // the user is sent to the profile page. Trace: tick N's request
                            // returns empty and _isTimerStart becomes false on the main thread.
                            // Tick N+1 runs, its task skips the request, and its return of false
                            // stops the timer and resets _isTimerRunning.
                            if (string.IsNullOrWhiteSpace(res))
                            {
                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    _isTimerStart = false;
                                    Navigation.PushAsync(new UserProfile());
                                });
                            }
                            else
                            {
                                // The body is encrypted JSON and must be decrypted before it is
                                // deserialized into ServiceLoopData. Its ServiceConfig,
                                // ServiceQuestion and ServiceLights drive everything below.
                                string json = SecurityEncryption.DecryptDataRijndael(res);
                                ServiceLoopData _server = JsonConvert.DeserializeObject<ServiceLoopData>(json);
                                // Both database calls are awaited, but their results are not used
                                // here. The second passes the server's TurnLightOffKeyId.
                                await App.Database.GetConfigurationFollower();
                                await App.Database.GetCheckTurnLightOffKey(_server.ServiceConfig.TurnLightOffKeyId);
                                // The local user supplies the register id that goes into the
                                // answer record below.
                                LocalUser _userreg = await App.Database.GetLocalUserAsync();
                                // Stays false unless the server reports an active question with a
                                // non-zero id, so without such a question no local check is made.
                                // Example: QuestionId 0 with ActiveQuestion true skips
                                // CheckBeforAnswer and leaves this false.
                                bool beforquestionAnswer = false;
                                if (_server.ServiceQuestion.QuestionId != 0 && _server.ServiceConfig.ActiveQuestion)
                                    beforquestionAnswer = await CompetitionClass.CheckBeforAnswer(_server.ServiceQuestion.QuestionId);
                                // Every control update is marshalled to the main thread. The
                                // values used there were computed on the background task
                                // beforehand.
                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    if (_server.ServiceConfig.ActiveQuestion)
                                    {
                                        // A question is shown only when the user has not answered
                                        // it and the panel is not already up. Repeated polls
                                        // during the same question therefore do not replay the
                                        // fade and vibration, reset the buttons, or replace
                                        // _ApiAnswer.
                                        if (!beforquestionAnswer && TopQuestions.IsVisible == false)
                                        {
                                            // A fresh answer record replaces the previous one each
                                            // time a question is shown. AnswerNumber starts at
                                            // "0", and True carries the server's correct answer.
                                            _ApiAnswer = new ApiSendUserAnswer();
                                            _ApiAnswer.CompetitionQuestionId = _server.ServiceQuestion.QuestionId.ToString();
                                            _ApiAnswer.UserRegisterId = _userreg.UserRegisterId.ToString();
                                            _ApiAnswer.AnswerNumber = "0";
                                            _ApiAnswer.True = _server.ServiceQuestion.TrueAnswer;
                                            TopLogo.IsVisible = false;
                                            TopHowAnswer.IsVisible = false;
                                            TopQuestions.IsVisible = true;
                                            // Opacity is set to 0 before FadeTo, so the panel
                                            // fades in from invisible over 2000 milliseconds
                                            // instead of appearing at full opacity. FadeTo is not
                                            // awaited.
                                            TopQuestions.Opacity = 0;
                                            TopQuestions.FadeTo(1, 2000);
                                            Vibration.Vibrate();
                                            lblQuestion.Text = _server.ServiceQuestion.Title;
                                            btn1.Text = _server.ServiceQuestion.Answer1;
                                            btn2.Text = _server.ServiceQuestion.Answer2;
                                            btn3.Text = _server.ServiceQuestion.Answer3;
                                            btn4.Text = _server.ServiceQuestion.Answer4;
                                            // All four answer buttons are enabled, whatever state
                                            // an earlier question left them in.
                                            btn1.IsEnabled = true;
                                            btn2.IsEnabled = true;
                                            btn3.IsEnabled = true;
                                            btn4.IsEnabled = true;
                                        }
                                    }
                                    else if (TopQuestions.IsVisible || TopHowAnswer.IsVisible)
                                    {
                                        // With no active question, the logo returns and both
                                        // question panels are hidden, but only if one of them was
                                        // showing, so idle polls leave the layout untouched. An
                                        // active question the user has already answered leaves the
                                        // panels as they are.
                                        TopLogo.IsVisible = true;
                                        TopQuestions.IsVisible = false;
                                        TopHowAnswer.IsVisible = false;
                                    }
                                    // Each light entry goes to the first slot whose id equals its
                                    // UserId. Because of the else-if chain, two slots with the
                                    // same id mean only the first is updated, and an entry that
                                    // matches no slot is ignored. A slot with no entry keeps its
                                    // previous images and border.
                                    foreach (ServiceLight lu in _server.ServiceLights)
                                    {
                                        if (userid1 == lu.UserId)
                                        {
                                            // Each of the three lights is green when its flag is
                                            // true and red otherwise.
                                            if (lu.LightOne)
                                                LightOneUserOne.Source = "greenalarm.png";
                                            else
                                                LightOneUserOne.Source = "redalarm.png";
                                            if (lu.LightTwo)
                                                LightTwoUserOne.Source = "greenalarm.png";
                                            else
                                                LightTwoUserOne.Source = "redalarm.png";
                                            if (lu.LightThree)
                                                LightThreeUserOne.Source = "greenalarm.png";
                                            else
                                                LightThreeUserOne.Source = "redalarm.png";
                                            // A player with all three lights off gets a red border
                                            // and a disabled touch control. The IsEnabled check
                                            // makes this happen once rather than on every poll.
                                            // Example: flags false, false, false disable Touch1; a
                                            // later poll with any flag true restores the border
                                            // and re-enables it.
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (Touch1.IsEnabled)
                                                {
                                                    ImgComp1.BorderColor = Color.Red;
                                                    Touch1.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                // Any light that is on restores the border and
                                                // enables the touch control again. Slot 1's restored
                                                // border is the green "#00f017", while slots 2 to 6
                                                // use white.
                                                ImgComp1.BorderColor = Color.FromHex("#00f017");
                                                if (!Touch1.IsEnabled)
                                                    Touch1.IsEnabled = true;
                                            }
                                        }
                                        else if (userid2 == lu.UserId)
                                        {
                                            // Slots 2 to 6 repeat slot 1's logic, each with its
                                            // own light images, border and touch control.
                                            if (lu.LightOne)
                                                LightOneUserTwo.Source = "greenalarm.png";
                                            else
                                                LightOneUserTwo.Source = "redalarm.png";
                                            if (lu.LightTwo)
                                                LightTwoUserTwo.Source = "greenalarm.png";
                                            else
                                                LightTwoUserTwo.Source = "redalarm.png";
                                            if (lu.LightThree)
                                                LightThreeUserTwo.Source = "greenalarm.png";
                                            else
                                                LightThreeUserTwo.Source = "redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (Touch2.IsEnabled)
                                                {
                                                    ImgComp2.BorderColor = Color.Red;
                                                    Touch2.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                ImgComp2.BorderColor = Color.White;
                                                if (!Touch2.IsEnabled)
                                                    Touch2.IsEnabled = true;
                                            }
                                        }
                                        else if (userid3 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                LightOneUserThree.Source = "greenalarm.png";
                                            else
                                                LightOneUserThree.Source = "redalarm.png";
                                            if (lu.LightTwo)
                                                LightTwoUserThree.Source = "greenalarm.png";
                                            else
                                                LightTwoUserThree.Source = "redalarm.png";
                                            if (lu.LightThree)
                                                LightThreeUserThree.Source = "greenalarm.png";
                                            else
                                                LightThreeUserThree.Source = "redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (Touch3.IsEnabled)
                                                {
                                                    ImgComp3.BorderColor = Color.Red;
                                                    Touch3.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                ImgComp3.BorderColor = Color.White;
                                                if (!Touch3.IsEnabled)
                                                    Touch3.IsEnabled = true;
                                            }
                                        }
                                        else if (userid4 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                LightOneUserFour.Source = "greenalarm.png";
                                            else
                                                LightOneUserFour.Source = "redalarm.png";
                                            if (lu.LightTwo)
                                                LightTwoUserFour.Source = "greenalarm.png";
                                            else
                                                LightTwoUserFour.Source = "redalarm.png";
                                            if (lu.LightThree)
                                                LightThreeUserFour.Source = "greenalarm.png";
                                            else
                                                LightThreeUserFour.Source = "redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (Touch4.IsEnabled)
                                                {
                                                    ImgComp4.BorderColor = Color.Red;
                                                    Touch4.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                ImgComp4.BorderColor = Color.White;
                                                if (!Touch4.IsEnabled)
                                                    Touch4.IsEnabled = true;
                                            }
                                        }
                                        else if (userid5 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                LightOneUserFive.Source = "greenalarm.png";
                                            else
                                                LightOneUserFive.Source = "redalarm.png";
                                            if (lu.LightTwo)
                                                LightTwoUserFive.Source = "greenalarm.png";
                                            else
                                                LightTwoUserFive.Source = "redalarm.png";
                                            if (lu.LightThree)
                                                LightThreeUserFive.Source = "greenalarm.png";
                                            else
                                                LightThreeUserFive.Source = "redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (Touch5.IsEnabled)
                                                {
                                                    ImgComp5.BorderColor = Color.Red;
                                                    Touch5.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                ImgComp5.BorderColor = Color.White;
                                                if (!Touch5.IsEnabled)
                                                    Touch5.IsEnabled = true;
                                            }
                                        }
                                        else if (userid6 == lu.UserId)
                                        {
                                            if (lu.LightOne)
                                                LightOneUserSix.Source = "greenalarm.png";
                                            else
                                                LightOneUserSix.Source = "redalarm.png";
                                            if (lu.LightTwo)
                                                LightTwoUserSix.Source = "greenalarm.png";
                                            else
                                                LightTwoUserSix.Source = "redalarm.png";
                                            if (lu.LightThree)
                                                LightThreeUserSix.Source = "greenalarm.png";
                                            else
                                                LightThreeUserSix.Source = "redalarm.png";
                                            if (!lu.LightOne && !lu.LightTwo && !lu.LightThree)
                                            {
                                                if (Touch6.IsEnabled)
                                                {
                                                    ImgComp6.BorderColor = Color.Red;
                                                    Touch6.IsEnabled = false;
                                                }
                                            }
                                            else
                                            {
                                                ImgComp6.BorderColor = Color.White;
                                                if (!Touch6.IsEnabled)
                                                    Touch6.IsEnabled = true;
                                            }
                                        }
                                    }
                                });
                            }
                        }
                    }).Unwrap().ContinueWith(t => Microsoft.AppCenter.Crashes.Crashes.TrackError(t.Exception.InnerException, new Dictionary<string, string>() { { "CompetitionsPlaying.ServiceLoop", "NotBackRequest" } }), TaskContinuationOptions.OnlyOnFaulted);
                    // The return value decides whether the timer fires again, so it mirrors
                    // _isTimerStart. Copying it into _isTimerRunning at the same time frees the
                    // guard at the top of ServiceLoop once polling stops. The value is read now,
                    // before this tick's request has finished.
                    return _isTimerRunning = _isTimerStart;
                }
                catch (Exception ex)
                {
                    // Reached only by failures in the synchronous part of the tick, such as an
                    // unconvertible CommandParameter. Asynchronous failures go to the
                    // continuation, which reports t.Exception.InnerException, the first exception
                    // that Unwrap carries over from the inner task. Both paths use the same key
                    // and value. Like the normal path, this one keeps the timer going while
                    // _isTimerStart is true, so a bad slot id is reported again on every tick.
                    Dictionary<string, string> dictionary = new Dictionary<string, string>() { { "CompetitionsPlaying.ServiceLoop", "NotBackRequest" } };
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, dictionary);
                    return _isTimerRunning = _isTimerStart;
                }
            });
        }
    }
}
