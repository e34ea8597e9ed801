namespace TVCompetition.Models
{
    public class QuizPlayingDay
    {
        [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
        public int Id { get; set; }
        public string CurrentTime { get; set; }
        public int CountServer { get; set; }
        public int CountClient { get; set; }

    }
}
