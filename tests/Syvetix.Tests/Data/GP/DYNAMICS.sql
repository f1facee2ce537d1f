-- Dynamics GP's system database (DYNAMICS) for the GP tests, with GP's column types; Syvetix's GSCOMBINE comes
-- from Syvetix/Sql/GreatPlainsSystem.sql first. Companies TWO and THREE; THREE combines into TWO.
CREATE TABLE SY01500 (CMPANYID smallint NOT NULL, CMPNYNAM char(65), INTERID char(5), TAXREGTN char(25), ADRCNTCT char(61),
    PHONE1 char(21), PHONE2 char(21), FAXNUMBR char(21), ADDRESS1 char(61), ADDRESS2 char(61), ADDRESS3 char(61), CITY char(35),
    COUNTY char(61), STATE char(29), ZIPCODE char(11), CMPCNTRY char(61), LOCATNID char(15))
CREATE TABLE DU000020 (companyID smallint NOT NULL, PRODID smallint NOT NULL, versionMajor int, versionMinor int, versionBuild int)
INSERT INTO SY01500 VALUES (2, 'Two Rivers Supply', 'TWO', '31-1111111', 'Pat Payroll', '61455501230042', '', '6145550199',
    '100 Main St', 'Suite 4', '', 'Columbus', 'Franklin', 'OH', '43215-1234', 'USA', 'COL')
INSERT INTO SY01500 VALUES (3, 'Three Oaks Supply', 'THREE', '31-3333333', 'Lee Ledger', '6145550300', '', '', '300 Oak St', '', '',
    'Columbus', 'Franklin', 'OH', '43215', 'USA', 'COL')
INSERT INTO DU000020 VALUES (2, 0, 18, 4, 1361)
INSERT INTO DU000020 VALUES (3, 0, 18, 4, 1361)
INSERT INTO GSCOMBINE VALUES ('TWO', 'True', 'True')
INSERT INTO GSCOMBINE VALUES ('THREE', 'False', 'True')
