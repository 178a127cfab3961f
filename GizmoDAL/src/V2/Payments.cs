namespace GizmoDALV2.Entities
{
    /// <summary>
    /// A deposit payment, linked from a deposit payment intent.
    /// </summary>
    public class DepositPayment
    {
    }

    /// <summary>
    /// A product order, linked from an order payment intent.
    /// </summary>
    public class ProductOrder
    {
    }

    /// <summary>
    /// An invoice payment, linked from an order payment intent.
    /// </summary>
    public class InvoicePayment
    {
    }
}
