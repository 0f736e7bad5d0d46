/*
 * Gives the tax rule manager role full create and update rights on tax rates and tax rules, and
 * nothing else.
 */
using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Security.AccessPolicy;

namespace BrasaVia.VillaManager.Meta.Security.Profile {
    public class TaxRuleManagerProfile : CodedAccessProfile {
        protected override void Configure() {
            Set<TaxRate>()
                .AllowAllCreate()
                .AllowAllUpdate();

            Set<TaxRule>()
                .AllowAllCreate()
                .AllowAllUpdate();
        }
    }
}
