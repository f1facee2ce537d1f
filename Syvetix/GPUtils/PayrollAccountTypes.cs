/*
 * Numbers payroll account categories from 1 to 14, covering wages, withheld taxes, employer taxes,
 * benefits and workers' comp.
 */
namespace Syvetix.GPUtils {
	public enum PayrollAccountTypes {
		/// <summary>
		/// Numbering starts at 1, so a default-initialized value of zero matches no named member.
		/// </summary>
		GrossPay = 1,
		FederalTaxWithheld = 2,
		StateTaxWithheld = 3,
		LocalTaxWithheld = 4,
		DeductionWithholding = 5,
		EmployersTaxExpense = 6,
		BenefitsExpense = 7,
		BenefitsPayable = 8,
		TaxableBenefitsExpense = 9,
		TaxableBenefitsPayable = 10,
		SUTAPayable = 11,
		FUTAPayable = 12,
		WorkersCompTaxExpense = 13,
		WorkersCompTaxPayable = 14
	}
}
