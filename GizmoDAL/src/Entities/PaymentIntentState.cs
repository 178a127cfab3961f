/*
 * Separate state sets for payment intents and deposit intents; only the deposit set has Processed
 * and Canceled.
 */
namespace Gizmo.DAL.Entities
{
    public enum PaymentIntentState
    {
        Pending,
        Completed,
        Failed,
    }
    public enum DepositIntentState
    {
        Pending,
        Processed,
        Canceled,
        Failed,
    }

}
