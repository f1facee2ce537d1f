/*
 * Builds per-employee state, SUTA, local and other-deduction tax rows for the reporting year from
 * the UPR30301 history header table. It first loads the local and NJ deduction maps and passes the
 * reporting dates to ProcHis. It then reads every UPR30301 row for the year and folds each one
 * into a ProcHisHead kept per employee in emphishead. A second pass turns each accumulated head
 * into rows in the mds tables, applying options read through BoolInfo. SQL and row-level failures
 * are collected in IntegrationErrors rather than thrown, so processing continues past them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Syvetix.GSUtils;

namespace Syvetix
{
	public partial class GreatPlainsIntegration : IIntegration
	{

      private void FillUsingTranHisHead(ProgressBar prog)
	  {
          bool fromFormsWizard = false;
          try
          {
              // A missing key or null value throws here; the exception is logged and the flag
              // stays false, so the local mapping table is used.
              fromFormsWizard = (otherinfo["FromFormsWizard"].ToString().ToLower() == "true");
          }
          catch (Exception ex)
          {
              GSUtils.Logger.WriteToLog("Error trying to figure out if I came from the formsWizard", ex);
          }

          if (!fromFormsWizard)
          {
              GSUtils.Logger.WriteToLog("We are not from the forms wizard so I'm going to use my local mapping table.");
              HashFillLocalMap();
          }

		 HashFillNJDeds();
		 // The reporting dates are handed to ProcHis before any history row is read.
		 GreatPlainsIntegration.ProcHis.SetDates(this.ReportingDate, this.ReportingPeriodBeginDate, this.ReportingPeriodEndDate);

		 // Reset on every call, so totals never carry over from an earlier run.
		 emphishead = new Hashtable();

		 string pshead = "SELECT EMPLOYID, PYRLRTYP, PAYROLCD,";
		 pshead += " MTDWAGES_1, MTDWAGES_2, MTDWAGES_3, MTDWAGES_4, MTDWAGES_5, MTDWAGES_6, MTDWAGES_7, MTDWAGES_8, MTDWAGES_9, MTDWAGES_10, MTDWAGES_11, MTDWAGES_12,";
		 pshead += " MTDHOURS_1, MTDHOURS_2, MTDHOURS_3, MTDHOURS_4, MTDHOURS_5, MTDHOURS_6, MTDHOURS_7, MTDHOURS_8, MTDHOURS_9, MTDHOURS_10, MTDHOURS_11, MTDHOURS_12,";
		 pshead += " STXBLWGS_1, STXBLWGS_2, STXBLWGS_3, STXBLWGS_4, STXBLWGS_5, STXBLWGS_6, STXBLWGS_7, STXBLWGS_8, STXBLWGS_9, STXBLWGS_10, STXBLWGS_11, STXBLWGS_12,";
		 pshead += " LCTXBLWG_1, LCTXBLWG_2, LCTXBLWG_3, LCTXBLWG_4, LCTXBLWG_5, LCTXBLWG_6, LCTXBLWG_7, LCTXBLWG_8, LCTXBLWG_9, LCTXBLWG_10, LCTXBLWG_11, LCTXBLWG_12";
		 pshead += " FROM UPR30301";
          // Only the reporting year's rows are read; ordering by EMPLOYID keeps each employee's
          // rows together.
          pshead += " WHERE YEAR1 = " + ReportingDate.Year;
		 pshead += " ORDER BY EMPLOYID";

		 string empid;
		 GreatPlainsIntegration.ProcHisHead head;


		 try
		 {
             using (SqlConnection sqlcon = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
             {
                     // The same command first runs a count query to size the progress bar, then
                     // its text is swapped for the full select.
                     SqlCommand cmd = new SqlCommand(SqlUtils.GetCountSql(pshead), sqlcon);
                     cmd.CommandTimeout = COMMANDTIMEOUT;

                     prog.Value = 0;
                     prog.Maximum = Convert.ToInt32(cmd.ExecuteScalar());
                     cmd.CommandText = pshead;

                     using (GSSqlDataReader r = (GSSqlDataReader)cmd.ExecuteReader())
                     {
                         while (r.Read())
                         {
                             empid = r.GetString("EMPLOYID");
                             head = new GreatPlainsIntegration.ProcHisHead();
                             // An employee can have several rows, and all of them add into the
                             // same ProcHisHead stored under the employee ID.
                             if (emphishead.Contains(empid))
                             {
                                 head = (GreatPlainsIntegration.ProcHisHead)emphishead[empid];
                             }
                             else
                             {
                                 emphishead.Add(empid, head);
                             }

                             // In binary stream mode an employee with a facility mapping is
                             // processed under that facility instead of companyID.
                             if (binaryStream && binaryStreamEmpFacilities.ContainsKey(empid))
                             {
                                 head.AddHistoryHeadRow(r, binaryStreamEmpFacilities[empid], maplocals, njdeds, paytypes, otherdeds);
                             }
                             else
                             {
                                 head.AddHistoryHeadRow(r, companyID, maplocals, njdeds, paytypes, otherdeds);
                             }
                             prog.Increment(1);
                         }
                     }
			}

		}
		catch (Exception e)
		{
                // A failure partway through still lets the output pass below run over the
                // employees read before it.
                IntegrationErrors.Add("There was a error reading from the SQL table UPR30301 (Transaction History Header).  Error: " + e.Message);
		}



		 foreach (string key in emphishead.Keys)
		 {
			 head = (GreatPlainsIntegration.ProcHisHead)emphishead[key];
			 // This row is not added here. It serves as the lookup key for GetUpdateRows below
			 // unless the non-profit branch replaces it with a new row.
			 DataRow newrow = mds.EmployeeSutaInfo.NewRow();
			 newrow["CompanyID"] = companyID;
             if (binaryStream && binaryStreamEmpFacilities.ContainsKey(key))
             {
                    newrow["CompanyID"] = binaryStreamEmpFacilities[key];
             }
			 newrow["EmployeeID"] = key;

              //determine different states.
              List<string> states = new List<string>();
              // Collects the union of states from States and StateOthers, with States' keys first
              // and no duplicates.
              foreach (string k in head.States.Keys)
              {
                  states.Add(k);
              }
              foreach (string k in head.StateOthers.Keys)
              {
                  if (!states.Contains(k))
                  {
                      states.Add(k);
                  }
              }

			 foreach (string StateState in states)
			 {
                 if (!head.States.ContainsKey(StateState))
                 {
                     // A state found only in StateOthers gets an empty StateHisHead so it still
                     // produces a state W2 row.
                     head.States.Add(StateState, new ProcHisHead.StateHisHead(null));
                 }
				 ProcHisHead.StateHisHead statehis = (ProcHisHead.StateHisHead)head.States[StateState];
				 DataRow newstaterow = mds.EmployeeStateW2.NewRow();
				 newstaterow["CompanyID"] = companyID;
                    if (binaryStream && binaryStreamEmpFacilities.ContainsKey(key))
                    {
                        newstaterow["CompanyID"] = binaryStreamEmpFacilities[key];
                    }
				 newstaterow["EmployeeID"] = key;
				 newstaterow["State"] = StateState;
				 newstaterow["QuarterlyStateWages"] = statehis.QuarterlyWages;
				 newstaterow["QuarterlyStateTaxWithheld"] = statehis.QuarterlyTaxWithheld;

				 // Annual state amounts are reported only for CA when chkSuta is set; every other
				 // state gets "0.00".
				 if ((BoolInfo("chkSuta") && (StateState == "CA")))
				 {
					 newstaterow["AnnualStateWages"] = statehis.AnnualWages;
					 newstaterow["AnnualStateTaxWithheld"] = statehis.AnnualTaxWithheld;
				 }
				 else
				 {
					 newstaterow["AnnualStateWages"] = "0.00";
					 newstaterow["AnnualStateTaxWithheld"] = "0.00";
				 }
                    // For NJ, the three misc money values come from the NJ StateOthers entry and
                    // are formatted with two decimals, for example 12.5 becomes "12.50".
                    if (StateState == "NJ" && head.StateOthers.Contains("NJ"))
                    {
                        ProcHisHead.StateOther so = (ProcHisHead.StateOther)head.StateOthers["NJ"];
                        newstaterow["StateW2MiscMoney1"] = so.StateW2MiscMoney1.ToString("f2");
                        newstaterow["StateW2MiscMoney2"] = so.StateW2MiscMoney2.ToString("f2");
                        newstaterow["StateW2MiscMoney3"] = so.StateW2MiscMoney3.ToString("f2");
                    }

				 // With both chkSuta and NonProfit set, each state gets a fresh SUTA row, which
				 // also becomes the key for the tip and hours lookups that follow.
				 if (BoolInfo("chkSuta") && BoolInfo("NonProfit"))
				 {
					 newrow = mds.EmployeeSutaInfo.NewRow();
					 newrow["CompanyID"] = companyID;
                        if (binaryStream && binaryStreamEmpFacilities.ContainsKey(key))
                        {
                            newrow["CompanyID"] = binaryStreamEmpFacilities[key];
                        }
					 
					 newrow["EmployeeID"] = key;
					 newrow["State"] = StateState;
				
					 try
					 {

						 // Negative quarterly wages are reported and then set to zero on the
						 // StateHisHead before the SUTA amounts are taken from it.
						 if (statehis.QuarterlyWages < 0)
						 {
							 IntegrationErrors.Add("NON PROFIT Employee (" + key + ") has a negative wage amount of " + statehis.QuarterlyWages.ToString("c") + 
								 " for state " + StateState + " and will have this amount zeroed out.");
							 statehis.QuarterlyWages = 0;
						 }

						 // States with no SUTA wage base get no SUTA row.
						 if (sutawagebase.ContainsKey(StateState))
						 {

						 // States missing from sutawagebase get no SUTA row.
						 decimal wagebase = (decimal)sutawagebase[StateState];

						 newrow["QuarterlySutaWages"] = statehis.QuarterlyWages;
						 newrow["QuarterlyTaxableWages"] = "0.00";
						 // Quarterly taxable wages equal the full quarterly wages only for
						 // reimbursable employers; otherwise they are "0.00".
						 if (BoolInfo("ReimbursableEmployer"))
						 {
							 newrow["QuarterlyTaxableWages"] = statehis.QuarterlyWages;
						 }

						 newrow["QuarterlySutaExcessWages"] = "0.00";
						 newrow["AnnualSutaWages"] = statehis.AnnualWages;
						 // Annual wages are split at the wage base. With a base of 7000 and annual
						 // wages of 9500, taxable is 7000 and excess is 2500; with annual wages of
						 // 4000, taxable is 4000 and excess is 0.
						 decimal tempvar = Math.Min(wagebase, statehis.AnnualWages);
						 newrow["AnnualTaxableWages"] = tempvar;
						 newrow["AnnualSutaExcessWages"] = statehis.AnnualWages - tempvar;

						 newrow["WeeksWorked"] = 0M;
						 newrow["HoursWorked"] = 0M;
						 newrow["WorkedOn12th1"] = false;
						 newrow["WorkedOn12th2"] = false;
						 newrow["WorkedOn12th3"] = false;
						 mds.EmployeeSutaInfo.AddRow(newrow);
						 }
					 }
					 catch (Exception e)
					 {
                                IntegrationErrors.Add("Error adding SUTA wages for NON PROFIT employee (" + key + ", " + companyID + ") Error: " + e.Message);
					 }
				 }

				 // For WY, NV and IN, the employee's tip total is written into the first row
				 // returned by GetUpdateRows for the current state. Nothing happens when no row is
				 // returned.
				 if (StateState == "WY" || StateState == "NV" || StateState == "IN")
				 {
					 newrow["State"] = StateState;
					 DataRow[] updaterows = mds.EmployeeSutaInfo.GetUpdateRows(newrow);
					 if (updaterows.Length > 0)
					 {
						 updaterows[0]["QuarterlyTipIncome"] = head.Tips;
					 }
				 }

				 try
				 {
					 mds.EmployeeStateW2.AddRow(newstaterow);
				 }
				 catch (Exception e)
				 {
					 IntegrationErrors.Add("Error adding State wages. Error: " + e.Message);
				 }

				 if (BoolInfo("HoursFromHistory"))
				 {
					 newrow["State"] = StateState;
					 DataRow[] updaterows = mds.EmployeeSutaInfo.GetUpdateRows(newrow);
					 // Hours are written only when positive, and the int cast drops the fraction,
					 // so 37.75 becomes 37.
					 if (updaterows.Length > 0 && head.Hours > 0M)
					 {
						 updaterows[0]["HoursWorked"] = (int)head.Hours;
					 }
				 }
			 }
	

				if (key == "EMPL4821")
				{
					string localDebugString = "Locals:\r\n";
					foreach (GreatPlainsIntegration.LocalKey localString in head.Locals.Keys)
					{
						localDebugString += localString.Local + "\r\n";
					}
					GSUtils.Logger.WriteToLog(String.Format("About to add EMPL4821 to local mds. {0}.", localDebugString));

				}
				 foreach (GreatPlainsIntegration.LocalKey localKey in head.Locals.Keys)
				 {
				 GreatPlainsIntegration.ProcHisHead.LocalHisHead localhead = (GreatPlainsIntegration.ProcHisHead.LocalHisHead)head.Locals[localKey];
				 DataRow newlocalrow = mds.EmployeeLocalW2.NewRow();
				 newlocalrow["CompanyID"] = companyID;
                    if (binaryStream && binaryStreamEmpFacilities.ContainsKey(key))
                    {
                        newlocalrow["CompanyID"] = binaryStreamEmpFacilities[key];
                    }
				 newlocalrow["EmployeeID"] = key;
				 newlocalrow["State"] = localKey.State;
				 newlocalrow["LocalCode"] = localKey.Local;
				 newlocalrow["MunicipalityCode"] = string.Empty;
				 // A Municipality of "N/A" leaves MunicipalityCode empty.
				 if (localKey.Municipality != "N/A")
				 {
					 newlocalrow["MunicipalityCode"] = localKey.Municipality;
				 }
				 // PA rows also copy Municipality unchanged into PSDCode.
				 if (localKey.State == "PA")
				 {
					 newlocalrow["PSDCode"] = localKey.Municipality;
				 }
				 newlocalrow["LocalityName"] = localKey.LocalityName; 
				 newlocalrow["LocalTaxType"] = localKey.TaxType.ToString();


				 // Either the monthly or the quarterly columns are filled, never both, depending
				 // on chkMonthlyAct32.
				 if (BoolInfo("chkMonthlyAct32"))
				 {
					 newlocalrow["MonthlyLocalWages"] = localhead.MonthlyWages;
					 newlocalrow["MonthlyLocalTaxWithheld"] = localhead.MonthlyTaxWithheld;
				 }
				 else
				 {
					 newlocalrow["QuarterlyLocalWages"] = localhead.QuarterlyWages;
					 newlocalrow["QuarterlyLocalTaxWithheld"] = localhead.QuarterlyTaxWithheld;
				 }

					// When the reporting date is December 31, annual local amounts are zeroed for
					// every state except PA.
					if(ReportingDate.Month == 12 && ReportingDate.Day == 31 && newlocalrow["State"].ToString() != "PA")
					{
						newlocalrow["AnnualLocalWages"] = 0;
						newlocalrow["AnnualLocalTaxWithheld"] = 0;
					}
					else
					{
						newlocalrow["AnnualLocalWages"] = localhead.AnnualWages;
						newlocalrow["AnnualLocalTaxWithheld"] = localhead.AnnualTaxWithheld;
					
					}

				 try
				 {
					 // Rows are added only when the sum of the annual and quarterly wage and tax
					 // amounts is positive, so a locality with all zeros gets no row. Monthly
					 // amounts are not part of this sum.
					 if (localhead.AnnualWages + localhead.AnnualTaxWithheld + localhead.QuarterlyTaxWithheld + localhead.QuarterlyWages > 0)
					 {
					 mds.EmployeeLocalW2.AddRow(newlocalrow);
					 }

				 }
				 catch (Exception e)
				 {
					 IntegrationErrors.Add("Error adding local wages. Error: " + e.Message);
				 }
				 }
         

            foreach (GreatPlainsIntegration.ProcHisHead.OtherDedHisHead ohead in head.OtherDeds)
			 {
				 DataRow newotherrow = mds.EmployeeOtherDeduction.NewRow();
				 newotherrow["CompanyID"] = companyID;
                    if (binaryStream && binaryStreamEmpFacilities.ContainsKey(key))
                    {
                        newotherrow["CompanyID"] = binaryStreamEmpFacilities[key];
                    }
				 newotherrow["EmployeeID"] = key;
				 newotherrow["Type"] = ohead.Type;
				 newotherrow["OtherDeductionCode"] = ohead.OtherDed;
				 newotherrow["MunicipalityCode"] = ohead.MunicipalityCode;
				 // The target column is named by the deduction's DeductionAmount. It receives the
				 // quarterly amount when chkQuarterlyLocal is set and the annual amount otherwise.
				 newotherrow[ohead.DeductionAmount] = BoolInfo("chkQuarterlyLocal") ? ohead.QuarterlyDeduction : ohead.AnnualDeduction;

				 

				 try
				 {
					 // AddandCombine is used instead of AddRow, so several deductions for the same
					 // employee can end up in one row.
					 mds.EmployeeOtherDeduction.AddandCombine(newotherrow);
				 }
				 catch (Exception e)
				 {
					 IntegrationErrors.Add("Error adding other deduction amounts. Error: " + e.Message);
				 }
			 }

		 } //foreach


		
	 }  //FillUsingTranHisHead



    }
}
