/*
 * Concrete form that Program deserializes from JSON; it also serves to locate the plug-in
 * assembly. Its properties mirror I_1099_MISC one for one. ToFieldData turns them into named
 * string values for filling a template, reading the interface's properties, so a property declared
 * only on this class would not be emitted.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2025;

namespace FireFormData.Forms2025
{
	/// <summary>
	/// A form 1099-MISC for tax year 2025.
	/// </summary>
	public class _1099_MISC : I_1099_MISC
	{
		public long Id { get; set; }

		public string? PAYERS_TIN_ { get; set; }

		public string? PAYERS_name_1_ { get; set; }

		public string? PAYERS_street_address_1_ { get; set; }

		public string? PAYERS_street_address_2_ { get; set; }

		public string? PAYERS_city_ { get; set; }

		public string? PAYERS_state_ { get; set; }

		public string? PAYERS_country_ { get; set; }

		public string? PAYERS_postal_code_ { get; set; }

		public string? PAYERS_telephone_no_ { get; set; }

		public string? Payer_email_ { get; set; }

		public string? RECIPIENTS_TIN_ { get; set; }

		public string? RECIPIENTS_name_1_ { get; set; }

		public string? RECIPIENTS_name_2_ { get; set; }

		public string? RECIPIENTS_street_address_1_ { get; set; }

		public string? RECIPIENTS_street_address_2_ { get; set; }

		public string? RECIPIENTS_city_ { get; set; }

		public string? RECIPIENTS_state_ { get; set; }

		public string? RECIPIENTS_country_ { get; set; }

		public string? RECIPIENTS_postal_code_ { get; set; }

		public string? Recipient_email_ { get; set; }

		public string? Recipient_phone_ { get; set; }

		public decimal? Rents_ { get; set; }

		public decimal? Royalties_ { get; set; }

		public decimal? Other_income_ { get; set; }

		public decimal? Federal_tax_withheld_ { get; set; }

		public decimal? Tip_amount_ { get; set; }

		public decimal? Overtime_amount_ { get; set; }

		public decimal? Fishing_boat_proceeds_ { get; set; }

		public decimal? Medical_and_health_ { get; set; }

		public bool? Payer_made_direct_ { get; set; }

		public decimal? Substitute_payments_ { get; set; }

		public decimal? Crop_insurance_proceeds_ { get; set; }

		public decimal? Gross_proceeds_paid_ { get; set; }

		public decimal? Fish_purchased_resale_ { get; set; }

		public decimal? Section_409A_deferrals_ { get; set; }

		public bool? FATCA_filing_requirement_ { get; set; }

		public decimal? Nonqualified_deferred_compensation_ { get; set; }

		public bool? State_filing_a_ { get; set; }

		public decimal? State_tax_withheld_A_ { get; set; }

		public string? StatePayers_state_a1_ { get; set; }

		public string? StatePayers_state_no_A_ { get; set; }

		public decimal? State_income_A_ { get; set; }

		public bool? State_filing_b_ { get; set; }

		public decimal? State_tax_withheld_B_ { get; set; }

		public string? StatePayers_state_b1_ { get; set; }

		public string? StatePayers_state_no_B_ { get; set; }

		public decimal? State_income_B_ { get; set; }

		public string? Account_number_ { get; set; }

		public bool? _2nd_TIN_not_ { get; set; }

		public bool? CORRECTED_ { get; set; }

		public bool? VOID_ { get; set; }

		/// <summary>
		/// One field per property but Id, named the property's name + "#" so that the print classes can append the slot number:
		/// amounts as "0.00", a true flag as "X", null and false as "".
		/// </summary>
		public List<FieldData> ToFieldData()
		{
			List<FieldData> result = new();
			// The interface has 52 properties; after Id is skipped, every form yields exactly 51
			// entries, including empty ones. GetValue works on this because the class implements
			// the interface.
			foreach (PropertyInfo property in typeof(I_1099_MISC).GetProperties())
			{
				// Id is the record key, not a printed box, so it is left out.
				if (property.Name == nameof(Id))
				{
					continue;
				}
				// A nullable property boxes as its underlying value or as null, so the patterns
				// see plain decimal or bool, and null falls to the discard. For example, Rents_ =
				// 1234.567 gives "1234.57", and the invariant culture keeps the dot on any
				// machine.
				string value = property.GetValue(this) switch
				{
					decimal amount => amount.ToString("0.00", CultureInfo.InvariantCulture),
					bool flag => flag ? "X" : string.Empty,
					string text => text,
					_ => string.Empty
				};
				// For example, RECIPIENTS_TIN_ yields the field "RECIPIENTS_TIN_#".
				result.Add(new() { Name = property.Name + "#", Value = value });
			}
			return result;
		}
	}
}
