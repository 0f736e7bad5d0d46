/*
 * Grants a profile create and update rights on tax rates and tax rules through chained calls on
 * each type's policy. Delete is not granted here.
 */
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace CALRIBEX.LANVARO.Meta.Security.Profile
{
    public class TaxRuleManagerProfile : CodedAccessProfile
    {
        protected override void Configure()
        {
            this.Set<TaxRate>().AllowAllCreate().AllowAllUpdate();
            this.Set<TaxRule>().AllowAllCreate().AllowAllUpdate();
        }
    }
}
