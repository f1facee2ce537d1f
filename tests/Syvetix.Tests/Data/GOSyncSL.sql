-- A Dynamics SL database's tables, as far as the GO objects read them (test data for GOSyncTests): company ACME, whose
-- data is synced first, and company OTHER, whose checks and transactions must stay out of ACME's sync.
CREATE TABLE Employee (EmpId char(10), Name char(60), SSN char(9), CpnyID char(10), Status char(1), Addr1 char(60), City char(30),
    State char(3), Zip char(10), EmailAddr char(80))
CREATE TABLE Benefit (BenId char(10), Descr char(30))
CREATE TABLE WorkLoc (WrkLocId char(6), CpnyID char(10), Descr char(30), State char(3))
CREATE TABLE Deduction (DedId char(10), CpnyID char(10), Descr char(30), DedType char(1), State char(3))
CREATE TABLE EarnType (Id char(10), CpnyID char(10), Descr char(30))
CREATE TABLE EmpDeduction (EmpId char(10), CpnyID char(10), DedId char(10), Exemptions smallint)
CREATE TABLE PRDoc (CpnyID char(10), EmpId char(10), ChkNbr char(10), ChkDate smalldatetime, NetAmt float)
CREATE TABLE PRTran (CpnyID char(10), EmpId char(10), RefNbr char(10), Type_ char(2), EarnDedId char(10), Qty float, TranAmt float)
CREATE TABLE XDDDepositor (VendId char(15), VendCust char(1), BankTransit char(20), BankAcct char(30))
GO
INSERT INTO Employee VALUES ('E1', 'Cole~Cara', '333445555', 'ACME', 'A', '5 Pine Rd', 'Akron', 'OH', '44301', 'cara@example.com')
INSERT INTO Benefit VALUES ('VAC', 'Vacation')
INSERT INTO WorkLoc VALUES ('AKR', 'ACME', 'Akron plant', 'OH')
INSERT INTO Deduction VALUES ('OHSWT', 'ACME', 'Ohio withholding', 'S', 'OH'), ('UNION', 'ACME', 'Union dues', 'V', '')
INSERT INTO EarnType VALUES ('REG', 'ACME', 'Regular')
INSERT INTO EmpDeduction VALUES ('E1', 'ACME', 'OHSWT', 1)
INSERT INTO PRDoc VALUES ('ACME', 'E1', '1001', '2025-01-10', 700), ('ACME', 'E1', '1002', '2025-01-24', 700), ('OTHER', 'E9', '9001', '2025-01-10', 900)
INSERT INTO PRTran VALUES ('ACME', 'E1', '1001', 'EA', 'REG', 40, 1000), ('ACME', 'E1', '1001', 'DW', 'OHSWT', 0, 30),
    ('ACME', 'E1', '1001', 'DW', 'UNION', 0, 20), ('ACME', 'E1', '1001', 'BN', 'VAC', 0, 15), ('OTHER', 'E9', '9001', 'EA', 'REG', 40, 1200)
INSERT INTO XDDDepositor VALUES ('E1', 'E', '041000124', '555666777'), ('V1', 'V', '041000124', '888999000')
GO
