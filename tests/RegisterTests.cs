/*
 * Checks the registration and sign-in flow of the Phone program against a Backend, reading each
 * confirmation code from the server's log. RegisterOnServer creates players for other test classes
 * by calling CompetitionsData directly, so a Server must be constructed first to set
 * App.BackendUrl.
 */
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.ViewModels;
using Xunit;

namespace TVCompetition.Tests
{
    public class RegisterTests
    {
        // A player registered on the server before, through the app's own server calls.
        internal static int RegisterOnServer(string name, string mobile, int score = 0, int count = 0)
        {
            // Blocks on SendRegister for the new id. QuizPackUpdate runs only for a positive
            // score, with a token from GetTokenRegister, so count has no effect when score is 0.
            var id = CompetitionsData.SendRegister(new ApiUserRegister { Name = name, Province = "تهران", Mobile = mobile }).Result;
            if (score > 0)
            {
                var user = new LocalUser { UserRegisterId = id, UserName = name, Score = score, CountCompetitionActivity = count };
                CompetitionsData.QuizPackUpdate(user, GetTokenRegister.GetTokenAsync().Result).Wait();
            }
            return id;
        }

        /// <summary>
        /// Captures the five-digit code in the server's SMS line for that mobile after the mark;
        /// the doubled braces in the interpolated string yield the regex quantifier {5}.
        /// </summary>
        static string Code(Server server, string mobile, int mark) =>
            server.WaitForLine($"SMS to {mobile}: (\\d{{5}})", mark).Groups[1].Value;

        [Fact]
        public void NewPlayerRegisters()
        {
            // Walks all four register steps; the server must log the new player as id 1 with the
            // name, the province picked at index 3, and the mobile.
            using var server = new Server();
            using var phone = new Phone(new Device(), server);
            phone.WaitFor("== RegisterStepName");
            phone.Send("type YourName سارا");
            phone.Send("tap btnContinueRegister");
            phone.WaitFor("== RegisterStepProvince");
            phone.Send("pick PickerProvince 3");
            phone.WaitFor("== RegisterStepMobile");
            // Taking the server mark before the mobile is submitted lets Code find the SMS sent
            // for this step.
            var mark = server.Mark;
            phone.Send("type EntryMobile 09121112233");
            phone.Send("tap NextPhonePage");
            phone.WaitFor("== RegisterStepCodeConfirm");

            phone.Send("type CodeConfirm " + Code(server, "09121112233", mark));
            phone.Send("tap btnAcceptCodeConfirm");
            var screen = phone.WaitFor("== UserProfile");
            Assert.Contains("label: سارا", screen);
            Assert.Contains("label: 0", screen);
            server.WaitForLine("register 1: سارا, اصفهان, 09121112233");
            // All output since the start is searched, so the app must have passed through Intro on
            // its way to the profile.
            Assert.Contains("== Intro", phone.Since(0));
        }

        [Fact]
        public void RegisteredPlayerSignsIn()
        {
            using var server = new Server();
            // The player exists only on the server and the new Device is empty, so the app opens
            // on registration; after sign-in the profile must show score 40 and count 3.
            RegisterOnServer("رضا", "09350000001", score: 40, count: 3);
            using var phone = new Phone(new Device(), server);
            phone.WaitFor("== RegisterStepName");
            phone.Send("tap btnbeforeRegister");
            phone.WaitFor("== RegisterStepMobile");

            // An unregistered number is refused with a label, and the page stays open for another
            // try.
            phone.Send("type EntryMobile 09359999999");
            phone.Send("tap NextPhonePage");
            phone.WaitFor("label: این شماره قبلا ثبت نام نشده است");

            var mark = server.Mark;
            phone.Send("type EntryMobile 09350000001");
            phone.Send("tap NextPhonePage");
            phone.WaitFor("== RegisterStepCodeConfirm");
            phone.Send("type CodeConfirm " + Code(server, "09350000001", mark));
            phone.Send("tap btnAcceptCodeConfirm");
            var screen = phone.WaitFor("== UserProfile");
            Assert.Contains("label: رضا", screen);
            Assert.Contains("label: 40", screen);
            Assert.Contains("label: 3", screen);
        }

        /// <summary>
        /// Runs each refused case in turn: empty name, taken name, empty mobile, short mobile,
        /// taken mobile, wrong code, and an old code after a resend.
        /// </summary>
        [Fact]
        public void RegistrationRefusesTheCheckedMistakes()
        {
            using var server = new Server();
            RegisterOnServer("علی", "09120000000");
            using var phone = new Phone(new Device(), server);
            phone.WaitFor("== RegisterStepName");

            phone.Send("tap btnContinueRegister");
            // The alert title is empty, which leaves two spaces after "alert:".
            phone.WaitFor("alert:  | نام مستعار خود را وارد نمایید | accept: - | cancel: متوجه شدم");
            phone.Send("cancel");

            phone.Send("type YourName علی");
            phone.Send("tap btnContinueRegister");
            phone.WaitFor("label: نام مستعار قبلا ثبت شده است");

            phone.Send("type YourName مریم");
            phone.Send("tap btnContinueRegister");
            phone.WaitFor("== RegisterStepProvince");
            phone.Send("pick PickerProvince 0");
            phone.WaitFor("== RegisterStepMobile");
            phone.Send("tap NextPhonePage");
            phone.WaitFor("label: شماره همراه را وارد نمایید");
            phone.Send("type EntryMobile 0912123");
            phone.Send("tap NextPhonePage");
            phone.WaitFor("label: شماره همراه اشتباه است");
            phone.Send("type EntryMobile 09120000000");
            phone.Send("tap NextPhonePage");
            phone.WaitFor("label: این شماره قبلا ثبت نام شده است");

            var mark = server.Mark;
            phone.Send("type EntryMobile 09127654321");
            phone.Send("tap NextPhonePage");
            var first = Code(server, "09127654321", mark);
            phone.Send("type CodeConfirm 1");
            phone.Send("tap btnAcceptCodeConfirm");
            var screen = phone.WaitFor("label: کد تایید اشتباه است");
            // After the wrong code, the CodeConfirm entry must show empty parentheses.
            Assert.Contains("entry CodeConfirm: ()", screen);

            // The countdown runs 60 ticks of 2 seconds; then the code can be sent again.
            phone.WaitFor("button btnSendCodeAgain: ارسال مجدد کد تایید", 150);
            mark = server.Mark;
            phone.Send("tap btnSendCodeAgain");
            var second = Code(server, "09127654321", mark);
            // Once a new code is sent the first one is refused, and only the second opens the
            // profile.
            phone.Send("type CodeConfirm " + first);
            phone.Send("tap btnAcceptCodeConfirm");
            phone.WaitFor("label: کد تایید اشتباه است");
            phone.Send("type CodeConfirm " + second);
            phone.Send("tap btnAcceptCodeConfirm");
            phone.WaitFor("== UserProfile");
        }
    }
}
