-- The ESP snapshot schema (SQL Server): the tables one filing's data is loaded into by XmlToSqlSnapshot (008), and
-- the ESP_Get* procedures SqlDataProvider (019) reads them through. ESP_Snapshots numbers the snapshots; every other
-- table holds SnapshotID and, for a MagDataSet table of XmlToSqlSnapshot's map, that table's columns, typed. The
-- per-form 1099 tables that ParentDataMapping (025) and SqlDataProvider name are views of ESP_Vendor1099s by Type.
-- A procedure's filters default to NULL; NULL or '' means all.
CREATE TABLE ESP_Snapshots (SnapshotID int IDENTITY(1,1) PRIMARY KEY, CreationDate datetime, AtlasID int,
    FilingPaymentType varchar(100), Type varchar(100), Jurisdiction varchar(100), FriendlyName varchar(255),
    Frequency varchar(100))
CREATE TABLE ESP_Companies (SnapshotID int, CompanyID varchar(100), IsSubmitter bit, CompanyName varchar(100),
    ReportingDate datetime, CreationDate datetime, EIN varchar(100), ContactName varchar(100),
    ContactPhone varchar(100), ContactPhoneExt varchar(100), ContactFax varchar(100), ContactEmail varchar(100),
    cAddress1 varchar(100), cAddress2 varchar(100), cCity varchar(100), cCountyCode varchar(100),
    cState varchar(100), cZip varchar(100), cZipExtension varchar(100), cPSDCode varchar(100),
    PeoAsoDyn varchar(100), TerminatingBusinessIndicator bit, DefaultHealthInsuranceAvailableIndicator bit,
    DefaultDependentHealthInsuranceAvailableIndicator bit)
CREATE TABLE ESP_Company1099Infos (SnapshotID int, CompanyID varchar(100), TransmitterControlCode varchar(100))
CREATE TABLE ESP_Company940Infos (SnapshotID int, CompanyID varchar(100), TotalPayments money, ExemptPayments money,
    PaymentsMoreThan7000 money, FUTAFringeBenefitsIndicator bit, FUTAGroupTermLifeIndicator bit,
    FUTARetirementIndicator bit, FUTADependentCareIndicator bit, FUTAOtherIndicator bit, SendARefundIndicator bit,
    DesigneeIndicator bit, FutaWagesBeforeJuly money, FutaWagesAfterJune money, QuarterFUTALiability1 money,
    QuarterFUTALiability2 money, QuarterFUTALiability3 money, QuarterFUTALiability4 money)
CREATE TABLE ESP_Company940StateCreditReductions (SnapshotID int, CompanyID varchar(100), State varchar(100),
    FutaTaxableWages money, ReductionRate decimal(9,5), CreditReduction money)
CREATE TABLE ESP_Company941Infos (SnapshotID int, CompanyID varchar(100), DepositStateCode varchar(100),
    Total941Employees int, Total941Wages money, Total941IncomeTaxWithheld money, IncomeTaxWithheldAdjustment money,
    TaxableSocialSecurityWages money, TaxableSocialSecurityTips money, TaxableMedicareWagesTips money,
    OtherAdjustment money, FractionOfCentsAdjustment money, AdvancedEICPayments money, FirstMonthLiability money,
    SecondMonthLiability money, ThirdMonthLiability money, Total941Deposits money, SemiweeklyDepositorIndicator bit,
    MonthlyDepositorIndicator bit, CobraPayments money, TotalCobraRecipients int, HIREQualEmployeesFirstPaidQtr int,
    HIREQualEmployeesPaidQtr int, HIREQualEmployeesPaidMar19 int, HIREQualEmployeesFirstPaidMar19 int,
    HIREexemptWagesPaidQtr money, HIREexemptWagesPaidMar19 money, AdditionalTaxableMedicareWagesTips money,
    AdditionalTaxOnMedicareWagesTips money, AdditionalMedicareTaxRate decimal(9,5))
CREATE TABLE ESP_CompanyFederalW2Infos (SnapshotID int, CompanyID varchar(100), MMREFPin varchar(100),
    ResubIndicator bit, ResubWFID varchar(100), OtherEIN varchar(100), CompanyThirdPartySickPayIndicator bit,
    KindOfEmployer varchar(100))
CREATE TABLE ESP_CompanyLocalW2Infos (SnapshotID int, CompanyID varchar(100), State varchar(100),
    LocalCode varchar(100), MunicipalityCode varchar(100), LocalW2ID varchar(100))
CREATE TABLE ESP_CompanyNewHireInfos (SnapshotID int, CompanyID varchar(100), StartDate datetime, EndDate datetime,
    IowaEINSuffix varchar(100), HealthInsuranceAvailableWaitingPeriod varchar(100), BatchNumber varchar(100))
CREATE TABLE ESP_CompanyStateW2Infos (SnapshotID int, CompanyID varchar(100), State varchar(100),
    StateW2ID varchar(100), FamilyLeaveInsurancePlanNumber varchar(100), PrivateDisabilityPlanNumber varchar(100))
CREATE TABLE ESP_CompanySutaInfos (SnapshotID int, CompanyID varchar(100), State varchar(100),
    StateSutaID varchar(100), FilingEntityCode varchar(100), SutaTaxRate decimal(9,5), SutaWageBase money,
    DefaultCountyCode varchar(100))
CREATE TABLE ESP_Worksites (SnapshotID int, CompanyID varchar(100), WorksiteID varchar(100), wEIN varchar(100),
    wCompanyName varchar(100), wAddress varchar(100), wAddress2 varchar(100), wAddress3 varchar(100),
    wCity varchar(100), wState varchar(100), wZip varchar(100), wZipExtension varchar(100), wCounty varchar(100),
    wPhone varchar(100), wPSDCode varchar(100), EEOUnitNumber varchar(100), EEOFirstTimeIndicator bit)
CREATE TABLE ESP_Employees (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100), SSN varchar(100),
    LastName varchar(100), FirstName varchar(100), MiddleName varchar(100), PaternalSurname varchar(100),
    MaternalSurname varchar(100), eAddress1 varchar(100), eAddress2 varchar(100), eCity varchar(100),
    eState varchar(100), eZip varchar(100), eZipExtension varchar(100), eCountyCode varchar(100),
    eCountryCode varchar(100), eForeignAddressIndicator bit, eForeignPostal varchar(100), eForeignState varchar(100),
    Email varchar(100), eUserDef1 varchar(100), eUserDef2 varchar(100), Department varchar(100),
    LocationID varchar(100), WorksiteID varchar(100), BirthDate datetime, Gender varchar(100),
    Ethnicity varchar(100), JobClass varchar(100), Occupation varchar(100), Division varchar(100),
    EmploymentType varchar(100), ReasonEmployeeInactivated varchar(100), HireDate datetime, RehireDate datetime,
    TerminationDate datetime, LastDayWorked datetime, StateEmployed varchar(100), MaritalStatus varchar(100),
    EmployeeStatus varchar(100), ExemptFromFederalTaxes varchar(100), NumberOfExemptions int,
    AdditionalWithholding money, EstimatedWithholding money, HIREQualifiedIndicator bit, SpouseSSN varchar(100),
    eHomePhone varchar(100), eWorkPhone varchar(100), eWorkPhoneExt varchar(100), OfficerIndicator bit,
    ePSDCode varchar(100), SalaryFrequency varchar(100), Salary money, HourlySalary money,
    HealthInsuranceAvailableDate datetime, HealthInsuranceAvailableIndicator bit)
CREATE TABLE ESP_FederalW2s (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100),
    StatutoryEmployeeIndicator bit, RetirementPlanIndicator bit, ThirdPartySickPayIndicator bit,
    ControlNumberW2 varchar(100), FederalWages money, FederalTaxWithheld money, SocialSecurityWages money,
    SocialSecurityTaxWithheld money, SocialSecurityTips money, MedicareWages money, MedicareTaxWithheld money,
    AllocatedTips money, AdvancedEarnedIncomeCredit money, DependentCareBenefits money, NonQualifiedPlan457 money,
    Box12A money, Box12B money, Box12C money, Box12D money, Box12E money, Box12F money, Box12G money, Box12H money,
    Box12J money, Box12K money, Box12L money, Box12M money, Box12N money, Box12P money, Box12Q money, Box12R money,
    Box12S money, Box12T money, Box12V money, Box12W money, Box12Y money, Box12Z money, Box12AA money, Box12BB money,
    Box12DD money, Box12EE money, Box12FF money, Box12GG money, Box12HH money, Box14Label1 varchar(100),
    Box14Amount1 money, Box14Label2 varchar(100), Box14Amount2 money, Box14Label3 varchar(100), Box14Amount3 money,
    Box14Label4 varchar(100), Box14Amount4 money, Box14Label5 varchar(100), Box14Amount5 money,
    Box14Label6 varchar(100), Box14Amount6 money)
CREATE TABLE ESP_LocalW2s (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100), State varchar(100),
    LocalCode varchar(100), MunicipalityCode varchar(100), LocalityName varchar(100), LocalTaxType varchar(100),
    PSDCode varchar(100), MonthlyLocalWages money, QuarterlyLocalWages money, AnnualLocalWages money,
    MonthlyLocalTaxWithheld money, QuarterlyLocalTaxWithheld money, AnnualLocalTaxWithheld money)
CREATE TABLE ESP_StateW2s (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100), State varchar(100),
    QuarterlyStateWages money, PeriodStateWages money, AnnualStateWages money, QuarterlyStateTaxWithheld money,
    PeriodStateTaxWithheld money, AnnualStateTaxWithheld money, StateW2MiscMoney1 money, StateW2MiscMoney2 money,
    StateW2MiscMoney3 money)
CREATE TABLE ESP_Sutas (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100), State varchar(100),
    QuarterlySutaWages money, PeriodSutaWages money, AnnualSutaWages money, QuarterlyTaxableWages money,
    PeriodTaxableWages money, AnnualTaxableWages money, QuarterlySutaExcessWages money, PeriodSutaExcessWages money,
    AnnualSutaExcessWages money, WeeksWorked money, HoursWorked money, QuarterlyTipIncome money, WorkedOn12th1 bit,
    WorkedOn12th2 bit, WorkedOn12th3 bit, WCClassCode varchar(100), ReportingUnitNumber varchar(100),
    SutaWorksiteID varchar(100))
CREATE TABLE ESP_StateOthers (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100), State varchar(100),
    QuarterlyEducationalWages money)
CREATE TABLE ESP_Liabilities (SnapshotID int, CompanyID varchar(100), Jurisdiction varchar(100), Type varchar(100),
    LiabilityDate datetime, SubType varchar(100), LiabilityAmount money, SubjectWages money)
CREATE TABLE ESP_Payments (SnapshotID int, CompanyID varchar(100), Jurisdiction varchar(100), Type varchar(100),
    PaymentDate datetime, LiabilityPaidThroughDate datetime, SubType varchar(100), PaymentAmount money)
CREATE TABLE ESP_ParametersAndValues (SnapshotID int, CompanyID varchar(100), Name varchar(100), Value varchar(100),
    DataType varchar(100))
CREATE TABLE ESP_Totals (SnapshotID int, CompanyID varchar(100), State varchar(100), TotalName varchar(100),
    TotalValue varchar(100))
CREATE TABLE ESP_Vendors (SnapshotID int, CompanyID varchar(100), VendorID varchar(100), VendorName varchar(100),
    TIN varchar(100), TINType varchar(100), vAddress1 varchar(100), vAddress2 varchar(100), vCity varchar(100),
    vState varchar(100), vZip varchar(100))
CREATE TABLE ESP_Vendor1099s (SnapshotID int, CompanyID varchar(100), VendorID varchar(100), Type varchar(100),
    State varchar(100), Corrected1099Indicator bit, StateTaxWithheld money, PaymentAmount1 money,
    PaymentAmount2 money, PaymentAmount3 money, PaymentAmount4 money, PaymentAmount5 money, PaymentAmount6 money,
    PaymentAmount7 money, PaymentAmount8 money, PaymentAmount9 money, PaymentAmountA money, PaymentAmountB money,
    PaymentAmountC money, PaymentAmountD money, PaymentAmountE money, Rents money, Royalties money,
    OtherIncome money, FederalIncomeTaxWithheld money, FishingBoatProceeds money, MedicalAndHealthCarePayments money,
    NonEmployeeCompensation money, SubstitutePaymentsInLieuOfDividends money, CropInsuranceProceeds money,
    ExcessGoldenParachutePayments money, GrossProceedsPaidToAttorney money, Section409ADeferrals money,
    Section409AIncome money, InterestIncome money, EarlyWithdrawalPenalty money, InterestOnBonds money,
    InvestmentExpenses money, ForeignTaxPaid money, TaxExemptInterest money,
    SpecifiedPrivateActivityBondInterest money, OrdinaryDividends money, QualifiedDividends money,
    CapitalGainDistribution money, UnrecapturedSection1250Gain money, Section1202Gain money, CollectiblesGain money,
    NondividendDistributions money, CashLiquidationDistributions money, NonCashLiquidationDistributions money,
    ExemptInterestDividends money, SpecifiedPrivateActivityBondInterestDividends money)
-- Sections of XmlToSqlSnapshot's map that the MagDataSet schema lacks; a data file may still hold them.
CREATE TABLE ESP_Company8027Infos (SnapshotID int, CompanyID varchar(100))
CREATE TABLE ESP_LiabilityDetails (SnapshotID int, CompanyID varchar(100))
CREATE TABLE ESP_EncryptedFields (SnapshotID int, CompanyID varchar(100))
CREATE TABLE ESP_Company940ScheduleRs (SnapshotID int, CompanyID varchar(100), ClientID varchar(100))
CREATE TABLE ESP_CompanyWorkersCompensationInfos (SnapshotID int, CompanyID varchar(100), State varchar(100))
CREATE TABLE ESP_PaymentHistories (SnapshotID int, CompanyID varchar(100), Jurisdiction varchar(100), Type varchar(100),
    PaymentDate datetime, LiabilityPaidThroughDate datetime, SubType varchar(100), PaymentAmount money)
-- Tables that ParentDataMapping or SqlDataProvider name and no data file fills.
CREATE TABLE ESP_CompanyCanadaInfos (SnapshotID int, CompanyID varchar(100))
CREATE TABLE ESP_LocalOthers (SnapshotID int, CompanyID varchar(100), EmployeeID varchar(100), State varchar(100),
    LocalCode varchar(100), MunicipalityCode varchar(100), TaxType varchar(100), MonthlyOtherLocalWages money,
    QuarterlyOtherLocalWages money, MonthlyOtherLocalTaxWithheld money, QuarterlyOtherLocalTaxWithheld money)
-- Canadian slips: Type is T4, T4A or T5.
CREATE TABLE ESP_Recipients (SnapshotID int, CompanyID varchar(100), RecipientID varchar(100), Type varchar(100),
    EmploymentIncome money, CPPContributions money, EIPremiums money, RPPContributions money,
    CPPQPPPensionableEarnings money, CanadaIncomeTax money, PensionAdjustment money, EmployerCPPContributions money,
    EmployerEIPremiums money, PensionOrSuperannuation money, LumpSumPayments money, SelfEmployedCommissions money,
    Annuities money, FeesForServices money, IncomeTaxDeducted money, InfoAmountT4A28 money, InfoAmountT4A30 money,
    InfoAmountT4A32 money, InfoAmountT4A34 money, InfoAmountT4A40 money, InfoAmountT4A42 money,
    CanadianInterest money, ActualDividends money, TaxableDividends money, DividendTaxCredit money,
    EligibleActualDividends money, EligibleTaxableDividends money, EligibleDividendTaxCredit money,
    CapitalGainsDividends money, InfoAmountT514 money, InfoAmountT515 money, InfoAmountT516 money,
    InfoAmountT517 money, InfoAmountT519 money, InfoAmountT520 money)
CREATE TABLE ESP_DocumentsToPrint (SnapshotID int, CompanyID varchar(100), DesType varchar(100), DesState varchar(100),
    DocumentName varchar(255))
GO
CREATE VIEW ESP_Vendor1099Details AS SELECT f.*, v.VendorName, v.TIN, v.TINType, v.vAddress1, v.vAddress2, v.vCity,
    v.vState, v.vZip FROM ESP_Vendor1099s f
    LEFT JOIN ESP_Vendors v ON v.SnapshotID = f.SnapshotID AND v.CompanyID = f.CompanyID AND v.VendorID = f.VendorID
GO
CREATE VIEW ESP_Vendor1099Miscs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'MISC'
GO
CREATE VIEW ESP_Vendor1099Divs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'DIV'
GO
CREATE VIEW ESP_Vendor1099Ints AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'INT'
GO
CREATE VIEW ESP_Vendor1099Oids AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'OID'
GO
CREATE VIEW ESP_Vendor1099Patrs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'PATR'
GO
CREATE VIEW ESP_Vendor1099Bs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'B'
GO
CREATE VIEW ESP_Vendor1099Rs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'R'
GO
CREATE VIEW ESP_Vendor1099Ks AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'K'
GO
CREATE VIEW ESP_VendorW2Gs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'W2G'
GO
CREATE VIEW ESP_Vendor1099Ss AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'S'
GO
CREATE VIEW ESP_Vendor1099Cs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = 'C'
GO
CREATE VIEW ESP_Vendor1098s AS SELECT * FROM ESP_Vendor1099Details WHERE Type = '1098'
GO
CREATE VIEW ESP_Vendor1098Cs AS SELECT * FROM ESP_Vendor1099Details WHERE Type = '1098C'
GO
CREATE VIEW ESP_Vendor1098Es AS SELECT * FROM ESP_Vendor1099Details WHERE Type = '1098E'
GO
CREATE VIEW ESP_Vendor1098Ts AS SELECT * FROM ESP_Vendor1099Details WHERE Type = '1098T'
GO
CREATE VIEW ESP_Vendor1042Ss AS SELECT * FROM ESP_Vendor1099Details WHERE Type = '1042S'
GO
CREATE PROCEDURE ESP_GetCompanies @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT c.*, a.*, b.*, d.*, f.*, n.* FROM ESP_Companies c
    LEFT JOIN ESP_Company941Infos a ON a.SnapshotID = c.SnapshotID AND a.CompanyID = c.CompanyID
    LEFT JOIN ESP_Company940Infos b ON b.SnapshotID = c.SnapshotID AND b.CompanyID = c.CompanyID
    LEFT JOIN ESP_Company8027Infos d ON d.SnapshotID = c.SnapshotID AND d.CompanyID = c.CompanyID
    LEFT JOIN ESP_CompanyFederalW2Infos f ON f.SnapshotID = c.SnapshotID AND f.CompanyID = c.CompanyID
    LEFT JOIN ESP_CompanyNewHireInfos n ON n.SnapshotID = c.SnapshotID AND n.CompanyID = c.CompanyID
WHERE c.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR c.CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetCompaniesForState @SnapshotID int, @CompanyID varchar(100) = NULL, @State varchar(100) = NULL AS
SELECT k.*, c.*, a.*, b.*, d.*, f.*, n.*, w.*, s.* FROM (SELECT SnapshotID, CompanyID, State FROM ESP_CompanyStateW2Infos
    UNION SELECT SnapshotID, CompanyID, State FROM ESP_CompanySutaInfos) k
    LEFT JOIN ESP_Companies c ON c.SnapshotID = k.SnapshotID AND c.CompanyID = k.CompanyID
    LEFT JOIN ESP_Company941Infos a ON a.SnapshotID = k.SnapshotID AND a.CompanyID = k.CompanyID
    LEFT JOIN ESP_Company940Infos b ON b.SnapshotID = k.SnapshotID AND b.CompanyID = k.CompanyID
    LEFT JOIN ESP_Company8027Infos d ON d.SnapshotID = k.SnapshotID AND d.CompanyID = k.CompanyID
    LEFT JOIN ESP_CompanyFederalW2Infos f ON f.SnapshotID = k.SnapshotID AND f.CompanyID = k.CompanyID
    LEFT JOIN ESP_CompanyNewHireInfos n ON n.SnapshotID = k.SnapshotID AND n.CompanyID = k.CompanyID
    LEFT JOIN ESP_CompanyStateW2Infos w ON w.SnapshotID = k.SnapshotID AND w.CompanyID = k.CompanyID AND w.State = k.State
    LEFT JOIN ESP_CompanySutaInfos s ON s.SnapshotID = k.SnapshotID AND s.CompanyID = k.CompanyID AND s.State = k.State
WHERE k.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR k.CompanyID = @CompanyID)
    AND (ISNULL(@State, '') = '' OR k.State = @State)
GO
CREATE PROCEDURE ESP_GetCompaniesForLocal @SnapshotID int, @CompanyID varchar(100) = NULL, @State varchar(100) = NULL,
    @LocalCode varchar(100) = NULL AS
SELECT l.*, c.*, a.*, b.*, d.*, f.*, n.*, w.*, s.* FROM ESP_CompanyLocalW2Infos l
    LEFT JOIN ESP_Companies c ON c.SnapshotID = l.SnapshotID AND c.CompanyID = l.CompanyID
    LEFT JOIN ESP_Company941Infos a ON a.SnapshotID = l.SnapshotID AND a.CompanyID = l.CompanyID
    LEFT JOIN ESP_Company940Infos b ON b.SnapshotID = l.SnapshotID AND b.CompanyID = l.CompanyID
    LEFT JOIN ESP_Company8027Infos d ON d.SnapshotID = l.SnapshotID AND d.CompanyID = l.CompanyID
    LEFT JOIN ESP_CompanyFederalW2Infos f ON f.SnapshotID = l.SnapshotID AND f.CompanyID = l.CompanyID
    LEFT JOIN ESP_CompanyNewHireInfos n ON n.SnapshotID = l.SnapshotID AND n.CompanyID = l.CompanyID
    LEFT JOIN ESP_CompanyStateW2Infos w ON w.SnapshotID = l.SnapshotID AND w.CompanyID = l.CompanyID AND w.State = l.State
    LEFT JOIN ESP_CompanySutaInfos s ON s.SnapshotID = l.SnapshotID AND s.CompanyID = l.CompanyID AND s.State = l.State
WHERE l.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR l.CompanyID = @CompanyID)
    AND (ISNULL(@State, '') = '' OR l.State = @State)
    AND (ISNULL(@LocalCode, '') = '' OR l.LocalCode = @LocalCode)
GO
CREATE PROCEDURE ESP_GetCompaniesForCanada @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT k.*, c.* FROM ESP_CompanyCanadaInfos k
    LEFT JOIN ESP_Companies c ON c.SnapshotID = k.SnapshotID AND c.CompanyID = k.CompanyID
WHERE k.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR k.CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetCompany940StateCreditReductions @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Company940StateCreditReductions
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetCompany940ScheduleRs @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Company940ScheduleRs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetCompanyWorkersCompensations @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_CompanyWorkersCompensationInfos
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetParametersAndValues @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_ParametersAndValues
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetWorksites @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Worksites
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetEmployees @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT e.*, f.* FROM ESP_Employees e
    LEFT JOIN ESP_FederalW2s f ON f.SnapshotID = e.SnapshotID AND f.CompanyID = e.CompanyID AND f.EmployeeID = e.EmployeeID
WHERE e.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR e.CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetEmployeesSutas @SnapshotID int, @CompanyID varchar(100) = NULL,
    @EmployeeID varchar(100) = NULL, @State varchar(100) = NULL AS
SELECT x.*, e.*, f.* FROM ESP_Sutas x
    LEFT JOIN ESP_Employees e ON e.SnapshotID = x.SnapshotID AND e.CompanyID = x.CompanyID AND e.EmployeeID = x.EmployeeID
    LEFT JOIN ESP_FederalW2s f ON f.SnapshotID = x.SnapshotID AND f.CompanyID = x.CompanyID AND f.EmployeeID = x.EmployeeID
WHERE x.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR x.CompanyID = @CompanyID)
    AND (ISNULL(@EmployeeID, '') = '' OR x.EmployeeID = @EmployeeID)
    AND (ISNULL(@State, '') = '' OR x.State = @State)
GO
CREATE PROCEDURE ESP_GetEmployeesStateW2s @SnapshotID int, @CompanyID varchar(100) = NULL,
    @EmployeeID varchar(100) = NULL, @State varchar(100) = NULL AS
SELECT x.*, e.*, f.* FROM ESP_StateW2s x
    LEFT JOIN ESP_Employees e ON e.SnapshotID = x.SnapshotID AND e.CompanyID = x.CompanyID AND e.EmployeeID = x.EmployeeID
    LEFT JOIN ESP_FederalW2s f ON f.SnapshotID = x.SnapshotID AND f.CompanyID = x.CompanyID AND f.EmployeeID = x.EmployeeID
WHERE x.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR x.CompanyID = @CompanyID)
    AND (ISNULL(@EmployeeID, '') = '' OR x.EmployeeID = @EmployeeID)
    AND (ISNULL(@State, '') = '' OR x.State = @State)
GO
CREATE PROCEDURE ESP_GetEmployeesStateOthers @SnapshotID int, @CompanyID varchar(100) = NULL,
    @EmployeeID varchar(100) = NULL, @State varchar(100) = NULL AS
SELECT x.*, e.*, f.* FROM ESP_StateOthers x
    LEFT JOIN ESP_Employees e ON e.SnapshotID = x.SnapshotID AND e.CompanyID = x.CompanyID AND e.EmployeeID = x.EmployeeID
    LEFT JOIN ESP_FederalW2s f ON f.SnapshotID = x.SnapshotID AND f.CompanyID = x.CompanyID AND f.EmployeeID = x.EmployeeID
WHERE x.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR x.CompanyID = @CompanyID)
    AND (ISNULL(@EmployeeID, '') = '' OR x.EmployeeID = @EmployeeID)
    AND (ISNULL(@State, '') = '' OR x.State = @State)
GO
-- A local row also carries its employee's worksite, PSD code and address under the names the PA Act 32 validators
-- read: lWorksiteID, lhPSDCode, lhAddress1 (oWorksiteID, ohPSDCode for the other local taxes).
CREATE PROCEDURE ESP_GetEmployeesLocalW2s @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT l.*, e.*, f.*, w.*, s.*, o.*, e.WorksiteID AS lWorksiteID, e.ePSDCode AS lhPSDCode, e.eAddress1 AS lhAddress1
    FROM ESP_LocalW2s l
    LEFT JOIN ESP_Employees e ON e.SnapshotID = l.SnapshotID AND e.CompanyID = l.CompanyID AND e.EmployeeID = l.EmployeeID
    LEFT JOIN ESP_FederalW2s f ON f.SnapshotID = l.SnapshotID AND f.CompanyID = l.CompanyID AND f.EmployeeID = l.EmployeeID
    LEFT JOIN ESP_StateW2s w ON w.SnapshotID = l.SnapshotID AND w.CompanyID = l.CompanyID AND w.EmployeeID = l.EmployeeID AND w.State = l.State
    LEFT JOIN ESP_Sutas s ON s.SnapshotID = l.SnapshotID AND s.CompanyID = l.CompanyID AND s.EmployeeID = l.EmployeeID AND s.State = l.State
    LEFT JOIN ESP_StateOthers o ON o.SnapshotID = l.SnapshotID AND o.CompanyID = l.CompanyID AND o.EmployeeID = l.EmployeeID AND o.State = l.State
WHERE l.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR l.CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetEmployeesLocalOthers @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT x.*, e.*, f.*, e.WorksiteID AS oWorksiteID, e.ePSDCode AS ohPSDCode FROM ESP_LocalOthers x
    LEFT JOIN ESP_Employees e ON e.SnapshotID = x.SnapshotID AND e.CompanyID = x.CompanyID AND e.EmployeeID = x.EmployeeID
    LEFT JOIN ESP_FederalW2s f ON f.SnapshotID = x.SnapshotID AND f.CompanyID = x.CompanyID AND f.EmployeeID = x.EmployeeID
WHERE x.SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR x.CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetLiabilities @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Liabilities
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetPayments @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Payments
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetPaymentHistories @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_PaymentHistories
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetVendors @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Vendors
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetVendor1099Miscs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Miscs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Divs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Divs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Ints @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Ints
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Oids @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Oids
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Patrs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Patrs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Bs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Bs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Rs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Rs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Ks @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Ks
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendorW2Gs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL,
    @State varchar(100) = NULL AS
SELECT * FROM ESP_VendorW2Gs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
    AND (ISNULL(@State, '') = '' OR State = @State)
GO
CREATE PROCEDURE ESP_GetVendor1099Ss @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Ss
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetVendor1099Cs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1099Cs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetVendor1098s @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1098s
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetVendor1098Cs @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1098Cs
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetVendor1098Es @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1098Es
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetVendor1098Ts @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1098Ts
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetVendor1042Ss @SnapshotID int, @CompanyID varchar(100) = NULL, @VendorID varchar(100) = NULL AS
SELECT * FROM ESP_Vendor1042Ss
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@VendorID, '') = '' OR VendorID = @VendorID)
GO
CREATE PROCEDURE ESP_GetRecipients @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Recipients
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetRecipientT4s @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Recipients
WHERE Type = 'T4' AND SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetRecipientT4As @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Recipients
WHERE Type = 'T4A' AND SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE ESP_GetRecipientT5s @SnapshotID int, @CompanyID varchar(100) = NULL AS
SELECT * FROM ESP_Recipients
WHERE Type = 'T5' AND SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
GO
CREATE PROCEDURE esp_DocumentsToPrint_GetRecord @SnapshotID int, @CompanyID varchar(100) = NULL,
    @DesType varchar(100) = NULL, @DesState varchar(100) = NULL AS
SELECT * FROM ESP_DocumentsToPrint
WHERE SnapshotID = @SnapshotID
    AND (ISNULL(@CompanyID, '') = '' OR CompanyID = @CompanyID)
    AND (ISNULL(@DesType, '') = '' OR DesType = @DesType)
    AND (ISNULL(@DesState, '') = '' OR DesState = @DesState)
