namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// The base of the deposit and order payment intents.
    /// </summary>
    public abstract class PaymentIntent
    {
    }
}
