using System.Collections.Generic;
using System.Linq;
using BrasaVia.VillaManager.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;

namespace BrasaVia.VillaManager.Model.Accounting;

/// <summary>
/// Represents a journal item within accounting.
/// </summary>
[PersistedEntity]
public abstract class Journal : Entity, IStatusContainer
{
    /// <summary>
    /// Gets the mutation id.
    /// </summary>
    [PersistedState]
    [Availability(Availability.Restricted)]
    [Searchable]
    public virtual string MutationID { get; set; }

    /// <summary>
    /// The sequence number is one plus the count of other journals created on the same date at or
    /// before this one. Deleting a journal can therefore make a later ID repeat an earlier one.
    /// </summary>
    private string GenerateID()
    {
        var search = EntityStore.Query<Journal>()
            .Where(i => i != this && i.CreatedDate.Date >= this.CreatedDate.Date &&
                        i.CreatedDate <= this.CreatedDate).Count() + 1;

        // Numbers below 10 are zero-padded to two digits, giving for example M-ZDG-20240105-03.
        // From 10 upward the number is written as it is.
        if (search < 10)
        {
            return $"M-ZDG-{CreatedDate:yyyyMMdd}-0{search}";
        }

        return $"M-ZDG-{CreatedDate:yyyyMMdd}-{search}";
    }

    /// <summary>
    /// Declines the journal
    /// </summary>
    /// <param name="reason">The reason.</param>
    [ModelMethod(GroupName = "Approval", ConfirmMessage = "Are you sure you with to decline this expense?")]
    public virtual void Decline(string reason)
    {
        // Status is dereferenced here, so it must already exist. OnCreating guarantees this for
        // any created journal.
        Status.Status   = JournalStatus.Declined;
        this.Save();
    }

    /// <inheritdoc/>
    public virtual EntityStatus GetStatus()
    {
        if (Status == null)
        {
            return new EntityStatus("new");
        }

        // Processing uses the Error severity, the same as Declined. Any status value not listed
        // here throws.
        switch (Status.Status)
        {
            case JournalStatus.Open:
                return new EntityStatus(EntityStatus.StatusSeverity.Warning, "open");
            case JournalStatus.Finalized:
                return new EntityStatus(EntityStatus.StatusSeverity.Success, "finalized");
            case JournalStatus.Declined:
                return new EntityStatus(EntityStatus.StatusSeverity.Error, "declined");
            case JournalStatus.Processing:
                return new EntityStatus(EntityStatus.StatusSeverity.Error, "processing");
        }

        throw new System.Exception("Unknown status");
    }

    /// <summary>
    /// Gets the status settings.
    /// </summary>
    [PersistedState]
    [InsertPath]
    public virtual JournalStatusSettings Status { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    [PersistedState]
    [PropertyContext("multiline")]
    [Searchable]
    public virtual string Description { get; set; }

    /// <inheritdoc/>
    protected override void OnBeforeDelete()
    {
        // Clears all ledger bookings made by this journal so deleting it leaves no orphaned
        // mutations.
        Ledger.RemoveFromLedger(this);
    }

    /// <inheritdoc/>
    public override void OnCreating()
    {
        if (Status == null)
        {
            Status = new JournalStatusSettings();
        }

        // A ReceivedDate that is already set, for example by a bot filing, is kept. Only missing
        // dates default to the current UTC time.
        if (!Status.ReceivedDate.HasValue)
        {
            Status.ReceivedDate = System.DateTime.UtcNow;
        }

        // The ID is generated once, at creation, from CreatedDate.
        MutationID = GenerateID();
        base.OnCreating();
    }
}

/// <summary>
/// Represents settings for journal category other costs.
/// </summary>
public class JournalCategoryOtherCosts
{
    /// <summary>
    /// Gets the percentage.
    /// </summary>
    [PersistedState]
    [DefaultOutput]
    [FormatString("{0:N2}%")]
    public virtual decimal Percentage { get; set; }

    /// <summary>
    /// Gets or sets the ledger.
    /// </summary>
    [DefaultOutput]
    [PersistedState]
    [Filter(typeof(ExpenseLedgers))]
    public virtual Ledger Ledger { get; set; }

    /// <summary>
    /// Gets or sets the offset account.
    /// </summary>
    [PersistedState]
    [Filter(typeof(LiabilityLedgers))]
    public virtual Ledger OffsetAccount { get; set; }
}

/// <summary>
/// Model for journal category sets.
/// </summary>
[PersistedEntity]
[ModuleItem("Accounting", "CategorySets")]
[Artwork("category")]
public class JournalCategorySet : Entity
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    [PersistedState]
    [Required]
    [Searchable]
    [DefaultSortValue]
    public virtual string Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Gets or sets the expense categories.
    /// </summary>
    [PersistedState]
    [Filter(typeof(ExpenseJournalCategories))]
    public virtual ISet<JournalCategory> ExpenseCategories { get; set; }

    /// <summary>
    /// Gets or sets the income categories.
    /// </summary>
    [PersistedState]
    [Filter(typeof(IncomeJournalCategories))]
    public virtual ISet<JournalCategory> IncomeCategories { get; set; }
}
