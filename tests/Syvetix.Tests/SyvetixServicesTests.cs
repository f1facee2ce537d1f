/*
 * Calls the GSService client and the ParentDataMapping catalogue while the SyvetixServicesStandIn
 * fixture is in place; xUnit creates that fixture for the collection and passes it to the
 * constructor. The tests check a store-then-read round trip for e-file submissions, rejection of
 * an unrecognised key, two lookup calls and the column metadata. The expected values are the ones
 * the fixture holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Syvetix.EFP;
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
            // Before anything is stored, the lookup returns DateTime.MaxValue, which the test
            // treats as the empty answer.
            Assert.Equal(DateTime.MaxValue, gs.GetLastEFileSubmission("YOUR_WEB_SERVICE_KEY", info));

            // Both payloads are zipped byte arrays made by the same ZipUtils helper that
            // ZipUtilsTests covers.
            info.ReturnFile = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("941 return"), "return.dat");
            info.GSFFile = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("<gsf/>"), "return.gsf");
            // Taking the time just before storing bounds the stored date from both sides, so the
            // assertion below can require it to lie between before and now.
            DateTime before = DateTime.Now;
            gs.StoreEFileSubmissionEncrypted2("YOUR_WEB_SERVICE_KEY", info, null);
            Assert.InRange(gs.GetLastEFileSubmission("YOUR_WEB_SERVICE_KEY", info), before, DateTime.Now);

            // The same info sent with a different key must be refused. The check is on the message
            // text, so rewording that error breaks this test.
            var refused = Assert.ThrowsAny<Exception>(() => gs.StoreEFileSubmissionEncrypted2("NOT_A_KEY", info, null));
            Assert.Contains("Unknown web key", refused.Message);
        }

        [Fact]
        public void FireTccAndPaAct32MappingsMatchTheStandInData()
        {
            var gs = new GSService();
            Assert.Equal("21A01", gs.GetFireTCC("YOUR_WEB_SERVICE_KEY", "1099"));

            GSLocalTaxCodeMapping[] mappings = gs.GetAllPaAct32GSLocalTaxCodeMappings("GS_SERVICE_PASSWORD");
            // Four mappings are expected, and Single throws if PA-700102 appears zero times or
            // more than once.
            Assert.Equal(4, mappings.Length);
            GSLocalTaxCodeMapping pittsburgh = mappings.Single(m => m.GSLocalTaxCode == "PA-700102");
            Assert.Equal(new[] { "PA", "700102", "700102", "Pittsburgh City EIT" },
                new[] { pittsburgh.State, pittsburgh.LocalCode, pittsburgh.MunicipalityCode, pittsburgh.Description });
        }

        [Fact]
        public void FieldCatalogueComesFromTheEFPService()
        {
            Assert.Equal(new[] { "WorksiteID", "wPSDCode" }, ParentDataMapping.GetAvailableColumnsFor("Worksites"));
            Assert.Equal("System.Decimal", ParentDataMapping.GetTypeFor("Companies", "QuarterFUTALiability1"));
            Assert.Equal("System.String", ParentDataMapping.GetTypeFor("Companies", "cPSDCode"));
            // The test pins FederalWages at order 4, so reordering the Employees columns breaks
            // it.
            Assert.Equal(4, ParentDataMapping.GetOrderFor("Employees", "FederalWages"));
        }
    }
}
