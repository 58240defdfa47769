/*
 * Category entry with an id, a name, and integer Parent and Next values.
 */
namespace SelbeZo.Model
{
    public class CategoryList
    {
        public int Id { get; set; }
        public string CategoryName { get; set; }
        public int Parent { get; set; }
        public int Next { get; set; }
    }
}
