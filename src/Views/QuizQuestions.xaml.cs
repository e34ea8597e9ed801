/*
 * Runs a timed multiple-choice quiz. The constructor checks for internet access and switches
 * LoadingToggleTimer on. That toggle's handler loads every question from App.Database, shows the
 * first one and starts a 60-second countdown. Each answer button scores the choice, colors the
 * buttons and switches QuestionToggle on. That toggle's handler hides the question and calls
 * ReturnQuestion to drop it and show the next. The page pushes QuizQuestionFinish with Score as
 * its BindingContext when the countdown reaches zero or the questions run out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TVCompetition.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TVCompetition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizQuestions : ContentPage
    {
        /// <summary>
        /// Questions still to be asked. ReturnQuestion removes each answered one, so the head of
        /// the list is always the next question; it stays null when the page opens offline.
        /// </summary>
        List<QuizPackService> LQuiz;
        QuizPackService CurrentQuiz;


        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;


        /// <summary>
        /// Seconds left on the countdown. It is decremented once per timer tick and reset to 60
        /// when it hits zero.
        /// </summary>
        int _SecondTimer = 60;
        int Score;
        /// <summary>
        /// Shared stop flag for the timer. Whichever sets it false first (timeout or the last
        /// question) stops further ticks, so the finish page is pushed by only one path.
        /// </summary>
        bool _isTimerClock = true;

        public QuizQuestions()
        {

            InitializeComponent();

            // Offline, the fields are left unset and the InternetAccess page is pushed, so no quiz
            // is loaded.
            if (IsConnected)
            {
                LQuiz = new List<QuizPackService>();
                CurrentQuiz = new QuizPackService();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    LoadingToggleTimer.IsToggled = true;
                });
            }
            else
            {
                Navigation.PushAsync(new InternetAccess());
            }
        }

        /// <summary>
        /// Returning true consumes the back press. The alert runs asynchronously, and only a
        /// confirmed answer ends the process.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert("خروج", "آیا می خواهید از برنامه خارج شوید", "بله", "خیر");
                if (answer)
                {
                    Process.GetCurrentProcess().Kill();
                }
            });

            return true;
        }




        /// <summary>
        /// Registers the timer and returns at once; the ticks run later.
        /// </summary>
        public async Task ClockStartCode()
        {

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {

                // After the flag turns false, a tick skips the decrement and returns false, which
                // ends the timer.
                if (_isTimerClock)
                {
                    _SecondTimer--;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lblChangeClock.Text = $"{_SecondTimer} ثانیه";
                    });
                    // Starting from 60, the label shows 59 after the first second, and the 60th
                    // tick reaches 0 and ends the quiz with the current Score.
                    if (_SecondTimer == 0)
                    {

                        _SecondTimer = 60;
                        _isTimerClock = false;
                        Navigation.PushAsync(new QuizQuestionFinish
                        {
                            BindingContext = Score
                        });


                    }

                }


                return _isTimerClock;
            });





        }







        /// <summary>
        /// Raised when the constructor switches the toggle on, so loading happens after
        /// InitializeComponent has created the controls.
        /// </summary>
        private async void LoadingToggleTimer_Toggled(object sender, ToggledEventArgs e)
        {

            // Waits for the database list before continuing. The list must hold at least one
            // question, because First throws on an empty sequence.
            LQuiz = Task.Run(async () =>
            {
                return await App.Database.GetListQuizPackAsync();

            }).Result;

            var FirstQuestion = LQuiz.First();
            CurrentQuiz = FirstQuestion;


            lblQuestion.Text = FirstQuestion.QuizQuestionTitle;
            btn1.Text = FirstQuestion.Answer1;
            btn2.Text = FirstQuestion.Answer2;
            btn3.Text = FirstQuestion.Answer3;
            btn4.Text = FirstQuestion.Answer4;


            // The countdown starts only after the first question is on screen.
            await ClockStartCode();

        }
        /// <summary>
        /// Advances to the next question once an answer has been shown. It relies on CurrentQuiz
        /// still being the answered question.
        /// </summary>
        public async void ReturnQuestion()
        {
            LQuiz.Remove(CurrentQuiz);
            CurrentQuiz = null;

            // When nothing is left, the flag stops the timer on its next tick before the finish
            // page is shown.
            var NextQuiz = LQuiz.FirstOrDefault();
            if (NextQuiz == null)
            {
                _isTimerClock = false;
                await Navigation.PushAsync(new QuizQuestionFinish
                {
                    BindingContext = Score
                });
                return;
            }

            // Resets all four buttons to one fixed background and text color, clearing the green
            // and red marks from the previous answer.
            btn1.BackgroundColor = Color.FromHex("#c6bfe0");
            btn1.TextColor = Color.FromHex("#4d4a45");

            btn2.BackgroundColor = Color.FromHex("#c6bfe0");
            btn2.TextColor = Color.FromHex("#4d4a45");

            btn3.BackgroundColor = Color.FromHex("#c6bfe0");
            btn3.TextColor = Color.FromHex("#4d4a45");

            btn4.BackgroundColor = Color.FromHex("#c6bfe0");
            btn4.TextColor = Color.FromHex("#4d4a45");

            CurrentQuiz = NextQuiz;

            lblQuestion.Text = NextQuiz.QuizQuestionTitle;
            btn1.Text = NextQuiz.Answer1;
            btn2.Text = NextQuiz.Answer2;
            btn3.Text = NextQuiz.Answer3;
            btn4.Text = NextQuiz.Answer4;


            // Fades the question in first, then the answer area, and enables the buttons only
            // after both animations end.
            lblQuestion.IsVisible = true;
            lblQuestion.Opacity = 0;
            await lblQuestion.FadeTo(1, 500);

            HideAnswer.IsVisible = true;
            HideAnswer.Opacity = 0;
            await HideAnswer.FadeTo(1, 100);

            btn1.IsEnabled = true;
            btn2.IsEnabled = true;
            btn3.IsEnabled = true;
            btn4.IsEnabled = true;

            // Turning the toggle off raises QuestionToggle_Toggled again. Its IsToggled check
            // ignores this, so the toggle is only re-armed for the next answer.
            QuestionToggle.IsToggled = false;


        }

        /// <summary>
        /// Scores a choice of answer 1: green and a point if correct, otherwise red here and green
        /// on the button that TrueAnswer names.
        /// </summary>
        private void Btn1_Clicked(object sender, EventArgs e)
        {
            if (CurrentQuiz.TrueAnswer == 1)
            {
                btn1.BackgroundColor = Color.Green;
                btn1.TextColor = Color.White;
                Score++;
            }
            else
            {
                btn1.BackgroundColor = Color.Red;
                btn1.TextColor = Color.White;
                // If TrueAnswer is outside 1 to 4, only this button turns red and none turns
                // green.
                if (CurrentQuiz.TrueAnswer == 2)
                {
                    btn2.BackgroundColor = Color.Green;
                    btn2.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 3)
                {
                    btn3.BackgroundColor = Color.Green;
                    btn3.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 4)
                {
                    btn4.BackgroundColor = Color.Green;
                    btn4.TextColor = Color.White;
                }
            }

            // Disables all answers so a question can be scored only once, then starts the advance
            // step through QuestionToggle.
            Device.BeginInvokeOnMainThread(async () =>
            {
                btn1.IsEnabled = false;
                btn2.IsEnabled = false;
                btn3.IsEnabled = false;
                btn4.IsEnabled = false;

                QuestionToggle.IsToggled = true;
            });

        }

        /// <summary>
        /// Same scoring as Btn1_Clicked, for answer 2.
        /// </summary>
        private void Btn2_Clicked(object sender, EventArgs e)
        {
            if (CurrentQuiz.TrueAnswer == 2)
            {
                btn2.BackgroundColor = Color.Green;
                btn2.TextColor = Color.White;
                Score++;
            }
            else
            {
                btn2.BackgroundColor = Color.Red;
                btn2.TextColor = Color.White;
                if (CurrentQuiz.TrueAnswer == 1)
                {
                    btn1.BackgroundColor = Color.Green;
                    btn1.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 3)
                {
                    btn3.BackgroundColor = Color.Green;
                    btn3.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 4)
                {
                    btn4.BackgroundColor = Color.Green;
                    btn4.TextColor = Color.White;
                }
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                btn1.IsEnabled = false;
                btn2.IsEnabled = false;
                btn3.IsEnabled = false;
                btn4.IsEnabled = false;

                QuestionToggle.IsToggled = true;
            });
        }

        /// <summary>
        /// Same scoring as Btn1_Clicked, for answer 3.
        /// </summary>
        private void Btn3_Clicked(object sender, EventArgs e)
        {
            if (CurrentQuiz.TrueAnswer == 3)
            {
                btn3.BackgroundColor = Color.Green;
                btn3.TextColor = Color.White;
                Score++;
            }
            else
            {
                btn3.BackgroundColor = Color.Red;
                btn3.TextColor = Color.White;
                if (CurrentQuiz.TrueAnswer == 1)
                {
                    btn1.BackgroundColor = Color.Green;
                    btn1.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 2)
                {
                    btn2.BackgroundColor = Color.Green;
                    btn2.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 4)
                {
                    btn4.BackgroundColor = Color.Green;
                    btn4.TextColor = Color.White;
                }
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                btn1.IsEnabled = false;
                btn2.IsEnabled = false;
                btn3.IsEnabled = false;
                btn4.IsEnabled = false;

                QuestionToggle.IsToggled = true;
            });
        }

        /// <summary>
        /// Same scoring as Btn1_Clicked, for answer 4.
        /// </summary>
        private void Btn4_Clicked(object sender, EventArgs e)
        {
            if (CurrentQuiz.TrueAnswer == 4)
            {
                btn4.BackgroundColor = Color.Green;
                btn4.TextColor = Color.White;
                Score++;
            }
            else
            {
                btn4.BackgroundColor = Color.Red;
                btn4.TextColor = Color.White;
                if (CurrentQuiz.TrueAnswer == 1)
                {
                    btn1.BackgroundColor = Color.Green;
                    btn1.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 2)
                {
                    btn2.BackgroundColor = Color.Green;
                    btn2.TextColor = Color.White;
                }
                else if (CurrentQuiz.TrueAnswer == 3)
                {
                    btn3.BackgroundColor = Color.Green;
                    btn3.TextColor = Color.White;
                }
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                btn1.IsEnabled = false;
                btn2.IsEnabled = false;
                btn3.IsEnabled = false;
                btn4.IsEnabled = false;

                QuestionToggle.IsToggled = true;
            });

        }

        /// <summary>
        /// Acts only on the switch to on, which the answer handlers cause; the switch back off from
        /// ReturnQuestion falls through.
        /// </summary>
        private void QuestionToggle_Toggled(object sender, ToggledEventArgs e)
        {
            if (QuestionToggle.IsToggled == true)
            {

                // Blocks the handler for 600 ms so the colored answer stays visible before the
                // question is hidden.
                Thread.Sleep(600);

                // The fades are not awaited, so IsVisible is set false right after they start.
                lblQuestion.FadeTo(0, 250);
                lblQuestion.IsVisible = false;

                HideAnswer.FadeTo(0, 250);
                HideAnswer.IsVisible = false;



                // Not awaited: ReturnQuestion runs on and fades the next question in by itself.
                ReturnQuestion();
            }
        }
    }
}
