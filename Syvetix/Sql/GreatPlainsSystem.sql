-- The table of Syvetix's own that the Dynamics GP integration reads in GP's system database (DYNAMICS): the companies
-- combined into one submitter when the option CombineCompanies is set. SUBMITTER and INCLUDE hold 'True' or 'False'.
CREATE TABLE GSCOMBINE (COMPANYID varchar(5), SUBMITTER varchar(5), INCLUDE varchar(5))
