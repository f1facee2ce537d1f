/*
 * Loads employee master records from the Great Plains company database into the MDS employee
 * table, shaping each row into address, tax, pay and EEO fields. It first fills the lookup hashes
 * this method reads (non-employee classes, officers, reporting-unit maps and, for EEO, job
 * classes). It then builds one SELECT whose columns, joins and filters depend on the darwin,
 * binaryStream, 401k and EEO options. While it reads, it records per-employee facts in shared
 * fields (wcclasscodes, worksites, empReportingUnitNumbers, darwinempinfo,
 * binaryStreamEmpFacilities). Query and row failures are added to IntegrationErrors instead of
 * being thrown.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Syvetix.GSUtils;
using PayType = Syvetix.DynamicsGpIntegration.PayType;
using PayTypeKey = Syvetix.DynamicsGpIntegration.PayTypeKey;

namespace Syvetix
{
	public partial class GreatPlainsIntegration : IIntegration
	{
		#region FillEmployeeInfo
		private void FillEmployeeInfo(System.Windows.Forms.ProgressBar prog)
		{
			// These lookups must be filled before the reader loop, which reads nonempclasses,
			// officers and mapReportingUnits for every row.
			FillNonEmpClassesHash ();
			FillOfficersHash();
			FillWorkSiteHash();
			HashFillReportingUnitMap();
			if(BoolInfo("chkEEO"))
			{
				FillJobClassMap();
			}
			bool qualify_hire_field = false;
			using (SqlConnection cn = GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
			{
				// Checks whether UPR00300 has a QualifiedHire column in this database. The same
				// flag later adds the column to the SELECT and guards the read, so the two must
				// stay in step or the reader will ask for a column that was never selected.
				qualify_hire_field = SqlUtils.ExecuteScalarInt ("select COUNT(*) from syscolumns sc join sysobjects so on so.id = sc.id where so.name = 'UPR00300' and sc.name = 'QualifiedHire'", cn) > 0;
			}
			// Rebuilt on each call, so workers' comp codes from an earlier load do not carry over.
			wcclasscodes = new Hashtable();
			string sql = "SELECT EMP.EMPLOYID AS EMPLOYID, EMPLCLAS, LASTNAME, FRSTNAME, MIDLNAME, SOCSCNUM,";
			sql+=" AD.ADDRESS1, AD.ADDRESS2, AD.ADDRESS3, AD.CITY, AD.STATE, AD.ZIPCODE,";
			sql+=" AD.COUNTY, AD.COUNTRY, AD.PHONE1, AD.PHONE2, AD.PHONE3, AD.FAX,";
			sql+=" BRTHDATE, GENDER, ETHNORGN, ";
			sql+=" DEPRTMNT, JOBTITLE, SUTASTAT, ";
			sql+=" EMP.LOCATNID, LOC.STATE as LOCATIONSTATE, LOC.COUNTY AS LOCATIONID, DIVISIONCODE_I,";
			sql+=" STRTDATE, DEMPINAC, ";
			if(binaryStream)	sql +=" BSEMP.BSSI_Facility_ID, ";
			sql+=" EMP.WRKRCOMP, EMPLOYMENTTYPE,";
			sql+=" MARITALSTATUS, BENADJDATE,";
			sql+=" SPOUSESSN, HRSTATUS,";
			sql+=" VETERAN, VIETNAMVETERAN, DISABLEDVETERAN, UNIONEMPLOYEE,";
			sql+=" SMOKER_I, CITIZEN, VERIFIED, RSNEMPIN,";
			sql+=" W4.EXMFRFED, W4.FDFLGSTS, W4.FEDEXMPT, W4.ADFDWHDG, W4.ESTFEDWH,";
			if (qualify_hire_field)
			{
				sql+=" W4.QualifiedHire,";
			}
			sql+=" EMP.USERDEF1, EMP.USERDEF2, EMP.Primary_Pay_Record, EMP.EMPLOYMENTTYPE, EX.INET1 AS EMAIL";
			if(darwin)
			{
				sql+=", TWEE.TW_User_Def_Text_1, TWEE.TW_User_Def_Date_1, TWEE.TW_User_Def_Date_5";
				sql+=", TWEMP.Thinkware401KHireDate, TWEMP.Thinkware_High_Compensati, TWEMP.ThinkwareHCDesc";
				sql +=", TWEMP.ThinkwareMaritalStatus, TWEMP.ThinkwareOriginHireDate, TW_Rehire_Date";
			}
			else
			{//Greatplains doesnt have this column
				// Read later only when darwin is false, matching this branch.
				sql+=", LASTDAYWORKED_I";

			}
			sql+= " FROM UPR00100 EMP";
			// Supplies BSSI_Facility_ID, the per-employee company used when binaryStream is on.
			if(binaryStream)	sql +=" LEFT JOIN B3980200 BSEMP ON BSEMP.EMPLOYID = EMP.EMPLOYID";
			sql+= " LEFT JOIN UPR00102 AD ON AD.EMPLOYID = EMP.EMPLOYID AND AD.ADRSCODE = EMP.ADRSCODE";
			sql+= " LEFT JOIN UPR00300 W4 ON W4.EMPLOYID = EMP.EMPLOYID";
			sql+= " LEFT JOIN SY01200 EX ON EX.Master_ID = EMP.EMPLOYID AND Master_Type = 'EMP'"; 
			sql += " LEFT JOIN SY00600 LOC ON LOC.LOCATNID = EMP.LOCATNID AND LOC.CMPANYID = " + SqlUtils.SqlPrep ((int)gpcompanyid);
			if(darwin)
			{
				sql+=" LEFT JOIN TW00820 TWEMP ON EMP.EMPLOYID = TWEMP.EMPLOYID";			
				sql+=" LEFT JOIN TW70800 TWEE ON EMP.EMPLOYID = TWEE.EMPLOYID";
			}
			// Tracks whether a WHERE has been written: the first filter adds " WHERE" and each
			// later one adds " AND".
			bool found = false;
			if(BoolInfo("chk401k"))
			{
				// With both deduction and benefit codes, an employee qualifies through either one.
				// With only one list, only that join and filter are added. With neither, no filter
				// is added.
				if(BoolInfo("OnlyAssignedCode401k"))//get only 401k assigned participants
				{
					if(deductionin.Length > 0)
						sql+=" LEFT JOIN UPR00500 DED ON DED.EMPLOYID = EMP.EMPLOYID AND DEDUCTON IN (" + deductionin + ")";		
                    if (benefitin.Length > 0)
                        sql += " LEFT JOIN UPR00600 BEN ON BEN.EMPLOYID = EMP.EMPLOYID AND BENEFIT IN (" + benefitin + ")";		

					if(deductionin.Length > 0 && benefitin.Length > 0)
					{
						sql+= found? " AND":" WHERE"; found= true;	
						sql+= " (DED.DEDUCTON IN (" + deductionin + ") OR BEN.BENEFIT IN (" + benefitin + "))";
					}
					else if(deductionin.Length > 0)
					{
						sql+= found? " AND":" WHERE"; found= true;	
						sql+= " DED.DEDUCTON IN (" + deductionin + ")";
					}
					else if(benefitin.Length > 0)
					{
						sql+= found? " AND":" WHERE"; found= true;	
						sql+= " BEN.BENEFIT IN (" + benefitin + ")";
					}
				}
				if(BoolInfo("OnlyActiveEmp401k"))
				{
					sql+= found? " AND":" WHERE"; found= true;	
					// Keeps employees whose start or rehire (benefit adjustment) date is later
					// than their inactivation date.
					sql+= " (STRTDATE > DEMPINAC OR BENADJDATE > DEMPINAC)" ;
				}
			}
			bool useCheckDateRange = BoolInfo("chkEEO");
			if(useCheckDateRange)
			{
				sql+=	found? " AND":" WHERE"; found= true;	
				// For EEO, only employees with a check dated within the RangeBegin to RangeEnd
				// parameters are loaded.
				sql +=	" EMP.EMPLOYID IN (SELECT EMPLOYID FROM UPR30300 " ;
				sql+=	" WHERE CHEKDATE >= @RangeBegin" ;
				sql+=	" AND CHEKDATE <= @RangeEnd)" ;
			}
			if (companyID == "FR")
			{
				sql+=	found? " AND":" WHERE"; found= true;	
				// For this company ID, employees whose SSN ends in 0000 are left out.
				sql += " EMP.SOCSCNUM NOT LIKE '%0000' ";
            }



			// Sorting by EMPLOYID puts duplicate rows for one employee next to each other, which
			// the lastemp check in the loop relies on.
			sql += " ORDER BY EMP.INACTIVE, EMP.EMPLOYID";

			Logger.WriteToLog(sql);
			
			try
			{
				using (SqlConnection cn = GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
				{
					// The same command first runs the count form of the query to size the progress
					// bar. It is then re-pointed at the full query, keeping the date parameters
					// already added.
					SqlCommand cmd = new SqlCommand(SqlUtils.GetCountSql(sql),cn);
					cmd.CommandTimeout = this.COMMANDTIMEOUT;
					if(useCheckDateRange)
					{
						// A missing RangeBegin or RangeEnd is sent as DBNull rather than a null
						// reference.
						cmd.Parameters.AddWithValue("@RangeBegin", otherinfo["RangeBegin"] ?? DBNull.Value);
						cmd.Parameters.AddWithValue("@RangeEnd", otherinfo["RangeEnd"] ?? DBNull.Value);
					}
				
					prog.Value = 0;
					prog.Maximum = Convert.ToInt32(cmd.ExecuteScalar());
					IntegrationErrors.Add("Employee Information for " + prog.Maximum.ToString() + " employees is being loaded in the MDS.");
				
					cmd.CommandText = sql;
				
					string lastemp = "";
				
					using( GSSqlDataReader dr = (GSSqlDataReader) cmd.ExecuteReader() )
					{
						while(dr.Read())
						{
							// Lets the form repaint and update the progress bar during a long
							// read.
							System.Windows.Forms.Application.DoEvents();
							// Rows in a non-employee class are skipped before lastemp is updated,
							// and they do not advance the progress bar.
							if(nonempclasses.Contains(dr.GetString("EMPLCLAS")))
							{
								IntegrationErrors.Add("Employee (" + dr.GetString("EMPLOYID") + ") was removed because his employee class (" + dr.GetString("EMPLCLAS") + " was listed as a non employee class.  Any invalid constraint exceptions for this employee should be ignored.");
								continue;
							}


							DataRow emprow = mds.EmployeeInfoTable.NewRow();
							emprow["CompanyID"] = companyID;
							//multi-entity
							if(lastemp != dr.GetString("EMPLOYID"))
							{
								lastemp = dr.GetString("EMPLOYID");
								// With a facility ID, the employee's CompanyID becomes that
								// facility. The first facility seen for the employee is remembered
								// for later lookups.
								if(binaryStream && dr.GetString("BSSI_Facility_ID").Length >0)
								{
									emprow["CompanyID"] = dr.GetString("BSSI_Facility_ID");
									if(!binaryStreamEmpFacilities.ContainsKey(lastemp))
									{
										binaryStreamEmpFacilities.Add(lastemp, dr.GetString("BSSI_Facility_ID"));
									}
								}
								string empclass = dr.GetString("EMPLCLAS");
								emprow["EmployeeID"] = lastemp;
								emprow["SSN"] = dr.GetString("SOCSCNUM"); //should be unmasked
								emprow["LastName"] = dr.GetString("LASTNAME");
								emprow["FirstName"] = dr.GetString("FRSTNAME");
								emprow["MiddleName"] = dr.GetString("MIDLNAME");
								emprow["eAddress1"] = dr.GetString("ADDRESS1");
								emprow["eAddress2"] = dr.GetString("ADDRESS2");
								emprow["eCity"] = dr.GetString("CITY");
								emprow["eState"] = dr.GetString("STATE").ToUpper();

								string[] zips = SplitZip(dr.GetString("ZIPCODE"));
							
								emprow["eZip"] = zips[0];

								// Canadian postal codes are kept whole with hyphens removed,
								// instead of the first part from SplitZip. For example, "K1A-0B1"
								// becomes "K1A0B1".
								if( dr.GetString("COUNTRY").Trim() == "CA" && dr.GetString("COUNTRY") != "")
								{
									emprow["eZip"] = dr.GetString("ZIPCODE").Trim().Replace("-", "");
								}


								emprow["eZipExtension"] = zips[1];
							
								//sometimes employees have no county code so use the location id instead.
								string countyCode = dr.GetString("COUNTY").Trim();
								if( dr.GetString("COUNTY").Trim().Length == 0 )
									emprow["eCountyCode"] = dr.GetString("LOCATIONID");
								else
									emprow["eCountyCode"] = dr.GetString("COUNTY");

								emprow["eCountryCode"] = dr.GetString("COUNTRY");
							
								// A minimum date from the reader is treated as no value, so the
								// column is left unset.
								if( SqlUtils.DateMinValue != dr.GetDate("BRTHDATE") )
									emprow["BirthDate"] = dr.GetDate("BRTHDATE");
							
								short gender = dr.GetShort("GENDER");
								if(gender == 1)
									emprow["Gender"] = "M";
								else if(gender == 2)
									emprow["Gender"] = "F";
							
								string department = dr.GetString("DEPRTMNT");
								emprow["Department"] = department;
								
								string locationid = dr.GetString("LOCATNID");
								emprow["LocationID"] = locationid;

								emprow["WorksiteID"] = locationid;

								// Reporting units are mapped by department, by the employee's own
								// county code (trimmed, even when blank), or by location by
								// default. Only the first unit found for an employee is kept.
								switch (reportingUnitMapType)
								{
									case "Department":
										if(mapReportingUnits.ContainsKey(department) && !empReportingUnitNumbers.ContainsKey(lastemp))
										{
											Logger.WriteToLog(string.Format("DepartmentReportingUnit (EE, Unit): ({0}, {1})", lastemp, mapReportingUnits[department]));
											empReportingUnitNumbers.Add(lastemp, mapReportingUnits[department]);
										}
										break;
									case "County":
										if (!empReportingUnitNumbers.ContainsKey(lastemp))
										{
											empReportingUnitNumbers.Add(lastemp, countyCode);
										}
										break;
									default:
										if(mapReportingUnits.ContainsKey(locationid) && !empReportingUnitNumbers.ContainsKey(lastemp))
										{
											Logger.WriteToLog(string.Format("LocationReportingUnit (EE, Unit): ({0}, {1})", lastemp, mapReportingUnits[locationid]));
											empReportingUnitNumbers.Add(lastemp, mapReportingUnits[locationid]); 
										}
										break;
								}

								
								emprow["ReasonEmployeeInactivated"] = dr.GetString("RSNEMPIN");
								
								//auto mapped
								emprow["Division"] = dr.GetString("DIVISIONCODE_I");

								// The numeric EMPLOYMENTTYPE is stored as the name of the matching
								// EmploymentType enum value.
								emprow["EmploymentType"] = ((GSUtils.GreatPlains.EmploymentType)dr.GetInt("EMPLOYMENTTYPE")).ToString();

								emprow["Email"] = dr.GetString("EMAIL");
							
								//save the state for making worksite ids
								EmpStateKey key = new EmpStateKey(lastemp, dr.GetString("LOCATIONSTATE"));
								// Records each employee and location-state pair with its location
								// ID, for building worksite IDs.
								if(!worksites.Contains(key))
								{						
									worksites.Add(key, dr.GetString("LOCATNID"));
								}

								//look for jobclass
								string Occupation = dr.GetString("JOBTITLE");
								emprow["Occupation"] = Occupation;

								if( BoolInfo("chkEEO") )
								{	
									string workersClass = "White";
									// Ethnicity codes 1 to 8 map to named classes. Any other code
									// becomes "Other".
									switch(dr.GetShort("ETHNORGN"))
									{
										case 1:
											workersClass = "White";
											break;
										case 2:
											workersClass = "AmericanIndian";
											break;
										case 3:
											workersClass = "Black";
											break;
										case 4:
											workersClass = "Asian";
											break;
										case 5:
											workersClass = "Hispanic";
											break;
										case 6:
											workersClass = "TwoOrMoreRaces";
											break;
										case 7:
											workersClass = "Other";
											break;
										case 8:
											workersClass = "NativeHawaiian";
											break;
										default:
											workersClass = "Other";
											break;								
									}
								
									emprow["Ethnicity"] = workersClass;
									emprow["JobClass"] = GetJobClass(Occupation, empclass, department);
								}

								// Keeps the first workers' comp code seen for each employee.
								if(!wcclasscodes.Contains(dr.GetString("EMPLOYID")))
								{
									wcclasscodes.Add(dr.GetString("EMPLOYID"), dr.GetString("WRKRCOMP") );
								}
							
								if( SqlUtils.DateMinValue != dr.GetDate("STRTDATE") )
								{
									emprow["HireDate"] = dr.GetDate("STRTDATE");
									// Health insurance becomes available the waiting period after
									// hire. For example, a 90-day period gives a date 90 days
									// after STRTDATE.
									emprow["HealthInsuranceAvailableDate"] = dr.GetDate("STRTDATE").AddDays(healthinsurancewaitingperiod);
									emprow["HealthInsuranceAvailableIndicator"] = otherinfo["HealthInsuranceAvailable"];
								}

								if( SqlUtils.DateMinValue != dr.GetDate("BENADJDATE") )
									emprow["RehireDate"] = dr.GetDate("BENADJDATE");


								if( SqlUtils.DateMinValue != dr.GetDate("DEMPINAC") )
									emprow["TerminationDate"] = dr.GetDate("DEMPINAC");

								if (! darwin)
								{
									emprow["LastDayWorked"] = dr.GetDate("LASTDAYWORKED_I");
								}
								
								//value should come through as the state sub-state, not the State column
								emprow["StateEmployed"] = dr.GetString("SUTASTAT");
							
								// Great Plains codes marital status as 1 for married and 2 for
								// single. Other codes leave the column unset.
								short maritalstatus =  dr.GetShort("MARITALSTATUS");
								if( maritalstatus == 1 )
									emprow["MaritalStatus"] = "M";
								else if( maritalstatus == 2 )
									emprow["MaritalStatus"] = "S";
							
								if(darwin)
								{
									// For darwin, the Thinkware status overrides the earlier value
									// and uses a different order (1 S, 2 M, 3 W, 4 D). Other codes
									// keep the Great Plains value.
									short m_status = dr.GetShort("ThinkwareMaritalStatus");
									if(m_status == 1)
										emprow["MaritalStatus"] = "S";
									else if(m_status == 2)
										emprow["MaritalStatus"] = "M";
									else if(m_status == 3)
										emprow["MaritalStatus"] = "W";
									else if(m_status == 4)
										emprow["MaritalStatus"] = "D";

								}
							
								emprow["ExemptFromFederalTaxes"] = dr.GetInt("EXMFRFED");
								emprow["NumberOfExemptions"] = dr.GetInt("FEDEXMPT");
								emprow["AdditionalWithholding"] = dr.GetDecimal("ADFDWHDG");
								emprow["EstimatedWithholding"] = dr.GetDecimal("ESTFEDWH");
								if (qualify_hire_field)
								{
									emprow["HIREQualifiedIndicator"] = (dr.GetInt("QualifiedHire")==1);
								}
								emprow["SpouseSSN"] = dr.GetString("SPOUSESSN");

							
								string[] phones = SplitPhone(dr.GetString("PHONE1"));
								emprow["eHomePhone"] = phones[0];
								phones = SplitPhone(dr.GetString("PHONE2"));
								emprow["eWorkPhone"] = phones[0];
								emprow["eWorkPhoneExt"] = phones[1];
								
								emprow["OfficerIndicator"] = officers.Contains(dr.GetString("EMPLOYID"));

								emprow["eUserDef1"] = dr.GetString("USERDEF1");
								emprow["eUserDef2"] = dr.GetString("USERDEF2");

								if( BoolInfo("chkQuarterlyAct32") || BoolInfo("chkMonthlyAct32") )
								{

									// The PSD column name is looked up once and cached in
									// employeePsdCodeColumn for later rows. A qualified name such
									// as "EMP.USERDEF1" is cut to "USERDEF1" so it can be read
									// from the reader by name.
									if (employeePsdCodeColumn == null)
									{
										using (SqlConnection psdConnection = GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
										{
											employeePsdCodeColumn = Act32Utils.GetValueFromAct32Hash("EEPSDField", psdConnection);
											if (employeePsdCodeColumn != null && employeePsdCodeColumn.Contains("."))
											{
												employeePsdCodeColumn = employeePsdCodeColumn.Split('.')[1];
											}									
										}
									}
									if (employeePsdCodeColumn != null)
									{
										emprow["ePSDCode"] = dr.GetString(employeePsdCodeColumn);
									}

								}

								if(darwin)
								{
									DarwinEmployeeInfo deinfo = new DarwinEmployeeInfo(dr.GetDate("Thinkware401KHireDate")
										, dr.GetInt("Thinkware_High_Compensati"), dr.GetString("ThinkwareHCDesc")
										, dr.GetDate("TW_User_Def_Date_1"), dr.GetDate("TW_User_Def_Date_5")
										, dr.GetString("TW_User_Def_Text_1")
										);
									// Rehire date priority, last write wins: BENADJDATE, then the
									// darwin info's ReHireDate, then TW_Rehire_Date.
									if(deinfo.ReHireDate > SqlUtils.DateMinValue)
										emprow["RehireDate"] = deinfo.ReHireDate;
									if(dr.GetDate("TW_Rehire_Date") > SqlUtils.DateMinValue )
										emprow["RehireDate"] = dr.GetDate("TW_Rehire_Date");
									// Keeps the first DarwinEmployeeInfo seen for each employee.
									if(!darwinempinfo.Contains(lastemp))
									{
										darwinempinfo.Add(lastemp, deinfo);
									}
									emprow["EmployeeStatus"] = dr.GetDate("ThinkwareOriginHireDate");
								}
								//Now Check to see if this employee has a paytype entry and if so load it up.  
								//Each company will probably have different paycodes that distinguish salary and hourly
								//check all the paycodes.
								string primary_pr = dr.GetString("Primary_Pay_Record");
								// With binaryStream, pay types are keyed by the facility CompanyID
								// set above rather than the integration company.
								foreach (string paycode in paycodes)
								{
									PayTypeKey ptkey;
									if(binaryStream)
									{
										ptkey = new PayTypeKey(emprow["CompanyID"].ToString(), dr.GetString("EMPLOYID"), paycode);
									}
									else
									{
										ptkey = new PayTypeKey(companyID, dr.GetString("EMPLOYID"), paycode);
									}
									
								
									if(paytypes.Contains(ptkey))
									{
										PayType pt = (PayType)paytypes[ptkey];
										string salaryFrequency = string.Empty;
										GSUtils.GreatPlains.Frequency frequency =
											(GSUtils.GreatPlains.Frequency) pt.PayUnitPeriod;
										salaryFrequency = frequency.ToString();
										
										// If the employee has a primary pay record, only that pay
										// code sets salary fields. If not, every matching pay code
										// writes them, so the last matching code in paycodes wins.
										if(primary_pr.Length == 0 || primary_pr == paycode)
										{
											emprow["SalaryFrequency"] = salaryFrequency;
											emprow["Salary"] = pt.PayRate;
											// PayTypeID 1 is reported as Hourly; every other pay
											// type as Salary.
											emprow["HourlySalary"] = ( pt.PayTypeID == 1 ? "Hourly" : "Salary" );
										}
									}
								}
								try
								{
									DataRow companyInfo = mds.CompanyInfoTable.NewRow();
									companyInfo["CompanyID"] = emprow["CompanyID"].ToString();
									// The employee row is added only when GetUpdateRows returns
									// rows for a company row with the same CompanyID, so employees
									// of companies not in CompanyInfoTable are dropped silently.
									if( mds.CompanyInfoTable.GetUpdateRows(companyInfo).Length > 0 )
									{
										try
										{
											mds.EmployeeInfoTable.AddRow(emprow);
										}
										catch(Exception uniqueEx)
										{
											// A failed add, such as a duplicate employee and
											// company pair, is only logged, not reported in
											// IntegrationErrors.
											Logger.WriteToLog(uniqueEx, "Employee duplicate [" + emprow["EmployeeID"].ToString()
												+ ", " +emprow["CompanyID"].ToString() +"]");
										}
									}
								}
								//catch for bad address rows
								catch(System.Exception addrow)
								{
									IntegrationErrors.Add("Error adding employee info. Error: " + addrow.Message);
								}

								// Progress advances once per distinct employee, even when the row
								// was not added.
								prog.Increment(1);
							}
						}
					}
				}
			}
			//catch for bad employee query
			catch(Exception e)
			{
				// Any failure in the count or main query, or an error not caught per row, ends the
				// whole load with this single message.
				IntegrationErrors.Add("There was a error reading fro\tm the SQL table UPR00100 (UPR_Employee_MSTR).  Error: " + e.Message);
			}
						
		}
		#endregion
	}
	
}
