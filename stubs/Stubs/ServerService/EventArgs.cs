// Stand-in for the server's event arguments (ServerService, outside library, not available): a user's
// balance, an app rated or counted, an order's status, as the server reports them to the client.
using SharedLib;

namespace ServerService
{
    public class UserBalance
    {
        /// <summary>
        /// Seconds of credited time left, if any.
        /// </summary>
        public double? AvailableCreditedTime { get; set; }
    }

    public class UserBalanceEventArgs : EventArgs
    {
        public int UserId { get; set; }

        public UserBalance Balance { get; set; }
    }

    public class AppRatedEventArgs : EventArgs
    {
    }

    public class AppStatEventArgs : EventArgs
    {
    }

    public class OrderStatusChangeEventArgs : EventArgs
    {
        public int UserId { get; set; }

        public int OrderId { get; set; }

        public OrderStatus NewStatus { get; set; }

        public OrderStatus? OldStatus { get; set; }
    }
}
