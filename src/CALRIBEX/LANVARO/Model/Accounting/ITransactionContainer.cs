namespace CALRIBEX.LANVARO.Model.Accounting
{
    using CALRIBEX.LANVARO.Model.Attribute;

    /// <summary>
    /// Defines a contract for any entity that contains transactions.
    /// </summary>
    public interface ITransactionContainer : IEntity
    {
        /// <summary>
        /// Gets or sets the name of the transaction container, e.g., "Cash" or "Savings"
        /// </summary>
        [PersistedState]
        [DefaultSortValue]
        [Searchable]
        string Name { get; set; }
    }
}
