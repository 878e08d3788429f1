namespace BELREDOR.Net.Json
{
    /// <summary>
    /// A payment order as created by the order service; order_number is what the pay calls take.
    /// </summary>
    public class OrderModel : BaseJson
    {
        public string order_number;
        public int user_id;
        public int goods_id;
        public string goods_price;
        public int goods_type;
        public int pay_type;
    }
}
