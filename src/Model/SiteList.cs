/*
 * Site row with an integer id, a name, a mobile number, an integer distance and an integer status.
 */
namespace SelbeZo.Model
{
    public class SiteList
    {
        public int Siteid { get; set; }
        public string Sitename { get; set; }
        public string Mob { get; set; }
        public int Distance { get; set; }        
        public int Status { get; set; }
    }
}
