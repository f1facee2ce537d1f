/*
 * Runs FixedWidthEFileCreator over shipped spec files and small inline specs against two database
 * snapshots, then checks the fixed-width lines it writes, its errors, its totals and its friendly
 * report. EFileFixture builds the usual snapshot plus one altered copy. Lines feeds a spec through
 * CreateEFile and splits the ASCII result on CRLF. One creator serves each test class instance,
 * and each test reads creator.Errors, FileName and Totals right after the call that set them. At
 * turns the 1-based positions used in the specs into Substring's 0-based index.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// SqlDataProviderTests' snapshot, and a second one in which Cy Lee's SSN is too short and Bob Jones has two PA
    /// locals: Philadelphia (005122, outside Act 32) and 880101.
    /// </summary>
    public sealed class EFileFixture : SnapshotFixture
    {
        /// <summary>
        /// ID of the altered copy that Load makes in the constructor; SnapshotID stays the
        /// unaltered snapshot.
        /// </summary>
        public readonly int OddSnapshotID;

        public EFileFixture()
        {
            OddSnapshotID = Load(data =>
            {
                // An SSN of four digits, which the W-2 spec's nine-digit rule rejects.
                data.EmployeeInfoTable.Select("EmployeeID = '555555555'")[0]["SSN"] = "5555";
                data.EmployeeLocalW2.Rows.Add("111111111", "987654321", "PA", "005122", null, null, null, null, null, null, "50");
                data.EmployeeLocalW2.Rows.Add("111111111", "987654321", "PA", "880101", null, null, null, null, null, null, "30");
            });
        }
    }

    [Collection(SyvetixServicesStandIn.Collection)]
    public class EFileCreatorTests : IClassFixture<EFileFixture>
    {
        readonly EFileFixture snapshot;
        readonly FixedWidthEFileCreator creator = new FixedWidthEFileCreator();
        /// <summary>
        /// Set by every CreateEFile call through its out parameter; the W-2 test reads it for the
        /// friendly report.
        /// </summary>
        byte[] friendly;

        public EFileCreatorTests(EFileFixture snapshot, SyvetixServicesStandIn services)
        {
            this.snapshot = snapshot;
        }

        /// <summary>The lines of the e-file a spec makes from a snapshot (the first one unless given); null for no file.</summary>
        string[] Lines(string spec, int snapshotID = 0, bool validateOnly = false)
        {
            var provider = new SqlDataProvider(snapshot.ConnectionString, snapshotID == 0 ? snapshot.SnapshotID : snapshotID);
            // The spec text goes in as UTF-8 bytes, and the e-file is read back as ASCII.
            byte[] file = creator.CreateEFile(Encoding.UTF8.GetBytes(spec), provider, out friendly, validateOnly);
            // RemoveEmptyEntries drops the empty item after the final CRLF.
            return file == null ? null : Encoding.ASCII.GetString(file).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        static string Shipped(string name)
        {
            // Shipped specs are read from a Specs folder next to the test assembly.
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(EFileCreatorTests).Assembly.Location), "Specs", name));
        }

        static string Spec(string body)
        {
            return "<EFile Creator='FixedWidth'>\n" + body + "\n</EFile>";
        }

        static string At(string line, int position, int length)
        {
            // Positions are 1-based, as in record layouts: At(line, 3, 17) is Substring(2, 17).
            return line.Substring(position - 1, length);
        }

        [Fact]
        public void W2FileHasAnREPerCompanyAnRWPerEmployeeAndTotalsOfTheRWs()
        {
            string[] lines = Lines(Shipped("US_W2_EFW2.xml"));
            Assert.Empty(creator.Errors);
            Assert.Equal("W2REPORT.txt", creator.FileName);
            // Every record is exactly 512 characters long.
            Assert.All(lines, l => Assert.Equal(512, l.Length));
            Assert.Equal("RA RE RW RS RS RW RS RT RE RW RS RT RF", string.Join(" ", lines.Select(l => l.Substring(0, 2))));
            Assert.Equal("111111111AB12CD34", At(lines[0], 3, 17));
            Assert.Equal("123456789ANN", At(lines[2], 3, 12));
            // Two adjacent 11-character amounts starting at position 188 of the first RW.
            Assert.Equal("0000015000000000020000", At(lines[2], 188, 22));
            Assert.Equal("00000007500", At(lines[2], 287, 11));
            Assert.Equal("340000013000000000006500", At(lines[3], 274, 24));
            foreach (int rt in new[] { 7, 11 })
            {
                // FindLastIndex, searching backward from the RT, finds its RE, and Take(rt) stops
                // just before the RT itself.
                var rws = lines.Take(rt).Skip(Array.FindLastIndex(lines, rt, l => l.StartsWith("RE"))).Where(l => l.StartsWith("RW")).ToList();
                // The RT's 7-character count at position 3 equals the number of those RWs.
                Assert.Equal(rws.Count, int.Parse(At(lines[rt], 3, 7)));
                for (int field = 0; field < 7; field++)
                    Assert.Equal(rws.Sum(l => long.Parse(At(l, 188 + 11 * field, 11))), long.Parse(At(lines[rt], 10 + 15 * field, 15)));
            }
            Assert.Equal("000000003", At(lines[12], 8, 9));
            // The creator's Federal_Wages total for company 111111111 is 1800.
            Assert.Equal(1800m, creator.Totals.Single(t => t.CompanyID == "111111111" && t.TypeOfTotal == TotalType.Federal_Wages).Value);
            Assert.Contains(" 188-198 Wages, Tips and Other Compensation: 00000150000", Encoding.ASCII.GetString(friendly));
        }

        [Fact]
        public void ValidateOnlyMakesNoFileAndNamesTheEmployeeWhoseSsnFailsTheSpec()
        {
            // With validateOnly set on the odd snapshot, no file is returned, and the short SSN is
            // the only error.
            Assert.Null(Lines(Shipped("US_W2_EFW2.xml"), snapshot.OddSnapshotID, true));
            EFPError error = creator.Errors.Single();
            Assert.Equal(new[] { "555555555", "Cy Lee", "SSN", "The SSN 5555 must have 9 digits." }, new[] { error.EmployeeID, error.FriendlyWho, error.DataColumn, error.Message });
        }

        [Fact]
        public void Ten99FileHasTheTransmitterItsPayerItsPayeesAndTheirCounts()
        {
            string[] lines = Lines(Shipped("US_1099MISC_FIRE.xml"));
            Assert.Empty(creator.Errors);
            Assert.All(lines, l => Assert.Equal(750, l.Length));
            // Record types by first character: T, A, two Bs, C, F.
            Assert.Equal("TABBCF", string.Concat(lines.Select(l => l[0])));
            Assert.Equal("T2026 11111111131A11", At(lines[0], 1, 20));
            // Eight characters at position 296 of the T record hold 2, matching the two B records.
            Assert.Equal("00000002", At(lines[0], 296, 8));
            Assert.Equal("A2026      111111111ALPH A 12345678", At(lines[1], 1, 45).TrimEnd());
            // From each B record it takes 4 characters at position 7, 9 at 12 and 12 at 55.
            Assert.Equal(new[] { "RENT333333333000000120000", "CONS444444444000000000000" }, lines.Skip(2).Take(2).Select(l => At(l, 7, 4) + At(l, 12, 9) + At(l, 55, 12)));
            Assert.Equal("000000090000", At(lines[3], 127, 12));
            Assert.Equal("C00000002", At(lines[4], 1, 9));
            Assert.Equal("000000000000120000", At(lines[4], 16, 18));
            Assert.Equal("000000000000090000", At(lines[4], 124, 18));
            Assert.Equal("F00000001", At(lines[5], 1, 9));
            // Positions 500 to 507 number the six records 1 to 6 in order.
            Assert.Equal(Enumerable.Range(1, 6).Select(n => n.ToString("00000000")), lines.Select(l => At(l, 500, 8)));
        }

        [Fact]
        public void SutaFileHasTheNJEmployerItsEmployeesAndTheirTotals()
        {
            string[] lines = Lines(Shipped("US-NJ_Unemployment_ICESA.xml"));
            Assert.Empty(creator.Errors);
            Assert.All(lines, l => Assert.Equal(275, l.Length));
            // Records A, E, two S, T and F: one employer and its two employees.
            Assert.Equal("AESSTF", string.Concat(lines.Select(l => l[0])));
            Assert.Equal("34NJ-1           06", At(lines[1], 166, 19));
            // The account number of an S record comes from the employer row the employee loop runs in.
            Assert.Equal(new[] { "123456789SMITH|00000000150000|NJ-1", "987654321JONES|00000000030000|NJ-1" },
                lines.Skip(2).Take(2).Select(l => At(l, 2, 9) + At(l, 11, 20).Trim() + "|" + At(l, 66, 14) + "|" + At(l, 146, 15).Trim()));
            // The T record counts the two S records, and its total at position 27 is the sum of
            // their amounts at 66: 150000 + 30000 = 180000.
            Assert.Equal("T0000002", At(lines[4], 1, 8));
            Assert.Equal("00000000180000", At(lines[4], 27, 14));
            Assert.Equal("F00000000020000000001", At(lines[5], 1, 21));
        }

        [Fact]
        public void MisspeltFunctionIsAParsingErrorAtItsLineAndNothingRuns()
        {
            // The misspelt loop method fails parsing, so the valid SetFileName call before it
            // never runs and no file is made.
            Assert.Null(Lines(Spec("<Call Value='cfg.SetFileName(x.txt)'/>\n<Loop Method='cfg.ForEachCompny()'/>")));
            EFPError error = creator.Errors.Single();
            Assert.Equal(EFPErrorType.ParsingError, error.ErrorType);
            Assert.Equal("Spec line 3, position 15: unknown function cfg.ForEachCompny", error.Message);
            // FileName keeps its default because nothing in the spec ran.
            Assert.Equal("file.txt", creator.FileName);
        }

        [Fact]
        public void ArgumentsBindByNameOrInOrderConvertFromTextAndTakeDefaults()
        {
            // Each field uses a different binding: quoted text, named arguments out of order, an
            // unquoted state code, an empty quoted string with both a positional and a named date,
            // and negative numbers.
            string[] lines = Lines(Spec(@"<Record Name='X' Length='40'>
  <Field Pos='1' Len='11' Value='cfg.FormatINSutaID(""123456"")'/>
  <Field Pos='12' Len='11' Value='cfg.FormatINSutaID(LocationNumber=042, value=123456A)'/>
  <Field Pos='23' Len='2' Type='Number' Value='cfg.GetStateFipsCode(NJ)'/>
  <Field Pos='25' Len='8' Type='Money' Value='cfg.TotalTaxLiabilityBetween(US-GA, Withholding, """", 2026-04-01, EndDate=2026-04-30)'/>
  <Field Pos='33' Len='1' Type='Flag' Value='cfg.AnyGreaterThan(-1, -5)'/>
</Record>"));
            Assert.Empty(creator.Errors);
            Assert.Equal("123456  000123456A 04234000500001       ", lines.Single());
        }

        [Fact]
        public void InnerLoopsFindVariablesThenTheRowsBelowAndIfRunsOnlyWhenItsConditionHolds()
        {
            // Greeting is a spec variable; cfg.Get finds it before it looks at the employee and
            // company rows.
            string[] lines = Lines(Spec(@"<Set Name='Greeting' Value='Hello'/>
<Loop Method='cfg.ForEachCompany()'>
  <Loop Method='cfg.ForEachFederalEmployee()'>
    <If Condition='cfg.AnyGreaterThan(1000, cfg.Get(FederalWages))'>
      <Record Name='X' Length='40'>
        <Field Pos='1' Len='10' Value='cfg.Get(CompanyName)'/>
        <Field Pos='11' Len='10' Value='cfg.Get(FirstName)' Apply='cfg.ValidateRegEx(@TAG@, ""^B"", ""@TAG@ is not B..."", Warning)'/>
        <Field Pos='21' Len='10' Value='cfg.Get(Greeting)'/>
        <Field Pos='31' Len='10' Value='cfg.Get(SSN)' Apply='cfg.StripCharacters(""0123"", @TAG@)'/>
      </Record>
    </If>
  </Loop>
</Loop>"));
            // Only one employee passes the If, giving one record; ValidateRegEx only warns, so the
            // record is still written.
            Assert.Equal("ALPHA CO  ANN       HELLO     456789    ", lines.Single());
            EFPError warning = creator.Errors.Single();
            // @TAG@ in the message is replaced with the field's value.
            Assert.Equal("Ann is not B...", warning.Message);
            Assert.Equal(EFPErrorSeverity.Warning, warning.Severity);
        }

        [Fact]
        public void SpecErrorsNameTheirLineAndPosition()
        {
            // Parsing goes on after each error, so all four are reported and no file is made.
            Assert.Null(Lines(Spec(@"<Call Value='cfg.GetStateFipsCode(State=NJ)'/>
<Call Value='cfg.SetFileName()'/>
<Call Value='cfg.GetRunningTotal(Federal_Wagez, Overall)'/>
<Record Name='X' Length='10'><Fields/></Record>")));
            // Split('(')[0] cuts off the parenthesised tail of each message before the comparison.
            Assert.Equal(new[] { "Spec line 2, position 14: cfg.GetStateFipsCode has no parameter State", "Spec line 3, position 14: cfg.SetFileName needs value",
                "Spec line 4, position 34: 'Federal_Wagez' is not a TotalType for Name", "Spec line 5, position 31: unknown element Fields" },
                creator.Errors.Select(e => e.Message.Split('(')[0].TrimEnd()));

            // A run that throws stops there, with the place of the call.
            Assert.Null(Lines(Spec(@"<Record Name='X' Length='11'>
  <Field Pos='1' Len='11' Value='cfg.FormatINSutaID(cfg.Get(NoSuchColumn))'/>
</Record>")));
            // A failure while running carries ErrorType Exception rather than ParsingError.
            Assert.Equal(EFPErrorType.Exception, creator.Errors.Single().ErrorType);
            Assert.StartsWith("Spec line 3, position 34: cfg.FormatINSutaID failed: ", creator.Errors.Single().Message);
        }

        [Fact]
        public void PaAct32LoopsLeaveTheExemptLocalsOutAndTheNYLoopSumsLocalsIntoTheStateRow()
        {
            // Two local combined PA Act 32 loops with different first arguments, then the NY loop,
            // all inside the company loop, run on the odd snapshot.
            string[] lines = Lines(Spec(@"<Loop Method='cfg.ForEachCompany()'>
  <Loop Method='cfg.ForEachLocalCombinedPaAct32Employee("""", """")'>
    <Record Name='PA' Length='14'>
      <Field Pos='1' Len='6' Value='cfg.Get(LocalCode)'/>
      <Field Pos='7' Len='8' Type='Money' Value='cfg.TotalLocalCombinedPaAct32Column(AnnualLocalWages, """", """")'/>
    </Record>
  </Loop>
  <Loop Method='cfg.ForEachLocalCombinedPaAct32Employee(005122, """")'>
    <Record Name='PA' Length='6'><Field Pos='1' Len='6' Value='cfg.Get(LocalCode)'/></Record>
  </Loop>
  <Loop Method='cfg.ForEachSpecialForNyUnemploymentWithholding()'>
    <Record Name='NY' Length='33'>
      <Field Pos='1' Len='9' Value='cfg.Get(EmployeeID)'/>
      <Field Pos='10' Len='8' Type='Money' Value='cfg.Get(AnnualStateWages)'/>
      <Field Pos='18' Len='8' Type='Money' Value='cfg.Get(AnnualLocalWages)'/>
      <Field Pos='26' Len='8' Type='Money' Value='cfg.Get(AnnualLocalTaxWithheld)'/>
    </Record>
  </Loop>
</Loop>"), snapshot.OddSnapshotID);
            // Only 880101 comes out of the unfiltered Act 32 loop, while 005122 appears only where
            // the second loop names it.
            Assert.Equal(new[] { "88010100003000", "005122", "123456789000200000002000000000200", "555555555000700000000000000000000" }, lines);
        }

        [Fact]
        public void GaBestCreditIsTheLargestAndLiabilitiesMergeWithPaymentsOnEveryPass()
        {
            // A loop over liability and payment history; it is inserted twice below to show that a
            // second pass gives the same rows.
            const string liabilities = @"<Loop Method='cfg.ForEachTaxLiabilityOrPaymentHistory("""", Withholding, """")'>
    <Record Name='L' Length='22'>
      <Field Pos='1' Len='6' Value='cfg.Get(Jurisdiction)'/>
      <Field Pos='7' Len='8' Type='Money' Value='cfg.Get(LiabilityAmount)'/>
      <Field Pos='15' Len='8' Type='Money' Value='cfg.Get(PaymentAmount)'/>
    </Record>
  </Loop>";
            string[] lines = Lines(Spec(@"<Loop Method='cfg.ForEachSubmitter()'>
  <Record Name='GA' Length='17'>
    <Field Pos='1' Len='9' Value='cfg.GaBestCreditCode(2)'/>
    <Field Pos='10' Len='8' Type='Money' Value='cfg.GaTotalBestCreditAmount(2)'/>
  </Record>
  " + liabilities + liabilities + @"
</Loop>"));
            Assert.Empty(creator.Errors);
            // GaBestCreditCode(2) and its amount fill the first record.
            Assert.Equal("JOBTAXCRD00005000", lines[0]);
            string[] merged = { "US-GA 0005000000050000", "US    0003000000000000", "US-NJ 0000800000000000" };
            // Rows are compared after sorting, so their order is not checked; each of the two
            // passes yields the three merged rows.
            Assert.Equal(merged.Concat(merged).OrderBy(l => l), lines.Skip(1).OrderBy(l => l));
        }
    }
}
