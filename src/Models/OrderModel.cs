/*
 * One order row, used by both the grid feed and the file export.
 */
namespace API.Models
{
    public class OrderModel
    {
        public int OrderID { get; set; }
        public string OrderNo { get; set; }
        public DateTime Date { get; set; }
        public decimal Total { get; set; }
    }
}
