/*
 * Plain registration record: name, province, mobile and confirmation code, a flag for an earlier
 * registration, plus id, score, activity count, last active time and last quiz pack.
 */
namespace TVCompetition.Models
{
    public class UserRegister
    {
        public string Name { get; set; }
        public string Province { get; set; }
        public string Mobile { get; set; }
        public string CodeConfirm { get; set; }
        public bool BeforRegister { get; set; }
        public int UserRegisterId { get; set; }
        public int Score { get; set; }
        public int CountActivity { get; set; }
        public string LastActiveTime { get; set; }
        public int LastQuizPackId { get; set; }
    }
}
