/*
 * Sale contract with callbacks for completed or expired payments, plus a collect check.
 */
namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface ISale : IEntity 
    {
        void OnPaymentCompleted(Payment payment);
        void OnPaymentExpired(Payment payment);
        bool IsPaymentCollect();
    }
}
