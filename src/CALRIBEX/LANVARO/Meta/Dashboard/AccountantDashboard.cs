/*
 * Registers two dashboard lists: expenses and payments whose status is Open or Processing. Each
 * list has a title, a description and a filter expression written as a string.
 */
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;

namespace CALRIBEX.LANVARO.Meta.Dashboard
{
    public class AccountantDashboard : IDashboardContentProvider
    {
        public void SetDetails(DashboardData context)
        {
            context.RegisterQuery<Expense>( "Filed expenses", "These expenses have been filed that still await approval.", "Status.Status == \"Open\" || Status.Status == \"Processing\"" );
            context.RegisterQuery<Payment>( "Waiting for payment", "These sent invoices are still waiting to get paid.", "Status.Status == \"Open\" || Status.Status == \"Processing\"" );
        }
    }
}
