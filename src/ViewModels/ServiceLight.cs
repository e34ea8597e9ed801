/*
 * One user's id with three boolean light states; ApiLightUsersServer holds the same states as
 * text.
 */
namespace TVCompetition.ViewModels
{
    public class ServiceLight
    {
        public int UserId { get; set; }
        public bool LightOne { get; set; }
        public bool LightTwo { get; set; }
        public bool LightThree { get; set; }
    }
}
