/*
 * Keeps a live competition page in step with the backend and lets the player vote for a
 * competitor. PollServiceLoop fetches and decrypts the current game state in the background. Then,
 * on the main thread, it either raises the question panel with the server's question and four
 * answers or returns the top area to the logo. It also paints three green or red lights for each
 * of six competitor slots, whose ids sit in the CommandParameter of Touch1 to Touch6, and disables
 * a slot whose lights are all red. Touch1_Completed acts only while the TopHowAnswer panel is
 * visible: it sends the tapped competitor's id and returns the top area to the logo. The
 * _isTimerStart flag gates each poll, and both methods read and change the visibility of TopLogo,
 * TopQuestions and TopHowAnswer.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TouchEffect;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    public partial class CompetitionsPlaying : ContentPage
    {
        /// <summary>
        /// Runs one poll and returns _isTimerStart as it stands when the background work is
        /// scheduled, not after it finishes. A poll that clears the flag on an empty response
        /// therefore only changes what the next call returns. Because the fetch runs in the
        /// background, polls started in quick succession can overlap.
        /// </summary>
        bool PollServiceLoop()
        {

            try
            {
                // The six competitor ids are read on the calling thread before the task starts, so
                // the task compares against these captured values. A null CommandParameter
                // converts to 0, and a non-numeric one throws here and is caught below.
                int userid1 = Convert.ToInt32(Touch1.CommandParameter);
                int userid2 = Convert.ToInt32(Touch2.CommandParameter);
                int userid3 = Convert.ToInt32(Touch3.CommandParameter);
                int userid4 = Convert.ToInt32(Touch4.CommandParameter);
                int userid5 = Convert.ToInt32(Touch5.CommandParameter);
                int userid6 = Convert.ToInt32(Touch6.CommandParameter);
                // The async lambda runs on a worker thread, so every control change below goes
                // through BeginInvokeOnMainThread. The try/catch around this call only covers the
                // id conversions and starting the task. Exceptions thrown after the first await
                // stay inside the returned task; the continuation after it reports them.
                System.Threading.Tasks.Task.Factory.StartNew(async () =>
                {

                    // The flag is read again when the task actually runs, so clearing it between
                    // scheduling and running skips the request and leaves the page untouched.
                    if (_isTimerStart == true)
                    {
                        string response = null;
                        // A new client and handler are made for each poll and disposed as soon as
                        // the body string is read; BaseAddress makes the relative path resolve
                        // against App.BackendUrl.
                        using (var client = new HttpClient(new HttpClientHandler()))
                        {
                            client.BaseAddress = new Uri(App.BackendUrl);
                            // A non-success status makes GetStringAsync throw, which faults the
                            // task and ends this poll before any change to the page.
                            response = await client.GetStringAsync("app/ServiceLoop");

                        }
                        // An empty or whitespace body is treated as the game having stopped: the
                        // flag is turned off and UserProfile is pushed, while the lights and
                        // question panel are left as they were.
                        if (string.IsNullOrWhiteSpace(response))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                _isTimerStart = false;
                                 Navigation.PushAsync(new UserProfile());
                            });
                            return;
                        }
                        // The body is decrypted to JSON before deserializing into ServiceLoopData;
                        // a failure in either step faults the task, so no UI change happens for
                        // this poll.
                        string json = SecurityEncryption.DecryptDataRijndael(response);
                        ServiceLoopData _server = JsonConvert.DeserializeObject<ServiceLoopData>(json);
                        // Both database calls are awaited only for their effects, since their
                        // results are not used here. They complete before any question or light is
                        // applied.
                        await App.Database.GetConfigurationFollower();
                        await App.Database.GetCheckTurnLightOffKey(_server.ServiceConfig.TurnLightOffKeyId);

                        // _userreg supplies UserRegisterId for the pending answer record; it is
                        // loaded on every poll, even when no question is shown.
                        LocalUser _userreg = await App.Database.GetLocalUserAsync();
                        // This stays false when no question is active or QuestionId is 0, so the
                        // panel check below then depends only on whether TopQuestions is already
                        // visible.
                        bool beforquestionAnswer = false;
                        if (_server.ServiceQuestion.QuestionId != 0 && _server.ServiceConfig.ActiveQuestion == true)
                        {
                            // Asks CompetitionClass whether this question was already answered, so
                            // a question the player answered is not raised again on later polls.
                            beforquestionAnswer = await CompetitionClass.CheckBeforAnswer(_server.ServiceQuestion.QuestionId);
                        }
                        // All UI changes for this poll happen in this one main-thread callback,
                        // using the captured _server, beforquestionAnswer and _userreg.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // With a question active, the panel is set up only once per question,
                            // because later polls find TopQuestions visible and skip it. For
                            // example, the first poll that sees question 7 active and unanswered
                            // shows it; the next poll with question 7 still active leaves the
                            // player's screen alone.
                            if (_server.ServiceConfig.ActiveQuestion == true)
                            {
                                if (beforquestionAnswer == false && TopQuestions.IsVisible == false)
                                {
                                    // _ApiAnswer is replaced with a fresh record for this
                                    // question. AnswerNumber starts as "0" and True holds the
                                    // server's TrueAnswer.
                                    _ApiAnswer = new ApiSendUserAnswer();
                                    _ApiAnswer.CompetitionQuestionId = _server.ServiceQuestion.QuestionId.ToString();
                                    _ApiAnswer.UserRegisterId = _userreg.UserRegisterId.ToString();
                                    _ApiAnswer.AnswerNumber = "0";
                                    _ApiAnswer.True = _server.ServiceQuestion.TrueAnswer;

                                    // The question panel replaces both the logo and the voting
                                    // panel. It starts transparent and fades in over 2000 ms
                                    // without being awaited, and the device vibrates to alert the
                                    // player.
                                    TopLogo.IsVisible = false;
                                    TopHowAnswer.IsVisible = false;
                                    TopQuestions.IsVisible = true;
                                    TopQuestions.Opacity = 0;
                                    TopQuestions.FadeTo(1, 2000);
                                    Vibration.Vibrate();
                                    lblQuestion.Text = _server.ServiceQuestion.Title;
                                    btn1.Text = _server.ServiceQuestion.Answer1;
                                    btn2.Text = _server.ServiceQuestion.Answer2;
                                    btn3.Text = _server.ServiceQuestion.Answer3;
                                    btn4.Text = _server.ServiceQuestion.Answer4;
                                    // The four answer buttons are re-enabled for each newly shown
                                    // question.
                                    btn1.IsEnabled = true;
                                    btn2.IsEnabled = true;
                                    btn3.IsEnabled = true;
                                    btn4.IsEnabled = true;
                                }


                            }
                            else
                            {
                                // With no active question, the top area goes back to the logo, but
                                // only if a question or voting panel is showing, so an idle poll
                                // leaves the logo as it is.
                                if (TopQuestions.IsVisible == true || TopHowAnswer.IsVisible == true)
                                {
                                    TopLogo.IsVisible = true;
                                    TopQuestions.IsVisible = false;
                                    TopHowAnswer.IsVisible = false;
                                }
                            }
                            // Each light entry updates at most one slot: the first one, in the
                            // else-if chain, whose captured id equals its UserId. Entries matching
                            // no slot are ignored, and slots with no entry keep their last images
                            // and border. The six branches repeat the same steps for slots one to
                            // six.
                            foreach (var item in _server.ServiceLights)
                            {
                                if (userid1 == item.UserId)
                                {
                                    // Each of the three lights shows greenalarm.png when true and
                                    // redalarm.png otherwise.
                                    if (item.LightOne == true)
                                    {

                                        LightOneUserOne.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightOneUserOne.Source = "redalarm.png";

                                    }
                                    if (item.LightTwo == true)
                                    {
                                        LightTwoUserOne.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightTwoUserOne.Source = "redalarm.png";

                                    }
                                    if (item.LightThree == true)
                                    {
                                        LightThreeUserOne.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightThreeUserOne.Source = "redalarm.png";

                                    }


                                    // When all three lights are false, the slot gets a red border
                                    // and its touch target is disabled. The inner check means this
                                    // happens only on the poll where the slot goes from enabled to
                                    // disabled.
                                    if (item.LightOne == false && item.LightTwo == false && item.LightThree == false)
                                    {
                                        if (Touch1.IsEnabled == true)
                                        {
                                            ImgComp1.BorderColor = Color.Red;
                                            Touch1.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        // If any light is still true, the slot is re-enabled. Slot
                                        // one gets a green border here, while slots two to six get
                                        // white, and the border is set on every such poll, not
                                        // only on a change.
                                        ImgComp1.BorderColor = Color.FromHex("#00f017");
                                        if (Touch1.IsEnabled == false)
                                        {
                                            Touch1.IsEnabled = true;
                                        }
                                    }

                                }
                                else if (userid2 == item.UserId)
                                {
                                    if (item.LightOne == true)
                                    {
                                        LightOneUserTwo.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightOneUserTwo.Source = "redalarm.png";

                                    }
                                    if (item.LightTwo == true)
                                    {
                                        LightTwoUserTwo.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightTwoUserTwo.Source = "redalarm.png";

                                    }
                                    if (item.LightThree == true)
                                    {
                                        LightThreeUserTwo.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightThreeUserTwo.Source = "redalarm.png";

                                    }


                                    if (item.LightOne == false && item.LightTwo == false && item.LightThree == false)
                                    {
                                        if (Touch2.IsEnabled == true)
                                        {
                                            ImgComp2.BorderColor = Color.Red;
                                            Touch2.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        // Same rule as slot one, except that an active slot gets a
                                        // white border.
                                        ImgComp2.BorderColor = Color.White;
                                        if (Touch2.IsEnabled == false)
                                        {
                                            Touch2.IsEnabled = true;
                                        }
                                    }

                                }
                                else if (userid3 == item.UserId)
                                {
                                    if (item.LightOne == true)
                                    {
                                        LightOneUserThree.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightOneUserThree.Source = "redalarm.png";

                                    }
                                    if (item.LightTwo == true)
                                    {
                                        LightTwoUserThree.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightTwoUserThree.Source = "redalarm.png";

                                    }
                                    if (item.LightThree == true)
                                    {
                                        LightThreeUserThree.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightThreeUserThree.Source = "redalarm.png";

                                    }


                                    if (item.LightOne == false && item.LightTwo == false && item.LightThree == false)
                                    {
                                        if (Touch3.IsEnabled == true)
                                        {
                                            ImgComp3.BorderColor = Color.Red;
                                            Touch3.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        ImgComp3.BorderColor = Color.White;
                                        if (Touch3.IsEnabled == false)
                                        {
                                            Touch3.IsEnabled = true;
                                        }
                                    }

                                }
                                else if (userid4 == item.UserId)
                                {
                                    if (item.LightOne == true)
                                    {
                                        LightOneUserFour.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightOneUserFour.Source = "redalarm.png";

                                    }
                                    if (item.LightTwo == true)
                                    {
                                        LightTwoUserFour.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightTwoUserFour.Source = "redalarm.png";

                                    }
                                    if (item.LightThree == true)
                                    {
                                        LightThreeUserFour.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightThreeUserFour.Source = "redalarm.png";

                                    }


                                    if (item.LightOne == false && item.LightTwo == false && item.LightThree == false)
                                    {
                                        if (Touch4.IsEnabled == true)
                                        {
                                            ImgComp4.BorderColor = Color.Red;
                                            Touch4.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        ImgComp4.BorderColor = Color.White;
                                        if (Touch4.IsEnabled == false)
                                        {
                                            Touch4.IsEnabled = true;
                                        }
                                    }

                                }
                                else if (userid5 == item.UserId)
                                {
                                    if (item.LightOne == true)
                                    {

                                        LightOneUserFive.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightOneUserFive.Source = "redalarm.png";

                                    }
                                    if (item.LightTwo == true)
                                    {
                                        LightTwoUserFive.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightTwoUserFive.Source = "redalarm.png";

                                    }
                                    if (item.LightThree == true)
                                    {
                                        LightThreeUserFive.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightThreeUserFive.Source = "redalarm.png";

                                    }


                                    if (item.LightOne == false && item.LightTwo == false && item.LightThree == false)
                                    {
                                        if (Touch5.IsEnabled == true)
                                        {
                                            ImgComp5.BorderColor = Color.Red;
                                            Touch5.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        ImgComp5.BorderColor = Color.White;
                                        if (Touch5.IsEnabled == false)
                                        {
                                            Touch5.IsEnabled = true;
                                        }
                                    }

                                }
                                else if (userid6 == item.UserId)
                                {
                                    if (item.LightOne == true)
                                    {
                                        LightOneUserSix.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightOneUserSix.Source = "redalarm.png";

                                    }
                                    if (item.LightTwo == true)
                                    {
                                        LightTwoUserSix.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightTwoUserSix.Source = "redalarm.png";

                                    }
                                    if (item.LightThree == true)
                                    {
                                        LightThreeUserSix.Source = "greenalarm.png";
                                    }
                                    else
                                    {
                                        LightThreeUserSix.Source = "redalarm.png";

                                    }


                                    if (item.LightOne == false && item.LightTwo == false && item.LightThree == false)
                                    {
                                        if (Touch6.IsEnabled == true)
                                        {
                                            ImgComp6.BorderColor = Color.Red;
                                            Touch6.IsEnabled = false;
                                        }
                                    }
                                    else
                                    {
                                        ImgComp6.BorderColor = Color.White;
                                        if (Touch6.IsEnabled == false)
                                        {
                                            Touch6.IsEnabled = true;
                                        }
                                    }

                                }

                            }
                        });
                    }


                }).Unwrap().ContinueWith(t => Crashes.TrackError(t.Exception.InnerException, new Dictionary<string, string>
                {
                    { "CompetitionsPlaying.ServiceLoop", "NotBackRequest" }
                }), TaskContinuationOptions.OnlyOnFaulted);
                // Unwrap is what lets faults reach the OnlyOnFaulted continuation: StartNew with
                // an async lambda returns an outer task that completes at the first await, so
                // without it, errors from the request or parsing would go unreported. This return
                // does not wait for the poll to finish.
                return _isTimerStart;
            }
            catch (Exception e)
            {
                // Only failures in reading the ids or scheduling the task land here. They are
                // logged with the same key and value as background faults, and the flag is still
                // returned, so the caller's schedule is unchanged.
                Dictionary<string, string> properties =
               new Dictionary<string, string>
               {
                    { "CompetitionsPlaying.ServiceLoop", "NotBackRequest" }
               };
                Crashes.TrackError(e, properties);
                return _isTimerStart;

            }
        }




        /// <summary>
        /// Handles a tap on a competitor's touch target; as an async void handler, it has to catch
        /// its own failures, which the try block does. It does nothing unless the voting panel is
        /// visible, so taps outside voting time are ignored.
        /// </summary>
        async void Touch1_Completed(TouchView sender, EventArgs e)
        {
            if (TopHowAnswer.IsVisible == true)
            {
                try
                {
                    // The competitor id comes from the tapped view's CommandParameter, so the
                    // handler works for any TouchView that carries a numeric id there.
                    int userid = Convert.ToInt32(sender.CommandParameter);
                    // The panels change only after the send completes; if it throws, the catch
                    // logs the error and the voting panel stays visible, so the player can tap
                    // again.
                    await CompetitionsData.SendMemeberAsync(userid);
                    // The fade is awaited before the panel is hidden, so it disappears smoothly;
                    // after that, the top area shows only the logo.
                    await TopHowAnswer.FadeTo(0, 250);
                    TopHowAnswer.IsVisible = false;
                    TopLogo.IsVisible = true;
                    TopQuestions.IsVisible = false;
                    // A confirmation toast is shown for 3000 ms, with black text on a light purple
                    // background.
                    var toastConfig = new ToastConfig("نظر شما با موفقیت ثبت گردید.منتظر ادامه بازی بمانید...");
                    toastConfig.SetDuration(3000);
                    toastConfig.SetBackgroundColor(Color.FromHex("#c8b3de"));
                    toastConfig.SetMessageTextColor(Color.Black);
                    
                    UserDialogs.Instance.Toast(toastConfig);

                }
                catch (Exception ex)
                {
                    // Failures are logged under this handler's own key; nothing is shown to the
                    // player, and the panels keep their current state.
                    Dictionary<string, string> properties =
                   new Dictionary<string, string>
                   {
                    { "CompetitionsPlaying.Touch1_Completed", "NotBackRequest" }
                   };
                    Crashes.TrackError(ex, properties);
                   
                }
            }
        }
    }
}
