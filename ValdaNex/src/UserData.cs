/*
 * Holds a user's country and currency codes as strings.
 */
namespace ValdaNex
{
    public class UserData
    {
        public string CountryCode { get; set; }
        public string CurrencyCode { get; set; }
    }
}
