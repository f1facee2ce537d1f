-- A GP company's withholding liabilities for the deadline calculator tests, after Syvetix/Sql/GreatPlainsCompany.sql:
-- one payroll a month from February 2022 to March 2023 for each jurisdiction below. Ohio's state withholding (US-OH,
-- which no worker handles) and the locals' February to June 2022 decide the Ohio frequencies of 2023: Columbus
-- 5 x 400 + 5 x 50 = 2250 > 2000 (monthly), Blue Ash 5 x 100 + 250 = 750 (quarterly). Detroit's June 30 payroll
-- makes June 2022 150 > 100, so Detroit pays monthly from July 2022.
INSERT INTO EFP_LiabilitiesWithSubTypes (Jurisdiction, [Type], [Date], SubType, LiabilityAmount, SubjectWages)
SELECT j.Jurisdiction, 'Withholding', p.PayDate, j.SubType, j.Amount, j.Amount * 50
FROM (SELECT 'US-OH-ColumbusCollection' AS Jurisdiction, 'Local' AS SubType, 400 AS Amount UNION ALL SELECT 'US-OH-BlueAshCity', 'Local', 100
    UNION ALL SELECT 'US-MO-KansasCity', 'Local', 200 UNION ALL SELECT 'US-MI-Detriot', 'Local', 80
    UNION ALL SELECT 'US-OH-DublinCity', 'Local', 60 UNION ALL SELECT 'US-OH', 'State', 50) j,
    (SELECT '2022-02-15' AS PayDate UNION ALL SELECT '2022-03-15' UNION ALL SELECT '2022-04-15' UNION ALL SELECT '2022-05-13'
    UNION ALL SELECT '2022-06-15' UNION ALL SELECT '2022-07-15' UNION ALL SELECT '2022-08-15' UNION ALL SELECT '2022-09-15'
    UNION ALL SELECT '2022-10-14' UNION ALL SELECT '2022-11-15' UNION ALL SELECT '2022-12-15' UNION ALL SELECT '2023-01-13'
    UNION ALL SELECT '2023-02-15' UNION ALL SELECT '2023-03-15') p
INSERT INTO EFP_LiabilitiesWithSubTypes VALUES ('US-MI-Detriot', 'Withholding', '2022-06-30', 'Local', 70, 3500)
