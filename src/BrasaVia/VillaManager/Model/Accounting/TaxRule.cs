/*
 * Bundles income, value added and withholding taxes and books each one against its own ledgers for
 * a journal. Income taxes are charged on a base with the price-included rates stripped out, while
 * VAT and withholding apply to the full amount passed in. Every booking uses the origin's received
 * date, so the journal must have one before Apply runs.
 */
namespace BrasaVia.VillaManager.Model.Accounting
{
    [PersistedEntity]
    [ModuleItem("Taxes")]
    [Artwork("tax")]
    public class TaxRule : Entity
    {
        [PersistedState]
        [Required]
        [Searchable]
        [DefaultSortValue]
        public virtual string Name { get; set; }

        [PersistedState]
        public virtual ISet<IncomeTaxRuleSettings> IncomeTaxes { get; set; }

        [PersistedState]
        public virtual ISet<ValueAddedTax> ValueAddedTaxes { get; set; }

        [PersistedState]
        public virtual ISet<WithholdingTax> WithholdingTaxes { get; set; }

        /// <summary>
        /// Without a creditor, withholding taxes use their personal rate.
        /// </summary>
        public virtual void Apply(Journal origin, decimal amount, string description)
        {
            Apply(null, origin, amount, description);
        }

        /// <summary>
        /// Removes all price-included income tax rates from the amount at once. With included rates
        /// of 10 and 5, an amount of 115 gives a factor of 1.15 and a base of 100.
        /// </summary>
        private decimal GetTaxBase(decimal amount)
        {
            decimal percentage = IncomeTaxes
                .Where(i => i.PriceIncludedTax)
                .Sum(i => i.Tax.GetRate());
            decimal factor = (100 + percentage) / 100;

            return amount / factor;
        }

        public virtual void Apply(ICreditor creditor, Journal origin, decimal amount, string description)
        {
            if(IncomeTaxes != null)
            {
                decimal imputableAmount = GetTaxBase(amount);

                foreach(var tax in IncomeTaxes)
                {
                    // Every income tax, included or not, is charged on the same base: a 10 percent
                    // tax on a base of 100 books 10.
                    decimal taxAmount = imputableAmount * (tax.Tax.GetRate() / 100);

                    Ledger.Book(
                        origin,
                        tax.Tax.Ledgers.Ledger,
                        tax.Tax.Ledgers.OffsetAccount,
                        origin.Status.ReceivedDate.Value,
                        taxAmount,
                        description);
                }
            }
            
            // VAT
            if(ValueAddedTaxes != null)
            {
                foreach(var tax in ValueAddedTaxes)
                {
                    // VAT uses the original amount, not the income tax base, so 115 at 10 percent
                    // books 11.5.
                    decimal vatAmount = amount * (tax.GetRate() / 100);

                    Ledger.Book(
                        origin,
                        tax.Ledgers.Ledger,
                        tax.Ledgers.OffsetAccount,
                        origin.Status.ReceivedDate.Value,
                        vatAmount,
                        description);
                }
            }

            // WHT
            if(WithholdingTaxes != null)
            {
                foreach(var tax in WithholdingTaxes)
                {
                    // The rate depends on the creditor's taxation mode, and the result is charged
                    // on the full amount like VAT.
                    decimal rate = tax.GetRate(creditor);
                    decimal withHoldingAmount = amount * (rate / 100);

                    Ledger.Book(
                        origin,
                        tax.Ledgers.Ledger,
                        tax.Ledgers.OffsetAccount,
                        origin.Status.ReceivedDate.Value,
                        withHoldingAmount,
                        description);
                }
            }
        }

        public override string ToString() => Name;
    }
}
