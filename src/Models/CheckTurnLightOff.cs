namespace TVCompetition.Models
{
    public class CheckTurnLightOff
    {
        [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrementAttribute]
        public int Id { get; set; }
        public string TurnLightOffKey { get; set; }
    }
}
