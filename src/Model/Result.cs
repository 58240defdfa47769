/*
 * Holds a numeric Code, a Msg text and a Refid string.
 */
namespace SelbeZo.Model
{
    public class Result
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public string Refid { get; set; }
    }
}
