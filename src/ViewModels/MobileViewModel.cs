/*
 * Wraps one mobile number; CodeRegisterMobileAsync sets it to the encrypted value before posting.
 */
namespace TVCompetition.ViewModels
{
    public class MobileViewModel
    {
        public string mobilenum { get; set; }
    }
}
