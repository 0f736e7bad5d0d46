// Stand-in for the platform's sales module: a sale that is paid through a payment.
using System.Collections.Generic;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Model.Sales
{
    public class Sale : Entity, ISale
    {
        /// <summary>
        /// Whether the payment of this sale is collected through the payment page.
        /// </summary>
        public virtual bool CollectsPayment { get; set; }

        /// <summary>
        /// The payments that told this sale they were completed, in order.
        /// </summary>
        public virtual IList<Payment> CompletedPayments { get; } = new List<Payment>();

        public virtual bool IsExpired { get; protected set; }

        public virtual void OnPaymentCompleted(Payment payment)
        {
            CompletedPayments.Add(payment);
        }

        public virtual void OnPaymentExpired(Payment payment)
        {
            IsExpired = true;
        }

        public virtual bool IsPaymentCollect()
        {
            return CollectsPayment;
        }
    }
}
