/*
 * Covers what the Phone program shows when it starts. An empty Device gets the register page and a
 * seeded one the profile. An offline start shows the network page until retried online, and a
 * Backend reporting another app version triggers the update prompt.
 */
using TVCompetition.Models;
using Xunit;

namespace TVCompetition.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewDeviceRegistersAndRegisteredDeviceOpensProfile()
        {
            using var server = new Server();
            // The first phone is disposed before the second starts, so only one Phone runs against
            // the server at a time.
            using (var phone = new Phone(new Device(), server))
            {
                var screen = phone.WaitFor("== RegisterStepName");
                Assert.Contains("entry YourName: (نام مستعار)", screen);
                Assert.Contains("button btnContinueRegister: ادامه", screen);
                Assert.Contains("button btnbeforeRegister: قبلا ثبت نام کرده ام", screen);
            }

            var device = new Device();
            // Id 4 is stored only on the device; the profile must show the stored name and score.
            device.Register(new LocalUser { UserRegisterId = 4, UserName = "مینا", Score = 30, CountCompetitionActivity = 2 });
            using (var phone = new Phone(device, server))
            {
                var screen = phone.WaitFor("== UserProfile");
                Assert.Contains("label: مینا", screen);
                Assert.Contains("label: 30", screen);
            }
        }

        [Fact]
        public void OfflineStartWaitsForTheNetworkThenRetries()
        {
            using var server = new Server();
            using var phone = new Phone(new Device(), server, offline: true);
            phone.WaitFor("label: اتصال اینترنت خود را چک نمایید");

            var mark = phone.Mark;
            // While offline, retrying must land on InternetAccess again, with no Intro after the
            // mark.
            phone.Send("tap تلاش مجدد");
            phone.WaitFor("== InternetAccess");
            Assert.DoesNotContain("== Intro", phone.Since(mark));

            // The online command lifts --offline, so the next retry reaches registration.
            phone.Send("online");
            phone.Send("tap تلاش مجدد");
            phone.WaitFor("== RegisterStepName");
        }

        [Fact]
        public void AnotherServerVersionPromptsTheUpdate()
        {
            // The Backend runs with --AppVersion 9.9.9; the alert must come before the register
            // page is ever printed.
            using var server = new Server(version: "9.9.9");
            using var phone = new Phone(new Device(), server);
            phone.WaitFor("alert: بروز رسانی | برای بروز رسانی بر روی دکمه دانلود کلیک نمایید | accept: دانلود | cancel: بعدا");

            var mark = phone.Mark;
            phone.Send("accept");
            // Accepting must print an open line for the download link.
            phone.WaitForLine("open: http://download.example/", mark);
            Assert.DoesNotContain("RegisterStepName", phone.Since(0));
        }
    }
}
