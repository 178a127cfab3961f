/*
 * Subclasses of PaymentIntent link an intent to either a deposit payment or a product order,
 * pairing id properties with navigation properties.
 */
using GizmoDALV2.Entities;

namespace Gizmo.DAL.Entities
{
    public class PaymentIntentDeposit : PaymentIntent
    {
        public PaymentIntentDeposit()
        {
        }
        public int? DepositPaymentId { get; set; }

        public virtual DepositPayment DepositPayment { get; set; }
    }
    public class PaymentIntentOrder : PaymentIntent
    {
        public PaymentIntentOrder()
        {
        }
        public int ProductOrderId { get; set; }
        /// <summary>
        /// Nullable, unlike ProductOrderId, so an order intent can exist without an invoice
        /// payment.
        /// </summary>
        public int? InvoicePaymentId { get; set; }
        public virtual ProductOrder ProductOrder { get; set; }
        public virtual InvoicePayment InvoicePayment { get; set; }
    }
}
