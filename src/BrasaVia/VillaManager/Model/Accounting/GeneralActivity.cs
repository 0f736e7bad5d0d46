using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Model.Telegram;

namespace BrasaVia.VillaManager.Model.Accounting;

/// <summary>
/// Settings for rates.
/// </summary>
public class ActivityRateSettings
{
    /// <summary>
    /// Gets or sets wether we have a rate
    /// </summary>
    [PersistedState]
    public virtual bool HasRate { get; set; }

    /// <summary>
    /// Gets or sets the fee.
    /// </summary>
    [ConditionalAvailability("HasRate", true)]
    [PersistedState]
    [Required]
    public virtual decimal Fee { get; set; }

    /// <summary>
    /// Gets or sets the destination after the rate.
    /// </summary>
    [ConditionalAvailability("HasRate", true)]
    [PersistedState]
    [Required]
    public virtual GeneralActivity Destination { get; set; }

    /// <summary>
    /// Gets or sets the category this rate is recorded in.
    /// </summary>
    [ConditionalAvailability("HasRate", true)]
    [PersistedState]
    [Required]
    public virtual JournalCategory Category { get; set; }

    /// <summary>
    /// Gets or sets the category payouts are recorded in.
    /// </summary>
    [ConditionalAvailability("HasRate", true)]
    [PersistedState]
    [Required]
    public virtual JournalCategory PayoutCategory { get; set; }
}

/// <summary>
/// Model for General Activities.
/// </summary>
[PersistedEntity]
[ModuleItem("Accounting", "Activities")]
[Artwork("activity")]
public class GeneralActivity : Entity, IActivity, IRevenueContainer, IExpenseContainer
{
    /// <summary>
    /// Gets or set the rate settings.
    /// </summary>
    [PersistedState]
    [InsertPath]
    public virtual ActivityRateSettings RateSettings { get; set; }

    /// <summary>
    /// Gets or sets the organisational unit.
    /// </summary>
    [PersistedState]
    [InsertPath]
    public virtual OrganisationalUnit OrganisationalUnit { get; set; }

    /// <summary>
    /// The name.
    /// </summary>
    [PersistedState]
    [Required]
    [Searchable]
    [DefaultSortValue]
    public virtual string Name { get; set; }

    /// <summary>
    /// Gets or sets the category set.
    /// </summary>
    [PersistedState]
    [Required]
    public virtual JournalCategorySet CategorySet { get; set; }

    /// <summary>
    /// Gets or sets the expense management settings.
    /// </summary>
    [InsertPath]
    [PersistedState]
    public virtual ExpenseManagementSettings ExpenseManagement { get; set; }

    /// <inheritdoc cref="IActivity"/>
    public virtual bool CalculateTaxes()
    {
        // Throws when OrganisationalUnit is null. Callers rely on every activity used by an
        // expense having a unit.
        return OrganisationalUnit.CalculateTaxes;
    }

    /// <summary>
    /// Gets the payments received by this activity
    /// </summary>
    public virtual IQueryable<Payment> Payments => EntityStore.Query<Payment>().Where(i => i.Owner == this);

    /// <summary>
    /// Gets the expenses by this activity
    /// </summary>
    public virtual IQueryable<Expense> Expenses => EntityStore.Query<Expense>().Where(i => i.Owner == this);

    /// <inheritdoc/>
    public override string ToString()
    {
        return Name;
    }
}

/// <summary>
/// Represents activity related settings.
/// </summary>
public class ActivitySettings
{
    /// <summary>
    /// Gets the General Activity.
    /// </summary>
    [PersistedState]
    [Required]
    public virtual GeneralActivity Activity { get; set; }
}

/// <summary>
/// Settings for expense management.
/// </summary>
public class ExpenseManagementSettings
{
    /// <summary>
    /// Gets or sets what telegram bot managing the agent.
    /// </summary>
    [PersistedState]
    public virtual Bot VirtualAssistant { get; set; }
}

/// <summary>
/// Represents settings for journal categories.
/// </summary>
public class JournalCategorySettings
{
    /// <summary>
    /// Gets a boolean wether this category can be used within a manual journal.
    /// </summary>
    [PersistedState]
    public virtual bool IsBookable { get; set; }

    /// <summary>
    /// Gets a boolean wether this category can be used as an expense.
    /// </summary>
    [PersistedState]
    public virtual bool IsExpense { get; set; }

    /// <summary>
    /// Gets a boolean wether this category can be used as an income.
    /// </summary>
    [PersistedState]
    public virtual bool IsIncome { get; set; }

    /// <summary>
    /// Gets a boolean wether this category allows for Vat.
    /// </summary>
    [PersistedState]
    public virtual bool HasVat { get; set; }

    /// <summary>
    /// Gets the vat rate of this category.
    /// </summary>
    [PersistedState]
    [ConditionalAvailability("HasVat", true)]
    public virtual decimal VatRate { get; set; }

    /// <summary>
    /// Gets or sets the tax rule for income revenue.
    /// </summary>
    [PersistedState]
    [ConditionalAvailability("IsIncome", true)]
    public virtual TaxRule IncomeTaxRule { get; set; }

    /// <summary>
    /// Gets or sets the tax rule for Expenses.
    /// </summary>
    [PersistedState]
    [ConditionalAvailability("IsExpense", true)]
    public virtual TaxRule ExpenseTaxRule { get; set; }
}

/// <summary>
/// Represents transaction information.
/// </summary>
public class TransationInformation : Component
{
    /// <summary>
    /// Gets the ledger this was transferred to.
    /// </summary>
    [DefaultOutput]
    public virtual Ledger To { get; set; }

    /// <summary>
    /// Gets the amount transferred.
    /// </summary>
    [DefaultOutput]
    [FormatString("{0:C0}")]
    public virtual decimal Amount { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Amount is shown as currency with no decimals, for example "€1,235 to Bank" for 1234.5
        // under a euro culture.
        return string.Format("{0:C0} to {1}", Amount, To);
    }
}
