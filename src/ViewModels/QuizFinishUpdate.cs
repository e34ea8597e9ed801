/*
 * QuizPackUpdate returns this model; on each of its failure paths, TimeAnswer is null.
 */
namespace TVCompetition.ViewModels
{
    public class QuizFinishUpdate
    {
        public string TimeAnswer { get; set; }
        public string Rating { get; set; }
    }
}
