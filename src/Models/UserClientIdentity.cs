/*
 * Carries a username and a password as plain string properties.
 */
namespace TVCompetition.Models
{
    public class UserClientIdentity
    {
        public string Username { get; set; }
       public string Password { get; set; }
    }
}
