/*
 * Polls the backend for the live competition state and mirrors it on this page while _isTimerStart
 * is set. LoopData fetches and decrypts the loop payload, then deserializes it into
 * ServiceLoopData. It awaits the local database calls and the earlier-answer check, then queues
 * one main-thread block that opens or closes the question panel and updates the three light
 * images, border and touch enablement of six contestant slots. A blank response goes to
 * NavigateToStart instead, which clears _isTimerStart so later passes stop at the flag check.
 * _ApiAnswer is replaced whenever a new question panel opens.
 */
using System;
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TVCompetition.Services.CompetitionClass;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using TVCompetition.Helper;

namespace TVCompetition.Views
{
    public partial class CompetitionsPlaying : ContentPage
    {
        /// <summary>
        /// Runs one polling pass. The six slot ids are read even when _isTimerStart is false, but
        /// in that case nothing else happens: no request is sent and no control changes.
        /// </summary>
        private async Task LoopData()
        {
            // Each contestant id comes from the CommandParameter of Touch1 to Touch6.
            // Convert.ToInt32 turns a null parameter into 0 and throws on non-numeric text. They
            // are read into locals before any await, so the main-thread block later compares light
            // records against the ids taken at the start of this pass.
            int userid1 = Convert.ToInt32(Touch1.CommandParameter);
            int userid2 = Convert.ToInt32(Touch2.CommandParameter);
            int userid3 = Convert.ToInt32(Touch3.CommandParameter);
            int userid4 = Convert.ToInt32(Touch4.CommandParameter);
            int userid5 = Convert.ToInt32(Touch5.CommandParameter);
            int userid6 = Convert.ToInt32(Touch6.CommandParameter);
            // When the flag is false the pass ends here without contacting the backend.
            if (_isTimerStart)
            {
                string response = null;
                // A new HttpClient is created and disposed for each pass; the using block ends
                // before decryption, so the client is released as soon as the body is read.
                // GetStringAsync throws on a non-success status, so such a reply leaves this
                // method as an exception rather than reaching the blank check below.
                using (var client = new HttpClient(new HttpClientHandler()))
                {
                    client.BaseAddress = new Uri(App.BackendUrl);
                    response = await client.GetStringAsync("app/ServiceLoop");
                }

                // A null, empty or whitespace body is the cue to leave the page. NavigateToStart
                // pushes a page, so it is queued on the main thread, and the return skips
                // decryption and deserialization.
                if (string.IsNullOrWhiteSpace(response))
                {
                    Device.BeginInvokeOnMainThread(NavigateToStart);
                    return;
                }

                // The body is decrypted into the JSON text that is deserialized next.
                var data = SecurityEncryption.DecryptDataRijndael(response);

                // The later reads of ServiceConfig, ServiceQuestion and ServiceLights depend on
                // those members being present in the decrypted JSON.
                var _server = JsonConvert.DeserializeObject<ServiceLoopData>(data);

                // Neither database result is used here; both calls are awaited in turn and
                // complete before the local user is loaded.
                await App.Database.GetConfigurationFollower();
                // The key id passed here comes from the server's configuration block of this pass.
                await App.Database.GetCheckTurnLightOffKey(_server.ServiceConfig.TurnLightOffKeyId);
                // The local user is loaded before the UI block because its UserRegisterId is
                // copied into the answer record if a question opens.
                var _userreg = await App.Database.GetLocalUserAsync();
                // Stays false unless a question is active with a nonzero id. Example:
                // ActiveQuestion true and QuestionId 0 skips CheckBeforAnswer, so the panel can
                // still open and the answer record gets CompetitionQuestionId "0".
                var beforquestionAnswer = false;
                if (_server.ServiceQuestion.QuestionId != 0 && _server.ServiceConfig.ActiveQuestion)
                {
                    // Awaited here, before switching threads, so the main-thread block reads a
                    // settled value instead of starting more async work itself.
                    beforquestionAnswer = await CheckBeforAnswer(_server.ServiceQuestion.QuestionId);
                }
                // Every control change is made inside this block on the main thread; it captures
                // _server, _userreg, beforquestionAnswer and the six slot ids.
                Device.BeginInvokeOnMainThread(() => {

                    if (_server.ServiceConfig.ActiveQuestion)
                    {
                        // The panel opens only when the question has not already been answered and
                        // it is not already showing. Later polls of the same question therefore do
                        // not rebuild the answer record, replay the fade, vibrate again or
                        // re-enable buttons.
                        if (!beforquestionAnswer && !TopQuestions.IsVisible)
                        {
                            // A fresh answer record replaces the field for each opened question,
                            // starting with AnswerNumber "0" and carrying the server's TrueAnswer
                            // in True.
                            _ApiAnswer = new ApiSendUserAnswer();
                            _ApiAnswer.CompetitionQuestionId = _server.ServiceQuestion.QuestionId.ToString();
                            _ApiAnswer.UserRegisterId = _userreg.UserRegisterId.ToString();
                            _ApiAnswer.AnswerNumber = "0";
                            _ApiAnswer.True = _server.ServiceQuestion.TrueAnswer;

                            // Exactly one of the three top panels is left visible: the question
                            // panel.
                            TopLogo.IsVisible = false;
                            TopHowAnswer.IsVisible = false;
                            TopQuestions.IsVisible = true;

                            // Opacity is set to 0 first so the fade always starts from invisible
                            // and reaches full opacity over 2000 ms. FadeTo is not awaited, so the
                            // light updates below run while it animates.
                            TopQuestions.Opacity = 0;
                            TopQuestions.FadeTo(1, 2000);

                            // Calls the default device vibration once, when the question panel
                            // opens.
                            Xamarin.Essentials.Vibration.Vibrate();

                            lblQuestion.Text = _server.ServiceQuestion.Title;
                            btn1.Text = _server.ServiceQuestion.Answer1;
                            btn2.Text = _server.ServiceQuestion.Answer2;
                            btn3.Text = _server.ServiceQuestion.Answer3;
                            btn4.Text = _server.ServiceQuestion.Answer4;
                            // All four answer buttons are enabled together so any answer can be
                            // picked for the new question.
                            btn1.IsEnabled = true;
                            btn2.IsEnabled = true;
                            btn3.IsEnabled = true;
                            btn4.IsEnabled = true;
                        }

                    }
                    else
                    {
                        // With no active question, an open question or answer panel is closed and
                        // the logo restored. If neither is visible, nothing changes, so repeated
                        // idle polls leave the top area alone.
                        if (TopQuestions.IsVisible || TopHowAnswer.IsVisible)
                        {
                            TopLogo.IsVisible = true;
                            TopQuestions.IsVisible = false;
                            TopHowAnswer.IsVisible = false;
                        }
                    }

                    // Each light record is matched against the six slots by the else-if chain, so
                    // only the first slot with a matching id is updated. Records whose UserId
                    // matches no slot are ignored. A slot whose parameter was null has id 0 and
                    // matches a record with UserId 0.
                    foreach (var li in _server.ServiceLights)
                    {
                        if (userid1 == li.UserId)
                        {
                            // Each of the three flags picks the green or red image on its own,
                            // independent of the other two.
                            if (li.LightOne)
                            {
                                LightOneUserOne.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightOneUserOne.Source = "redalarm.png";
                            }
                            if (li.LightTwo)
                            {
                                LightTwoUserOne.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightTwoUserOne.Source = "redalarm.png";
                            }
                            if (li.LightThree)
                            {
                                LightThreeUserOne.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightThreeUserOne.Source = "redalarm.png";
                            }
                            // If all three lights are off, the avatar border turns red and the
                            // slot's touch is disabled, but only when it was still enabled. If at
                            // least one is on, the border is reset and the touch re-enabled.
                            // Example: flags false, true, false show red, green, red images, reset
                            // the border, and leave Touch1 enabled.
                            if (li.LightOne == false && li.LightTwo == false && li.LightThree == false)
                            {
                                if (Touch1.IsEnabled)
                                {
                                    ImgComp1.BorderColor = Color.Red;
                                    Touch1.IsEnabled = false;
                                }
                            }
                            else
                            {
                                // Slot one resets to the hex colour #00f017, while slots two to
                                // six reset to white.
                                ImgComp1.BorderColor = Color.FromHex("#00f017");
                                if (!Touch1.IsEnabled)
                                {
                                    Touch1.IsEnabled = true;
                                }
                            }

                        }
                        else if (userid2 == li.UserId)
                        {
                            // Slot two follows the same rules as slot one using the UserTwo
                            // images, ImgComp2 and Touch2.
                            if (li.LightOne)
                            {
                                LightOneUserTwo.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightOneUserTwo.Source = "redalarm.png";
                            }
                            if (li.LightTwo)
                            {
                                LightTwoUserTwo.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightTwoUserTwo.Source = "redalarm.png";
                            }
                            if (li.LightThree)
                            {
                                LightThreeUserTwo.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightThreeUserTwo.Source = "redalarm.png";
                            }
                            // All lights off disables Touch2 and makes its border red; any light
                            // on restores a white border and re-enables it.
                            if (li.LightOne == false && li.LightTwo == false && li.LightThree == false)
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
                                {
                                    Touch2.IsEnabled = true;
                                }
                            }

                        }
                        else if (userid3 == li.UserId)
                        {
                            // Slot three repeats the slot two pattern with the UserThree images,
                            // ImgComp3 and Touch3.
                            if (li.LightOne)
                            {
                                LightOneUserThree.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightOneUserThree.Source = "redalarm.png";
                            }
                            if (li.LightTwo)
                            {
                                LightTwoUserThree.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightTwoUserThree.Source = "redalarm.png";
                            }
                            if (li.LightThree)
                            {
                                LightThreeUserThree.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightThreeUserThree.Source = "redalarm.png";
                            }
                            if (li.LightOne == false && li.LightTwo == false && li.LightThree == false)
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
                                {
                                    Touch3.IsEnabled = true;
                                }
                            }

                        }
                        else if (userid4 == li.UserId)
                        {
                            // Slot four repeats the pattern with the UserFour images, ImgComp4 and
                            // Touch4.
                            if (li.LightOne)
                            {
                                LightOneUserFour.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightOneUserFour.Source = "redalarm.png";
                            }
                            if (li.LightTwo)
                            {
                                LightTwoUserFour.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightTwoUserFour.Source = "redalarm.png";
                            }
                            if (li.LightThree)
                            {
                                LightThreeUserFour.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightThreeUserFour.Source = "redalarm.png";
                            }
                            if (li.LightOne == false && li.LightTwo == false && li.LightThree == false)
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
                                {
                                    Touch4.IsEnabled = true;
                                }
                            }
                           
                        }
                        else if (userid5 == li.UserId)
                        {
                            // Slot five repeats the pattern with the UserFive images, ImgComp5 and
                            // Touch5.
                            if (li.LightOne)
                            {
                                LightOneUserFive.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightOneUserFive.Source = "redalarm.png";
                            }
                            if (li.LightTwo)
                            {
                                LightTwoUserFive.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightTwoUserFive.Source = "redalarm.png";
                            }
                            if (li.LightThree)
                            {
                                LightThreeUserFive.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightThreeUserFive.Source = "redalarm.png";
                            }
                            if (li.LightOne == false && li.LightTwo == false && li.LightThree == false)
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
                                {
                                    Touch5.IsEnabled = true;
                                }
                            }

                        }
                        else if (userid6 == li.UserId)
                        {
                            // Slot six is the last candidate in the chain; a record that does not
                            // match here is skipped.
                            if (li.LightOne)
                            {
                                LightOneUserSix.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightOneUserSix.Source = "redalarm.png";
                            }
                            if (li.LightTwo)
                            {
                                LightTwoUserSix.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightTwoUserSix.Source = "redalarm.png";
                            }
                            if (li.LightThree)
                            {
                                LightThreeUserSix.Source = "greenalarm.png";
                            }
                            else
                            {
                                LightThreeUserSix.Source = "redalarm.png";
                            }
                            if (li.LightOne == false && li.LightTwo == false && li.LightThree == false)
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
                                {
                                    Touch6.IsEnabled = true;
                                }
                            }
                        }


                    }
                });
            }

        }

        /// <summary>
        /// Runs on the main thread through BeginInvokeOnMainThread in LoopData.
        /// </summary>
        private void NavigateToStart()
        {
            // The flag is cleared before navigating, so any later LoopData pass returns at its
            // flag check without sending a request.
            _isTimerStart = false;
            // PushAsync is not awaited, so this method returns while the page transition is still
            // running.
            Navigation.PushAsync(new UserProfile());
        }
    }
}
