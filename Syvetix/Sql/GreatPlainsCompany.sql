-- The tables of Syvetix's own that the Dynamics GP integration (011, 002) and the deadline calculator read in a GP
-- company database, beside GP's tables; run it in each company database. The system database (DYNAMICS) gets
-- GreatPlainsSystem.sql. Money is numeric(19,5) as in GP; the last four tables serve Darwin and Binary Stream installs.

-- Integration options: chk* and other flags hold 'True' or 'False'; dates parse as dates (e.g. '2022-12-31').
CREATE TABLE GSHASH ([KEY] varchar(100) NOT NULL PRIMARY KEY, [VALUE] varchar(255))
-- Pennsylvania Act 32 settings (HQPSD, EEPSDField, WORKLOCPSD:<location>).
CREATE TABLE GSACT32HASH ([KEY] varchar(100) NOT NULL PRIMARY KEY, [VALUE] varchar(255))
CREATE TABLE GSSPECIALINFO (JURISDICTION varchar(10), MAGMEDIATYPE varchar(30), FIELDNAME varchar(100), [VALUE] varchar(255))
-- The EFP's liabilities, one row per jurisdiction, type, check date and subtype.
CREATE TABLE EFP_LiabilitiesWithSubTypes (Jurisdiction varchar(50) NOT NULL, [Type] varchar(30) NOT NULL, [Date] datetime NOT NULL,
    SubType varchar(30) NOT NULL, LiabilityAmount numeric(19,5), SubjectWages numeric(19,5), PRIMARY KEY (Jurisdiction, [Type], [Date], SubType))
-- SUTA wages per employee and state for a period, columns in this order; weeks and hours are kept times 100, the
-- rate times 10,000,000.
CREATE TABLE GSSUTACAPTURE (EMPID varchar(15), SSN varchar(15), SUTASTATE varchar(3), MONTHWAGES numeric(19,5), MONTHTAXABLE numeric(19,5),
    MONTHSUTA numeric(19,5), YEARWAGES numeric(19,5), YEARTAXABLE numeric(19,5), WEEKSWORKED numeric(19,5), HOURSWORKED numeric(19,5),
    SUTARATE int, WAGELIMIT numeric(19,5), STARTDATE datetime, ENDDATE datetime, RANDATE datetime)
-- The 941 figures of a quarter and its Schedule B day liabilities.
CREATE TABLE GS941CAPTURE (QUARTEREND datetime, EMPCOUNT int, WAGESTIPSOTHER numeric(19,5), FEDTAXWH numeric(19,5), FEDTAXADJ numeric(19,5),
    SSWAGES numeric(19,5), FICASSTAXRATE numeric(19,5), SSTAX numeric(19,5), TAXABLETIPS numeric(19,5), TAXONTOPS numeric(19,5),
    MEDICAREWAGESANDTIPS numeric(19,5), FICAMEDICARETAXRATE numeric(19,5), MEDICARETAX numeric(19,5), FICATAXTOTAL numeric(19,5),
    FICATAXTOTALADJUSTMENT numeric(19,5), FICATAXOTHERADJUSMENET numeric(19,5), FICATAXFRACTIONERROR numeric(19,5),
    FICATAXTOTALADJUSTED numeric(19,5), TAXTOTALS numeric(19,5), EICPAYMENTSQTD numeric(19,5), TAXNETQTD numeric(19,5),
    TAXLIABILITYMONTH1 numeric(19,5), TAXLIABILITYMONTH2 numeric(19,5), TAXLIABILITYMONTH3 numeric(19,5), TAXLIABILITYTOTAL numeric(19,5),
    LIABILITYMONTH1_1 numeric(19,5), LIABILITYMONTH1_2 numeric(19,5), LIABILITYMONTH1_3 numeric(19,5), LIABILITYMONTH1_4 numeric(19,5), LIABILITYMONTH1_5 numeric(19,5), LIABILITYMONTH1_6 numeric(19,5), LIABILITYMONTH1_7 numeric(19,5), LIABILITYMONTH1_8 numeric(19,5), LIABILITYMONTH1_9 numeric(19,5), LIABILITYMONTH1_10 numeric(19,5), LIABILITYMONTH1_11 numeric(19,5), LIABILITYMONTH1_12 numeric(19,5), LIABILITYMONTH1_13 numeric(19,5), LIABILITYMONTH1_14 numeric(19,5), LIABILITYMONTH1_15 numeric(19,5), LIABILITYMONTH1_16 numeric(19,5), LIABILITYMONTH1_17 numeric(19,5), LIABILITYMONTH1_18 numeric(19,5), LIABILITYMONTH1_19 numeric(19,5), LIABILITYMONTH1_20 numeric(19,5), LIABILITYMONTH1_21 numeric(19,5), LIABILITYMONTH1_22 numeric(19,5), LIABILITYMONTH1_23 numeric(19,5), LIABILITYMONTH1_24 numeric(19,5), LIABILITYMONTH1_25 numeric(19,5), LIABILITYMONTH1_26 numeric(19,5), LIABILITYMONTH1_27 numeric(19,5), LIABILITYMONTH1_28 numeric(19,5), LIABILITYMONTH1_29 numeric(19,5), LIABILITYMONTH1_30 numeric(19,5), LIABILITYMONTH1_31 numeric(19,5),
    LIABILITYMONTH2_1 numeric(19,5), LIABILITYMONTH2_2 numeric(19,5), LIABILITYMONTH2_3 numeric(19,5), LIABILITYMONTH2_4 numeric(19,5), LIABILITYMONTH2_5 numeric(19,5), LIABILITYMONTH2_6 numeric(19,5), LIABILITYMONTH2_7 numeric(19,5), LIABILITYMONTH2_8 numeric(19,5), LIABILITYMONTH2_9 numeric(19,5), LIABILITYMONTH2_10 numeric(19,5), LIABILITYMONTH2_11 numeric(19,5), LIABILITYMONTH2_12 numeric(19,5), LIABILITYMONTH2_13 numeric(19,5), LIABILITYMONTH2_14 numeric(19,5), LIABILITYMONTH2_15 numeric(19,5), LIABILITYMONTH2_16 numeric(19,5), LIABILITYMONTH2_17 numeric(19,5), LIABILITYMONTH2_18 numeric(19,5), LIABILITYMONTH2_19 numeric(19,5), LIABILITYMONTH2_20 numeric(19,5), LIABILITYMONTH2_21 numeric(19,5), LIABILITYMONTH2_22 numeric(19,5), LIABILITYMONTH2_23 numeric(19,5), LIABILITYMONTH2_24 numeric(19,5), LIABILITYMONTH2_25 numeric(19,5), LIABILITYMONTH2_26 numeric(19,5), LIABILITYMONTH2_27 numeric(19,5), LIABILITYMONTH2_28 numeric(19,5), LIABILITYMONTH2_29 numeric(19,5), LIABILITYMONTH2_30 numeric(19,5), LIABILITYMONTH2_31 numeric(19,5),
    LIABILITYMONTH3_1 numeric(19,5), LIABILITYMONTH3_2 numeric(19,5), LIABILITYMONTH3_3 numeric(19,5), LIABILITYMONTH3_4 numeric(19,5), LIABILITYMONTH3_5 numeric(19,5), LIABILITYMONTH3_6 numeric(19,5), LIABILITYMONTH3_7 numeric(19,5), LIABILITYMONTH3_8 numeric(19,5), LIABILITYMONTH3_9 numeric(19,5), LIABILITYMONTH3_10 numeric(19,5), LIABILITYMONTH3_11 numeric(19,5), LIABILITYMONTH3_12 numeric(19,5), LIABILITYMONTH3_13 numeric(19,5), LIABILITYMONTH3_14 numeric(19,5), LIABILITYMONTH3_15 numeric(19,5), LIABILITYMONTH3_16 numeric(19,5), LIABILITYMONTH3_17 numeric(19,5), LIABILITYMONTH3_18 numeric(19,5), LIABILITYMONTH3_19 numeric(19,5), LIABILITYMONTH3_20 numeric(19,5), LIABILITYMONTH3_21 numeric(19,5), LIABILITYMONTH3_22 numeric(19,5), LIABILITYMONTH3_23 numeric(19,5), LIABILITYMONTH3_24 numeric(19,5), LIABILITYMONTH3_25 numeric(19,5), LIABILITYMONTH3_26 numeric(19,5), LIABILITYMONTH3_27 numeric(19,5), LIABILITYMONTH3_28 numeric(19,5), LIABILITYMONTH3_29 numeric(19,5), LIABILITYMONTH3_30 numeric(19,5), LIABILITYMONTH3_31 numeric(19,5),
    EmployeeCobra int, CobraPremiumTotal numeric(19,5), NumberQualifiedThisQuarter int, TotalQualifiedQuarter int,
    NumberExemptEmpMarch int, ExemptFicaWages numeric(19,5), ExemptFicaWagesMarch numeric(19,5),
    FILINGSCHEDULEB varchar(1), COMPANYNAME varchar(65), EINYEAREND varchar(15), RANDATE datetime, FRACTIONERROR numeric(19,5))
CREATE TABLE GSEmployeeFutaWages ([Year] int, EmployeeID varchar(15), SutaState varchar(3), PeriodBegin datetime, PeriodEnd datetime,
    PeriodWages numeric(19,5), PeriodTaxable numeric(19,5), AnnualWages numeric(19,5), AnnualTaxable numeric(19,5), WageLimit numeric(19,5), TaxRate numeric(19,5))
CREATE TABLE GSTAXDEPOSITS (STATE varchar(3), PAIDDATE datetime, TAXWITHHELD numeric(19,5), TAXDEPOSITED numeric(19,5))
-- Local taxes: the local W-2 IDs, GP's local tax codes mapped to localities, and the codes mapped to Act 32 GS codes.
CREATE TABLE GSLOCALIDS (LOCALITY varchar(30), STATE varchar(3), LOCALID varchar(30))
CREATE TABLE GSLOCALMAP (LOCALCODE varchar(7), LOCALITY varchar(30), STATE varchar(3), MUNICIPALITY varchar(30))
CREATE TABLE GSLOCALITIES (LOCALITY varchar(30), [DESC] varchar(60))
CREATE TABLE gslmapping (gplocaltax varchar(7), gslocaltax varchar(30))
-- Deductions reported as other deductions or on the NJ W-2 (TYPE 'Deduction' or 'Local Tax'); MDSFIELD and
-- DEDUCTIONAMOUNT name the column filled.
CREATE TABLE GSOTHERDEDMAP (TYPE varchar(30), GPCODE varchar(7), GSCODE varchar(30), DEDUCTIONAMOUNT varchar(50), MUNICIPALITYCODE varchar(30))
CREATE TABLE GSNJW2 (GSCODE varchar(30), MDSFIELD varchar(50), TYPE varchar(20), GPCODE varchar(7))
-- 401k: GP deduction or benefit codes (TYPE 'Deduction' or 'Benefit') mapped to a bank's EmployeeContribution401k column.
CREATE TABLE GS401KMAP (BANK varchar(30), MDSFIELD varchar(50), TYPE varchar(20), PAYROLLCODE varchar(7))
CREATE TABLE GSWORKSITES (EMPID varchar(15), STATE varchar(3), WORKSITE varchar(30))
CREATE TABLE GSOFFICERS (EMPLOYEEID varchar(15))
CREATE TABLE GSNONEMPCLASSES (EMPLOYEECLASS varchar(15), IS1099 bit)
CREATE TABLE GSJOBCLASSMAP (JOBTITLE varchar(7), EMPLOYEECLASS varchar(15), DEPARTMENT varchar(7), JOBCLASSIFICATION varchar(50))
CREATE TABLE GSEEOLOCATIONS (LOCATIONID varchar(15), UNITNUMBER varchar(30), FIRSTTIMEINDICATOR varchar(5))
CREATE TABLE GSPCNSJOBS (JOB varchar(7))
-- DeptLoc: 'Location', 'Department' or 'County', what GPCode names.
CREATE TABLE GSREPORTINGUNITMAP (GPCode varchar(15), DeptLoc varchar(10), ReportingUnitNumber varchar(30))
-- 1099 forms by vendor: name, address, TEN99TYPE (MISC, INT, DIV), the filing state and box amounts 1-9, A-E.
CREATE TABLE GS1099 (VENDORID varchar(15), VENDORNAME varchar(65), TIN varchar(11), ADDRESS1 varchar(61), ADDRESS2 varchar(61), CITY varchar(35),
    STATE varchar(29), ZIP varchar(11), TEN99TYPE varchar(4), TEN99STATE varchar(2), CORRECTEDRETURN varchar(1),
    PAYMENTAMOUNT1 numeric(19,5), PAYMENTAMOUNT2 numeric(19,5), PAYMENTAMOUNT3 numeric(19,5), PAYMENTAMOUNT4 numeric(19,5), PAYMENTAMOUNT5 numeric(19,5), PAYMENTAMOUNT6 numeric(19,5), PAYMENTAMOUNT7 numeric(19,5), PAYMENTAMOUNT8 numeric(19,5), PAYMENTAMOUNT9 numeric(19,5), PAYMENTAMOUNTA numeric(19,5), PAYMENTAMOUNTB numeric(19,5), PAYMENTAMOUNTC numeric(19,5), PAYMENTAMOUNTD numeric(19,5), PAYMENTAMOUNTE numeric(19,5))
CREATE TABLE GSBS1099 (VENDORID varchar(15), FacilityID varchar(15), VENDORNAME varchar(65), TIN varchar(11), ADDRESS1 varchar(61), ADDRESS2 varchar(61),
    CITY varchar(35), STATE varchar(29), ZIP varchar(11), TEN99TYPE varchar(4), TEN99STATE varchar(2), CORRECTEDRETURN varchar(1),
    PAYMENTAMOUNT1 numeric(19,5), PAYMENTAMOUNT2 numeric(19,5), PAYMENTAMOUNT3 numeric(19,5), PAYMENTAMOUNT4 numeric(19,5), PAYMENTAMOUNT5 numeric(19,5), PAYMENTAMOUNT6 numeric(19,5), PAYMENTAMOUNT7 numeric(19,5), PAYMENTAMOUNT8 numeric(19,5), PAYMENTAMOUNT9 numeric(19,5), PAYMENTAMOUNTA numeric(19,5), PAYMENTAMOUNTB numeric(19,5), PAYMENTAMOUNTC numeric(19,5), PAYMENTAMOUNTD numeric(19,5), PAYMENTAMOUNTE numeric(19,5))
CREATE TABLE GS401KMAPDAR (BANK varchar(30), MDSFIELD varchar(50), TYPE varchar(20), PAYROLLCODE varchar(7))
CREATE TABLE GS401KDAR (Client varchar(15), Bank varchar(30), PlanNumber varchar(30))
CREATE TABLE GSSTATEOPTIONSDAR (STATE varchar(3), PEOASASO bit, OFFICERPEOASASO bit)
