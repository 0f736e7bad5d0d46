/*
 * Sale contract that adds a payment URL built from a given host.
 */
namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface IOnlineSale : ISale, IEntity
    {
        string GetPaymentUrl(string host);
    }
}
