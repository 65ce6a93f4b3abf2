/*
 * Holds a user's name and email for a menu entry.
 */
namespace DraveBex.Models
{
    public class UsersMenuItem
    {
        public string Name
        {
            get;
            set;
        }
        public string Email
        {
            get;
            set;
        }
    }
}
