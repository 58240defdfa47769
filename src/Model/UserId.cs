/*
 * User record with an id, a mobile number, the user type as text and as an integer, a name, a
 * password, a district, and a position held as two doubles.
 */
namespace SelbeZo.Model
{
    public class UserId
    {
        public string Id { get; set; }
        public string Mob { get; set; }
        public string UserType { get; set; }
        public int UserTypId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string District { get; set; }
        public double Lat { get; set; }
        public double Long { get; set; }
    }
}
