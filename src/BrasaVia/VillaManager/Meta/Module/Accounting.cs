using BrasaVia.VillaManager.Model.Accounting;
using CALRIBEX.LANVARO.Database.Query.Operator.Logical;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Meta.Bot.DocumentProcessor;
using CALRIBEX.LANVARO.Meta.Module;
using CALRIBEX.LANVARO.Model.Domain;
using CALRIBEX.LANVARO.Model.Query.Operator.Field;

namespace BrasaVia.VillaManager.Meta.Module;

/// <summary>
/// The module declaration for the accounting module.
/// </summary>
public class Accounting : CALRIBEX.LANVARO.Module.Module
{
	#region Properties

	/// <summary>
	/// Provides the key for the accountant profile.
	/// </summary>
	public const string ACCOUNTANT_PROFILE = "accountant";

	#endregion

	#region Public members

	/// <inheritdoc />
	public override void Apply( ApplicationMappingConfiguration mapping )
	{
		//Registers the telegram bot for the accounting module.
		mapping.Modules.RegisterModule<TelegramModule>()
			.RegisterImageProcessor<ExpenseReceipt>();

		//Registers all claims.
		mapping.Security.RegisterClaim<Security.Claim.NewExpenseClaim>();
		// The payment claims cover the new, open, processing and finalized states, so each status
		// can carry its own restrictions.
		mapping.Security.RegisterClaim<Security.Claim.NewPaymentClaim>();
		mapping.Security.RegisterClaim<Security.Claim.OpenPaymentClaim>();
		mapping.Security.RegisterClaim<Security.Claim.ProcessingPaymentClaim>();
		mapping.Security.RegisterClaim<Security.Claim.FinalizedPaymentClaim>();
		mapping.Security.RegisterClaim<Security.Claim.OpenExpenseClaim>();
		mapping.Security.RegisterClaim<Security.Claim.FinalizedExpenseClaim>();
		// Each ledger claim applies to ledgers lacking one account kind and removes the actions
		// that kind needs; one ledger can match several claims at once.
		mapping.Security.RegisterClaim<Security.Claim.NonBankLedgerClaim>();
		mapping.Security.RegisterClaim<Security.Claim.NonLiabilityLedgerClaim>();
		mapping.Security.RegisterClaim<Security.Claim.NonAssetLedgerClaim>();
		mapping.Security.RegisterClaim<Security.Claim.NonEquityLedgerClaim>();

		//Adds the dashboard content.
		mapping.UI.RegisterDashboardContentProvider<Dashboard.AccountantDashboard>( ACCOUNTANT_PROFILE );

		//Registers all sorter.
		mapping.Model.RegisterSorter<Sorter.AccountingSorter>();
		
		//Registers all profiles.
		mapping.Security.RegisterAccessPolicy<Security.Profile.AccountantProfile>( ACCOUNTANT_PROFILE,
			"Accountant" );
		// The tax manager profile key is a literal here, while the accountant key comes from
		// ACCOUNTANT_PROFILE, which the dashboard registration shares.
		mapping.Security.RegisterAccessPolicy<Security.Profile.TaxRuleManagerProfile>( "taxmanager",
			"Tax manager" );

		//Registers the telegram module.
		mapping.Modules.RegisterModule<TelegramModule>()
			.RegisterImageProcessor<ExpenseReceipt>();
	}

	#endregion
}
