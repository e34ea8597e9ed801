/*
 * Drives the Phone program against a Backend process through whole competition sessions. Each test
 * starts a Server on a show file and puts a registered player on the profile page of a fresh
 * Device. It then sends tap and back commands and reads screens and log lines. Show state is
 * changed mid-test with EditShow, and the app must pick each change up on its own, which is why
 * several waits pass longer limits than the default. Marks taken from Phone.Mark or Server.Mark
 * before an action keep later waits from matching output printed earlier.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using TVCompetition.Models;
using Xunit;

namespace TVCompetition.Tests
{
    public class CompetitionTests
    {
        /// <summary>
        /// RegisterOnServer goes to whichever Server was constructed last, because the Server
        /// constructor sets App.BackendUrl, so the server must exist before this runs. The id it
        /// returns is then stored with the given local score on a new Device, so the app opens
        /// straight on the profile.
        /// </summary>
        static Phone OnProfile(Server server, int score)
        {
            var id = RegisterTests.RegisterOnServer("نگین", "09140000004");
            var device = new Device();
            device.Register(new LocalUser { UserRegisterId = id, UserName = "نگین", Score = score });
            var phone = new Phone(device, server);
            phone.WaitFor("== UserProfile");
            return phone;
        }

        // From the profile to the playing page with contestant 3 (رضا) as the follower.
        static string ChooseFollower(Phone phone, Server server)
        {
            phone.Send("tap StartTv");
            phone.WaitFor("== Competitions");
            phone.Send("tap Touch3");
            phone.WaitFor("== CompetitionsUserInfo");
            // The server mark is taken before the choice, so the wait below matches only the
            // follower line this tap produces.
            var mark = server.Mark;
            phone.Send("tap ChoiceFollower");
            server.WaitForLine("follower 0 -> 3", mark);
            // Returns the playing page's screen text; the caller here does not use it.
            return phone.WaitFor("== CompetitionsPlaying");
        }

        /// <summary>
        /// Uses the default show file: first the scheduled-show text, then the plain waiting text
        /// once BeforeStart is cleared, then the move on once Running is set.
        /// </summary>
        [Fact]
        public void WaitingPageShowsTheShowAndSeesItStart()
        {
            using var server = new Server();
            using var phone = OnProfile(server, 0);
            phone.Send("tap StartTv");
            var screen = phone.WaitFor("label: مسابقه امشب ساعت ۲۱");
            Assert.Contains("label: برنامه را باز نگه دارید تا با شروع مسابقه وارد بازی شوید", screen);
            // Back from the waiting page checks again for a running competition.
            var back = phone.Mark;
            phone.Send("back");
            phone.WaitForLine("== CheckTVCompStart", back);
            phone.WaitForLine("== BeforStartCompetitions", back);
            phone.Send("tap BackBtnProfile");
            phone.WaitFor("== UserProfile");

            // Clearing BeforeStart changes which text the waiting page shows; the page header is
            // checked too, so the label is known to sit on that page.
            server.EditShow(show => show["BeforeStart"] = null);
            phone.Send("tap StartTv");
            Assert.Contains("== BeforStartCompetitions", phone.WaitFor("label: منتظر شروع مسابقه بمانید"));

            // The mark comes before Running is set, so the profile wait and the Intro count see
            // only what follows the change; the 25-second limit leaves room for the app to notice
            // it.
            var mark = phone.Mark;
            server.EditShow(show => show["Running"] = true);
            phone.WaitForLine("== UserProfile", mark, 25);
            // The page left through بازگشت polls no more, so only the one still showing opens Intro.
            Thread.Sleep(11000);
            // Assert.Single fails both when no Intro appeared and when two pages each opened one.
            Assert.Single(Regex.Matches(phone.Since(mark), "== Intro"));
        }

        [Fact]
        public void FollowerIsChosenAndAQuestionIsAnsweredThroughToTheVote()
        {
            using var server = new Server("show-running.json");
            // Turns off all three lights of contestant index 4; the wait below then expects the
            // Touch5 tile to be drawn with a red border and disabled.
            server.EditShow(show =>
            {
                show["Contestants"][4]["LightOne"] = false;
                show["Contestants"][4]["LightTwo"] = false;
                show["Contestants"][4]["LightThree"] = false;
            });
            // The profile starts at score 20; the check after the show ends expects 30.
            using var phone = OnProfile(server, 20);
            phone.Send("tap StartTv");
            // Waiting on the disabled Touch5 line also makes sure the contestant list has loaded
            // before the names are checked.
            var screen = phone.WaitFor("touch Touch5: border #FFFF0000 [disabled]");
            Assert.Contains("label: علی", screen);
            Assert.Contains("label: سارا", screen);

            phone.Send("tap Touch3");
            screen = phone.WaitFor("== CompetitionsUserInfo");
            Assert.Contains("label: رضا", screen);
            Assert.Contains("image: http://127.0.0.1:5080/img/info3.jpg", screen);
            Assert.Contains("video: http://127.0.0.1:5080/video/contestant3.mp4 Playing", screen);
            Assert.Contains("button ChoiceFollower: انتخاب به عنوان دنبال کننده", screen);
            phone.Send("tap ChoiceFollower");
            server.WaitForLine("follower 0 -> 3");
            // Once the follower is chosen, Touch1 gets the green border and the chosen name must
            // come before another contestant's name on the screen.
            screen = phone.WaitFor("touch Touch1: border #FF00F017");
            Assert.True(screen.IndexOf("label: رضا") < screen.IndexOf("label: علی"));
            Assert.Contains("image LightOneUserFive: redalarm.png", screen);
            Assert.Contains("image LightOneUserSix: greenalarm.png", screen);

            // Turning ActiveQuestion on brings the question onto the playing page; the vibrate
            // check searches all output since the phone started.
            server.EditShow(show => show["ActiveQuestion"] = true);
            screen = phone.WaitFor("label: برنده مرحله اول چه کسی خواهد بود؟");
            Assert.Contains("vibrate", phone.Since(0));
            phone.Send("tap btn2");
            phone.WaitFor("label: بیا با هم بازی کنیم");
            // The phone mark keeps the toast wait from matching an earlier toast; the server
            // pattern escapes its parentheses because WaitForLine takes a regular expression.
            var mark = phone.Mark;
            phone.Send("tap Touch2");
            server.WaitForLine(@"vote 1 \(1\)");
            phone.WaitForLine("toast: نظر شما با موفقیت ثبت گردید", mark);

            // The answered question does not come back on the next polls.
            mark = server.Mark;
            // Polls keep running for eight seconds while ActiveQuestion stays true in the show
            // file; the fresh screen must still lack the question.
            System.Threading.Thread.Sleep(8000);
            Assert.DoesNotContain("label: برنده مرحله اول", phone.WaitFor("== CompetitionsPlaying"));

            // Ending the show must return the phone to the profile with the score label at 30.
            server.EditShow(show => show["Running"] = false);
            Assert.Contains("label: 30", phone.WaitFor("== UserProfile", 20));

            // With the server gone, the failed start check is reported and the app goes on.
            mark = phone.Mark;
            // Disposing the server early kills its process; the using declaration disposes it
            // again later, which only waits on a process that has already exited.
            server.Dispose();
            phone.Send("tap StartTv");
            phone.WaitForLine("appcenter: error CheckTVCompStart.LoadingTVToggle_Toggled=NotBackRequest: HttpRequestException", mark);
            // Ends(1) returning false means the phone process is still running a second later, so
            // the failed check did not end the app.
            Assert.False(phone.Ends(1));
        }

        /// <summary>
        /// Starts with ChangeFollower at 0 and a profile score of 15; the final checks expect 5 and
        /// no follower change away from contestant 3 anywhere in the server log.
        /// </summary>
        [Fact]
        public void PlayEndsBackOnTheProfile()
        {
            using var server = new Server("show-running.json");
            server.EditShow(show => show["ChangeFollower"] = 0);
            using var phone = OnProfile(server, 15);
            ChooseFollower(phone, server);

            // Back on the playing page raises the exit alert; cancel keeps the app on the same
            // page.
            phone.Send("back");
            phone.WaitFor("alert: خروج | آیا می خواهید از برنامه خارج شوید | accept: بله | cancel: خیر");
            phone.Send("cancel");

            // No pick is left: changing the follower leads straight back to play.
            var mark = phone.Mark;
            phone.Send("tap btnChangeFollower");
            // Both headers are waited for from the same mark, so the phone must pass through
            // Competitions and then return to CompetitionsPlaying.
            phone.WaitForLine("== Competitions", mark);
            phone.WaitForLine("== CompetitionsPlaying", mark);

            server.EditShow(show => show["ActiveQuestion"] = true);
            phone.WaitFor("label: برنده مرحله اول چه کسی خواهد بود؟");
            phone.Send("tap btn1");
            phone.WaitFor("label: بیا با هم بازی کنیم");

            // A poll the server fails is reported, and polling goes on.
            var showText = File.ReadAllText(server.ShowFile);
            mark = phone.Mark;
            File.WriteAllText(server.ShowFile, "{");
            // The phone must report the failed poll within 20 seconds; the good text is then
            // written back so polling can succeed again.
            phone.WaitForLine("appcenter: error CompetitionsPlaying.ServiceLoop=NotBackRequest: HttpRequestException", mark, 20);
            File.WriteAllText(server.ShowFile, showText);

            server.EditShow(show => show["Running"] = false);
            Assert.Contains("label: 5", phone.WaitFor("== UserProfile", 20));
            // Since(0) searches the whole server log, so no follower change from 3 may have
            // happened at any point in the test.
            Assert.DoesNotContain("follower 3 ->", server.Since(0));
        }
    }
}
