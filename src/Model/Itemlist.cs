/*
 * Lightweight item entry that pairs an id with an item name and a brand name.
 */
namespace SelbeZo.Model
{
    public class Itemlist
    {
        public int Id { get; set; }
        public string Item { get; set; }
        public string Brand { get; set; }
    }
}
