/*
 * Plays the daily quiz on the Phone program. A player is registered on the server, stored on a
 * fresh Device and put on the profile. Questions are then recognised on screen by matching their
 * titles against the Backend's question bank, so the right answer number can be chosen.
 */
using System.Linq;
using System.Text.Json.Nodes;
using TVCompetition.Models;
using TVCompetition.Services;
using Xunit;

namespace TVCompetition.Tests
{
    public class QuizTests
    {
        static Phone OnProfile(Server server, int id, string name, int score)
        {
            var device = new Device();
            // Stores CountCompetitionActivity as 1 alongside the given id, name and score.
            device.Register(new LocalUser { UserRegisterId = id, UserName = name, Score = score, CountCompetitionActivity = 1 });
            var phone = new Phone(device, server);
            phone.WaitFor("== UserProfile");
            return phone;
        }

        // Waits for the next question of the bank on the screen, its answers enabled.
        static JsonNode NextQuestion(Phone phone, JsonArray bank, string previous)
        {
            // Has no deadline of its own; WaitFor throws after 30 seconds if the quiz page never
            // shows, which ends the loop. A screen counts only when its title is in the bank,
            // differs from the previous title and shows btn1 with nothing disabled, so the screen
            // left from the last answer is skipped.
            while (true)
            {
                var screen = phone.WaitFor("== QuizQuestions");
                var question = bank.FirstOrDefault(q => screen.Contains("label: " + (string)q["QuizQuestionTitle"]));
                if (question != null && (string)question["QuizQuestionTitle"] != previous
                    && screen.Contains("button btn1:") && !screen.Contains("[disabled]"))
                {
                    return question;
                }
            }
        }

        [Fact]
        public void DailyQuizPlayedToTheEnd()
        {
            using var server = new Server();
            var id = RegisterTests.RegisterOnServer("نگار", "09130000002");
            using var phone = OnProfile(server, id, "نگار", 20);
            phone.Send("tap StartQuizHome");
            var bank = Server.Questions();

            string previous = null;
            // The wrong answer right % 4 + 1 is the next button, wrapping 4 to 1: a right answer
            // of 4 taps btn1, and a right answer of 2 taps btn3.
            for (int i = 0; i < 5; i++)
            {
                var question = NextQuestion(phone, bank, previous);
                previous = (string)question["QuizQuestionTitle"];
                var right = (int)question["TrueAnswer"];
                // Three right answers, then two wrong ones.
                phone.Send("tap btn" + (i < 3 ? right : right % 4 + 1));
            }
            // A seconds countdown label must have appeared somewhere in the output since the
            // start.
            Assert.Matches(@"label: \d+ ثانیه", phone.Since(0));

            // Three right answers give a quiz score of 3, and the server logs the new total 23,
            // the starting 20 plus 3, at rank 1.
            phone.WaitFor("label: امتیاز مسابقه: 3");
            server.WaitForLine($"quiz finished by {id}: score 23, rank 1");
            var profile = phone.WaitFor("== UserProfile", 20);
            Assert.Contains("label: 23", profile);
            // The profile must also show a label of 2 and a date label whose four-digit year
            // starts with 1.
            Assert.Contains("label: 2", profile);
            Assert.Matches(@"label: 1\d\d\d/\d{1,2}/\d{1,2}", profile);
        }

        [Fact]
        public void SecondQuizWithinADayIsRefused()
        {
            using var server = new Server();
            // With a score above zero, RegisterOnServer also sends the result through
            // QuizPackUpdate before the phone starts, and the test then expects the refusal page.
            var id = RegisterTests.RegisterOnServer("کاوه", "09130000003", score: 5, count: 1);
            using var phone = OnProfile(server, id, "کاوه", 5);
            phone.Send("tap StartQuizHome");
            var screen = phone.WaitFor("label: بعد از 24 ساعت دوباره تلاش نمایید");
            Assert.Contains("label: شما به سقف پاسخ روزانه به سوالات رسیده اید", screen);

            phone.Send("tap BackUserProfile");
            Assert.Contains("label: کاوه", phone.WaitFor("== UserProfile"));
            // Back on the profile raises the exit alert; accepting must make the phone process
            // exit within the default 10 seconds.
            phone.Send("back");
            phone.WaitFor("alert: خروج | آیا می خواهید از برنامه خارج شوید | accept: بله | cancel: خیر");
            phone.Send("accept");
            Assert.True(phone.Ends());
        }
    }
}
