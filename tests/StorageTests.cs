/*
 * Checks the local competition database and the message encryption helpers, and each database test
 * starts from its own empty file. The async storage calls are blocked on with Wait and Result, so
 * every assertion sees a finished write. The tests pin down which tables survive a bulk delete,
 * that saving a known competition updates it, and how the two encryption variants differ.
 */
using System;
using System.IO;
using TVCompetition.Data;
using TVCompetition.Helper;
using TVCompetition.Models;
using TVCompetition.Services;
using Xunit;

namespace TVCompetition.Tests
{
    // The local storage rules the jobs rest on, and the message encryption.
    public class StorageTests
    {
        /// <summary>
        /// Every call creates a new temporary subdirectory, so no test sees rows left by another.
        /// </summary>
        static CompetitionDatabase NewDatabase() =>
            new CompetitionDatabase(Path.Combine(Directory.CreateTempSubdirectory("storage").FullName, "Competition.db3"));

        [Fact]
        public void SaveCompetitionInsertsANewOneAndUpdatesAKnownOne()
        {
            var database = NewDatabase();
            var competition = new Competition();
            database.SaveCompetitionAsync(competition).Wait();
            Assert.Single(database.GetCompetitionAsync().Result);

            // The already-saved object is given CompetitionId 9 and saved again, yet one row
            // remains with the same Id, so the second save updates instead of inserting.
            competition.CompetitionId = 9;
            database.SaveCompetitionAsync(competition).Wait();
            Assert.Single(database.GetCompetitionAsync().Result);
            Assert.Equal(competition.Id, database.GetCompetitionAsync(9).Result.Id);
        }

        [Fact]
        public void AnsweredQuestionsAndTheLocalUserAreKept()
        {
            var database = NewDatabase();
            // Answers are looked up by CompetitionQuestionId: 501 is null before the insert and
            // found after, while 502 stays null.
            Assert.Null(database.GetCheckAnswerAsync(501).Result);
            database.InsertAnswerAsync(new CheckAnswerQuestions { CompetitionQuestionId = 501 }).Wait();
            Assert.NotNull(database.GetCheckAnswerAsync(501).Result);
            Assert.Null(database.GetCheckAnswerAsync(502).Result);

            database.InsertUserLoginAsync(new LocalUser { UserRegisterId = 3, UserName = "تینا", Score = 10 }).Wait();
            var user = database.GetLocalUserAsync().Result;
            // The loaded user is changed and saved back, and re-reading shows the update kept
            // UserRegisterId 3.
            user.Score = 20;
            user.LastActivityTime = "1405/9/22";
            database.UpdateLocalUserAsync(user).Wait();
            user = database.GetLocalUserAsync().Result;
            Assert.Equal(20, user.Score);
            Assert.Equal("1405/9/22", user.LastActivityTime);
            Assert.Equal(3, user.UserRegisterId);
        }

        [Fact]
        public void DeleteAllTableKeepsTheFollowerHistoryAndConfiguration()
        {
            var database = NewDatabase();
            database.InsertCompetitionAsync(7).Wait();
            database.InsertCompetitionUsersAsync(new CompetitionUser { CompetitionUserId = 1 }).Wait();
            database.InsertChangeFollowerServer(2).Wait();
            database.InsertAnswerAsync(new CheckAnswerQuestions { CompetitionQuestionId = 501 }).Wait();
            database.SaveHistoryChange(new HistoryChangeFollower { CompetitionsId = 7, ChangeFollwer = 3 }, true).Wait();
            database.SaveConfig(1);

            // The bulk delete empties competitions, their users and answers, but the follower
            // history with ChangeFollwer 3 and configuration with FollowerId 1 must remain.
            database.DeleteAllTable();
            Assert.Empty(database.GetCompetitionUsersAsync().Result);
            Assert.Empty(database.GetCompetitionAsync().Result);
            Assert.Null(database.GetCheckAnswerAsync(501).Result);
            Assert.Equal(3, database.GetHistoryChangeFollower().Result.ChangeFollwer);
            Assert.Equal(1, database.GetConfigurationFollower().Result.FollowerId);
        }

        [Fact]
        public void FollowerDeletesAreDoneBeforeTheNewHistoryIsSaved()
        {
            var database = NewDatabase();
            database.SaveHistoryChange(new HistoryChangeFollower { CompetitionsId = 7, ChangeFollwer = 3 }, true).Wait();
            database.SaveConfig(1);

            // Both follower tables are cleared before the history for competition 8 is saved, so
            // the read returns 8 and not the old 7.
            database.DeleteHistoryChangeFollower();
            database.DeleteConfigurationFollower();
            Assert.Null(database.GetConfigurationFollower().Result);
            database.SaveHistoryChange(new HistoryChangeFollower { CompetitionsId = 8, ChangeFollwer = 3 }, true).Wait();
            Assert.Equal(8, database.GetHistoryChangeFollower().Result.CompetitionsId);
        }

        [Fact]
        public void EncryptionRoundTripsWithAndWithoutTheStaticKey()
        {
            Assert.Equal("سلام 123", SecurityEncryption.DecryptDataRijndael(SecurityEncryption.EncryptDataRijndaelNoStaticKey("سلام 123")));
            // Text encrypted with the static key decrypts to the key, a dot, then the plain text.
            Assert.Equal(SecurityEncryption.StaticKey + ".abc", SecurityEncryption.DecryptDataRijndael(SecurityEncryption.EncryptDataRijndael("abc")));
            Assert.NotEqual(SecurityEncryption.EncryptDataRijndaelNoStaticKey("abc"), SecurityEncryption.EncryptDataRijndael("abc"));
        }
    }
}
