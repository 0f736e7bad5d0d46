/*
 * Exercises the payment journal for a sale. NewPayment files a payment of 110 in a new income
 * category whose 10% income tax is included in the price. Each test moves it through Process,
 * Approve, Decline or Refile and checks the Sales, Receivables, Bank and income tax ledgers.
 * _incomeTax is shared by every payment a test creates, so its balance adds up across them, and
 * each NewPayment call adds one more tax to the activity.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Sales;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class PaymentTests
    {
        private readonly Books _books = new Books();
        private readonly Ledger _incomeTax = Books.NewLedger("Income tax", liability: true);

        /// <summary>
        /// A payment of 110 for a sale, in a category whose income tax of 10% is in the price.
        /// </summary>
        private Payment NewPayment(bool collects = true)
        {
            // 10% included in 110 means a base of 100 and a tax of 10, booked to _incomeTax
            // against Costs.
            var tax = new IncomeTax { Name = "Income tax", Rates = new IncomeTaxSettings { Rate = 10 }, Ledgers = new TaxLedgerInformation { Ledger = _incomeTax, OffsetAccount = _books.Costs } };
            _books.Activity.AppliedTaxes.Add(tax);
            var rule = new TaxRule { Name = "Sales", IncomeTaxes = new HashSet<IncomeTaxRuleSettings> { new IncomeTaxRuleSettings { Tax = tax, PriceIncludedTax = true } } };
            var category = _books.NewCategory("Rooms", new JournalCategorySettings { IsBookable = true, IsIncome = true, IncomeTaxRule = rule });
            // CollectsPayment decides whether Process collects through Receivables and whether
            // GetUrl gives a link.
            var sale = new Sale { CollectsPayment = collects };
            EntityHelper.Save(sale);
            var payment = new Payment
            {
                Activity = _books.Activity,
                For = sale,
                Payments = new HashSet<PaymentJournalItem> { new PaymentJournalItem { Category = category, ReceivedAmount = 110, GrossAmount = 110 } }
            };
            EntityHelper.Save(payment);
            return payment;
        }

        [Fact]
        public void ProcessCollectsAndApproveMovesTheReceivablesAndTellsTheSaleOnce()
        {
            var payment = NewPayment();

            // Process books the sale into Receivables and books the tax right away.
            payment.Process();

            Assert.Equal("collecting", payment.GetStatus().Text);
            Assert.Equal((110m, 110m, 10m), (_books.Sales.Balance, _books.Receivables.Balance, _incomeTax.Balance));

            // Approve moves the 110 from Receivables to Bank, a second call throws, and the sale
            // records exactly one completed payment.
            payment.Approve(_books.Bank);
            Assert.Throws<ModelException>(() => payment.Approve(_books.Bank));

            Assert.Equal(JournalStatus.Finalized, payment.Status.Status);
            Assert.Equal((0m, 110m, 110m), (_books.Receivables.Balance, _books.Bank.Balance, _books.Sales.Balance));
            Assert.Single(((Sale)payment.For).CompletedPayments);
        }

        [Fact]
        public void ApproveWithoutProcessingBooksTheSaleAndItsTax()
        {
            var payment = NewPayment(collects: false);

            // Without Process, Approve books Sales straight to Bank and books the tax of 10
            // against Costs.
            payment.Approve(_books.Bank);

            Assert.Equal((110m, 110m, 10m, 10m), (_books.Sales.Balance, _books.Bank.Balance, _incomeTax.Balance, _books.Costs.Balance));
            Assert.Same(_books.Bank, payment.ReceivedBy);
            Assert.Equal(new[] { ("Sales", "Bank", 110m), ("Costs", "Income tax", 10m) }, payment.Mutations.Select(i => (i.From.Name, i.To.Name, i.Amount)));
            Assert.Equal($"{110:C0} on Rooms", payment.ToString());
            Assert.Equal("finalized", payment.GetStatus().Text);
            var till = new Ledger { Name = "Till", Type = new LedgerType { IsAsset = true } };
            EntityHelper.Save(till);
            // A till without settings still books the tax, which brings the shared ledger to 20.
            NewPayment(collects: false).Approve(till);
            Assert.Equal(20m, _incomeTax.Balance);
        }

        [Fact]
        public void DeclineAndRefileRemoveTheBookings()
        {
            var declined = NewPayment();
            var refiled = NewPayment();
            declined.Process();
            refiled.Approve(_books.Bank);

            declined.Decline("Cancelled");
            refiled.Refile();

            // Decline sets ReceivedAmount to 0. Refile reopens the payment and clears ReceivedBy.
            // No bookings remain from either.
            Assert.Equal((JournalStatus.Declined, 0m), (declined.Status.Status, declined.ReceivedAmount));
            Assert.Equal("Declined Payment", declined.ToString());
            Assert.Equal(JournalStatus.Open, refiled.Status.Status);
            Assert.Null(refiled.ReceivedBy);
            Assert.Empty(PocoStore.Query<LedgerMutation>());
        }

        [Fact]
        public void GetUrlLinksToThePaymentPageForASaleThatCollects()
        {
            var payment = NewPayment();

            // Only a sale that collects, with a base URL set, gives a link; once the base URL is
            // cleared, GetUrl returns null.
            Assert.Equal($"http://localhost:5000/payment/{payment.ID}", payment.GetUrl("localhost"));
            Assert.Null(NewPayment(collects: false).GetUrl("localhost"));
            _books.Module.SetPaymentPageBaseUrl(null);
            Assert.Null(payment.GetUrl("localhost"));
        }
    }
}
