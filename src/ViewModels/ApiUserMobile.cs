/*
 * Wraps a mobile number; CheckDuplicatRegisterAsync fills it with the encrypted value.
 */
namespace TVCompetition.ViewModels
{
    public class ApiUserMobile
    {
        public string Mobile { get; set; }
    }
}
