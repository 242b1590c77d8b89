/*
 * Header id with an integer order value and an order action string.
 */
namespace WelroMex.MVC.Models.RIA
{
    public class HeaderModel
    {
        public string Id { get; set; }
        public int Ordered { get; set; }
        public string OrderAction { get; set; }
    }
}
