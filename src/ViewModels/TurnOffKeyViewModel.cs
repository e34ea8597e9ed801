/*
 * Pairs a follower id with a key, both held as strings.
 */
namespace TVCompetition.ViewModels
{
    public class TurnOffKeyViewModel
    {
        public string FollowerId { get; set; }
        public string Key { get; set; }
    }
}
