/*
 * Calls CompetitionsData methods from the test process. Each Server constructor points
 * App.BackendUrl at its own Backend, so the checks can read that server's log or compare the
 * returned values.
 */
using TVCompetition.Models;
using TVCompetition.Services;
using TVCompetition.ViewModels;
using Xunit;

namespace TVCompetition.Tests
{
    // The calls CompetitionsData offers that no page makes, against the server stand-in.
    public class ServerCallTests
    {
        [Fact]
        public void LightOffReachesTheServer()
        {
            using var server = new Server("show-running.json");
            // The returned task is not awaited; the server log line is what shows the request
            // arrived.
            CompetitionsData.SendTurnLightOffAsync(4);
            server.WaitForLine("light off 4");
        }

        [Fact]
        public void TvAnswerReachesTheServer()
        {
            using var server = new Server("show-running.json");
            // The call must return 0, and the server must log the sending player's id.
            var result = CompetitionsData.SendUserAnswer(new ApiSendUserAnswer { UserRegisterId = "12", CompetitionQuestionId = "501", AnswerNumber = "2" }).Result;
            Assert.Equal(0, result);
            server.WaitForLine("tv answer from 12");
        }

        [Fact]
        public void CompetitionIdIsTheRunningOnesOrZero()
        {
            using var server = new Server("show-running.json");
            // show-running.json gives competition id 7; once Running is false the same call must
            // return 0.
            Assert.Equal(7, CompetitionsData.GetCompetitionId().Result);
            server.EditShow(show => show["Running"] = false);
            Assert.Equal(0, CompetitionsData.GetCompetitionId().Result);
        }

        [Fact]
        public void QuizAnswerIsTheQuestionsRightAnswerOrZero()
        {
            using var server = new Server();
            // Question 103 in the default bank has right answer 3; an unknown id gives 0.
            Assert.Equal(3, CompetitionsData.QuizAnswer(new QuizeAnswer { QuizQuiestionId = "103" }).Result);
            Assert.Equal(0, CompetitionsData.QuizAnswer(new QuizeAnswer { QuizQuiestionId = "999" }).Result);
        }
    }
}
