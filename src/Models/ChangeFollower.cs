namespace TVCompetition.Models
{
    public class ChangeFollower
    {
        [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
        public int Id { get; set; }
        public int ChangeFollowerServer { get; set; }
    }
}
