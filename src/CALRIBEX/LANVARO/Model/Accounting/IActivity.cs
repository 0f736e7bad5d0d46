/*
 * Declares an activity that is both a revenue and expense container and can report its applied tax
 * rates.
 */
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Model.Attribute;
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Model.Accounting
{
    public interface IActivity : IRevenueContainer, IExpenseContainer
    {
        IEnumerable<TaxRate> GetAppliedTaxes();
    }
}
