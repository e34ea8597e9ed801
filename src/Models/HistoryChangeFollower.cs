namespace TVCompetition.Models
{
    public class HistoryChangeFollower
    {
        [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
        public int Id { get; set; }
        public int CompetitionsId { get; set; }
        public int ChangeFollwer { get; set; }
    }
}
