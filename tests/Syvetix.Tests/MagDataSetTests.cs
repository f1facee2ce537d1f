/*
 * Checks EmployeeStateW2.AddandCombine, which sums AnnualStateWages into an existing row for the
 * same employee and State and otherwise adds the row. Traced: the two NJ rows give 100 + 250.5 =
 * 350.5, and NY's 7 stays alone, leaving two rows. The string wages are read back as decimals.
 */
using System.Data;
using Xunit;

namespace Syvetix.Tests
{
    public class MagDataSetTests
    {
        [Fact]
        public void AddandCombineSumsRowsWithTheSameKeyOnly()
        {
            var mds = new MagDataSet();
            foreach (var r in new[] { new[] { "E1", "NJ", "100" }, new[] { "E1", "NJ", "250.5" }, new[] { "E1", "NY", "7" } })
            {
                DataRow row = mds.EmployeeStateW2.NewRow();
                row["CompanyID"] = "C1";
                row["EmployeeID"] = r[0];
                row["State"] = r[1];
                row["AnnualStateWages"] = r[2];
                mds.EmployeeStateW2.AddandCombine(row);
            }

            Assert.Equal(2, mds.EmployeeStateW2.Rows.Count);
            Assert.Equal(350.5m, mds.EmployeeStateW2.Select("State = 'NJ'")[0]["AnnualStateWages"]);
            Assert.Equal(7m, mds.EmployeeStateW2.Select("State = 'NY'")[0]["AnnualStateWages"]);
        }
    }
}
