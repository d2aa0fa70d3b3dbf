/*
 * Declares the 1099-MISC 2025 fields as nullable properties: strings for names, addresses and
 * identifiers, decimals for amounts, and bools for check boxes. _1099_MISC.ToFieldData reads this
 * interface's properties, not the class's, so adding, renaming or removing a property here changes
 * the fields it emits.
 */
namespace FireFormInterfaces.Forms2025
{
	/// <summary>
	/// The fields of a form 1099-MISC for tax year 2025.
	/// </summary>
	public interface I_1099_MISC
	{
		/// <summary>
		/// Id is the one property that ToFieldData skips, so it never becomes a template field.
		/// </summary>
		long Id { get; set; }

		string? PAYERS_TIN_ { get; set; }

		string? PAYERS_name_1_ { get; set; }

		string? PAYERS_street_address_1_ { get; set; }

		string? PAYERS_street_address_2_ { get; set; }

		string? PAYERS_city_ { get; set; }

		string? PAYERS_state_ { get; set; }

		string? PAYERS_country_ { get; set; }

		string? PAYERS_postal_code_ { get; set; }

		string? PAYERS_telephone_no_ { get; set; }

		string? Payer_email_ { get; set; }

		string? RECIPIENTS_TIN_ { get; set; }

		string? RECIPIENTS_name_1_ { get; set; }

		string? RECIPIENTS_name_2_ { get; set; }

		string? RECIPIENTS_street_address_1_ { get; set; }

		string? RECIPIENTS_street_address_2_ { get; set; }

		string? RECIPIENTS_city_ { get; set; }

		string? RECIPIENTS_state_ { get; set; }

		string? RECIPIENTS_country_ { get; set; }

		string? RECIPIENTS_postal_code_ { get; set; }

		string? Recipient_email_ { get; set; }

		string? Recipient_phone_ { get; set; }

		/// <summary>
		/// In ToFieldData, every decimal amount here is written with two decimals in invariant
		/// culture, and a null amount becomes an empty string.
		/// </summary>
		decimal? Rents_ { get; set; }

		decimal? Royalties_ { get; set; }

		decimal? Other_income_ { get; set; }

		decimal? Federal_tax_withheld_ { get; set; }

		decimal? Tip_amount_ { get; set; }

		decimal? Overtime_amount_ { get; set; }

		decimal? Fishing_boat_proceeds_ { get; set; }

		decimal? Medical_and_health_ { get; set; }

		/// <summary>
		/// In ToFieldData, every bool here becomes "X" when true and an empty string when false or
		/// null.
		/// </summary>
		bool? Payer_made_direct_ { get; set; }

		decimal? Substitute_payments_ { get; set; }

		decimal? Crop_insurance_proceeds_ { get; set; }

		decimal? Gross_proceeds_paid_ { get; set; }

		decimal? Fish_purchased_resale_ { get; set; }

		decimal? Section_409A_deferrals_ { get; set; }

		bool? FATCA_filing_requirement_ { get; set; }

		decimal? Nonqualified_deferred_compensation_ { get; set; }

		bool? State_filing_a_ { get; set; }

		decimal? State_tax_withheld_A_ { get; set; }

		string? StatePayers_state_a1_ { get; set; }

		string? StatePayers_state_no_A_ { get; set; }

		decimal? State_income_A_ { get; set; }

		bool? State_filing_b_ { get; set; }

		decimal? State_tax_withheld_B_ { get; set; }

		string? StatePayers_state_b1_ { get; set; }

		string? StatePayers_state_no_B_ { get; set; }

		decimal? State_income_B_ { get; set; }

		string? Account_number_ { get; set; }

		bool? _2nd_TIN_not_ { get; set; }

		bool? CORRECTED_ { get; set; }

		bool? VOID_ { get; set; }
	}
}
