/*
 * Holds one user's id and three light states, kept as text, unlike the booleans in ServiceLight.
 */
namespace TVCompetition.ViewModels
{
    public class ApiLightUsersServer
    {
        public int UserId { get; set; }
        public string LightOne { get; set; }
        public string LightTwo { get; set; }
        public string LightThree { get; set; }
    }
}
