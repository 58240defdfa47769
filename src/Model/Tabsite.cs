/*
 * Detailed site record with a name, contact numbers, an address, and a group id and group name.
 * Latitude and Longitude are nullable decimals, so a record can have no position, while Distance
 * is a plain integer.
 */
namespace SelbeZo.Model
{
    public class Tabsite
    {
        public int Id { get; set; }
        public string Date { get; set; }
        public string Mob { get; set; }
        public string Name { get; set; }
        public string Mob1 { get; set; }
        public string Mob2 { get; set; }
        public string Address { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public int Distance { get; set; }
        public int Gid { get; set; }
        public string Gname { get; set; }
        public bool New { get; set; }
    }

}
