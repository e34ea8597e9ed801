namespace TVCompetition.Models
{
    [SQLite.TableAttribute("LocalUser")]
    public class LocalUser
    {
        [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
        public int Id { get; set; }

        public int UserRegisterId { get; set; }
        public string UserName { get; set; }
        public int Score { get; set; }
        public string LastActivityTime { get; set; }
        public int CountCompetitionActivity { get; set; }
        public int LastQuizPackId { get; set; }
        public string Rating { get; set; }

    }
}
