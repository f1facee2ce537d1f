using System;
using System.IO;
using System.Linq;
using System.Text;
using IGOConnector.GOServiceSpace;
using Syvetix.EFP;
using Syvetix.EFP.EFPCommon;
using Syvetix.Form94xWebServiceSpace;
using Syvetix.InternetFilers.com.syvetix.www;
using Syvetix.Utils;
using Xunit;

namespace Syvetix.Tests
{
    [Collection(SyvetixServicesStandIn.Collection)]
    public class SyvetixServicesTests
    {
        readonly SyvetixServicesStandIn services;

        public SyvetixServicesTests(SyvetixServicesStandIn services)
        {
            this.services = services;
        }

        [Fact]
        public void StoresAZippedSubmissionAndReadsItBackAsTheLastSubmissionDate()
        {
            var gs = new GSService();
            var info = new EFileInfo { TaxType = "941", SubType = "Q", CompanyName = "Acme Payroll" };
            Assert.Equal(DateTime.MaxValue, gs.GetLastEFileSubmission("YOUR_WEB_SERVICE_KEY", info));

            info.ReturnFile = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("941 return"), "return.dat");
            info.GSFFile = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("<gsf/>"), "return.gsf");
            DateTime before = DateTime.Now;
            gs.StoreEFileSubmissionEncrypted2("YOUR_WEB_SERVICE_KEY", info, null);
            Assert.InRange(gs.GetLastEFileSubmission("YOUR_WEB_SERVICE_KEY", info), before, DateTime.Now);

            var refused = Assert.ThrowsAny<Exception>(() => gs.StoreEFileSubmissionEncrypted2("NOT_A_KEY", info, null));
            Assert.Contains("Unknown web key", refused.Message);
        }

        [Fact]
        public void FireTccAndPaAct32MappingsMatchTheStandInData()
        {
            var gs = new GSService();
            Assert.Equal("21A01", gs.GetFireTCC("YOUR_WEB_SERVICE_KEY", "1099"));

            GSLocalTaxCodeMapping[] mappings = gs.GetAllPaAct32GSLocalTaxCodeMappings("GS_SERVICE_PASSWORD");
            Assert.Equal(4, mappings.Length);
            GSLocalTaxCodeMapping pittsburgh = mappings.Single(m => m.GSLocalTaxCode == "PA-700102");
            Assert.Equal(new[] { "PA", "700102", "700102", "Pittsburgh City EIT" },
                new[] { pittsburgh.State, pittsburgh.LocalCode, pittsburgh.MunicipalityCode, pittsburgh.Description });
        }

        [Fact]
        public void ReductionRatesAreThoseOfTheYear()
        {
            StateReductionRate[] rates = new Form94xWebService().GetReductionRates("YOUR_SERVICE_PASSCODE", new DateTime(2012, 12, 31));
            Assert.Equal(new[] { "CA 0.006", "NY 0.006", "IN 0.009" }, rates.Select(r => r.State + " " + r.ReductionRate));
        }

        [Fact]
        public void FieldCatalogueAndTransmitterCodeComeFromTheEFPService()
        {
            Assert.Equal(new[] { "WorksiteID", "wPSDCode" }, ParentDataMapping.GetAvailableColumnsFor("Worksites"));
            Assert.Equal("System.Decimal", ParentDataMapping.GetTypeFor("Companies", "QuarterFUTALiability1"));
            Assert.Equal("System.String", ParentDataMapping.GetTypeFor("Companies", "cPSDCode"));
            Assert.Equal(4, ParentDataMapping.GetOrderFor("Employees", "FederalWages"));
            Assert.Equal("31A11", EFPWebService.Client.GetTransmitterControlCode("1099"));
        }

        [Fact]
        public void UploadedSyncFileIsSavedUnderItsName()
        {
            byte[] file = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("3\tEMP1\tSmith"), "Employees");
            using (var ws = new GOWebService())
                ws.UploadSyncDataFile("WEB_SERVICE_KEY_PLACEHOLDER", 7, 3, file, "3_Employees_0.dat", true, "Employees");
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(services.StoreFolder, "Uploads", "3_Employees_0.dat")));
        }
    }
}
