namespace TVCompetition.Models
{
    public class CompetitionConfiguration
    {
        [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
        public int Id { get; set; }
        public int FollowerId { get; set; }
    }
}
