using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Syvetix.EFP
{
    /// <summary>
    /// Writes a build into its output folder: the filing (AtlasEFilingFile), the build result (BuildResultFile), each
    /// e-file under its FileName, the errors and warnings (MessagesFile, HTML), the e-parameters (ParametersFile) and
    /// the totals (TotalsFile, HTML).
    /// </summary>
    public static class EFPBuilder
    {
        public const string AtlasEFilingFile = "AtlasEFiling.xml", BuildResultFile = "BuildResult.xml", MessagesFile = "Messages.html",
            ParametersFile = "Parameters.txt", TotalsFile = "Totals.html";

        public static void WriteAtlasEFilingXmlFile(AtlasEFiling eFiling, string outputDirectory)
        {
            Serialize(eFiling, Path.Combine(outputDirectory, AtlasEFilingFile));
        }

        public static void WriteBuildResultXmlFile(EFPCore.BuildResult result, string outputDirectory)
        {
            Serialize(result, Path.Combine(outputDirectory, BuildResultFile));
        }

        public static void WriteFiles(EFPCore.BuildResult result, string outputDirectory)
        {
            foreach (EFile file in result.Files)
                File.WriteAllBytes(Path.Combine(outputDirectory, file.FileName), file.FileBytes);
        }

        public static void WriteErrorsFilesParametersAndTotalsFromNewBuild(EFPCore.BuildResult result, string outputDirectory)
        {
            WriteHtml(Path.Combine(outputDirectory, MessagesFile), "Messages", new[] { "Severity", "Company", "Who", "Message" },
                result.Errors.Select(e => new[] { e.Severity.ToString(), e.CompanyID, e.FriendlyWho, e.Message }));
            File.WriteAllLines(Path.Combine(outputDirectory, ParametersFile), result.Parameters.Select(p => p.ToString()));
            WriteHtml(Path.Combine(outputDirectory, TotalsFile), "Totals", new[] { "Company", "Total", "Value" },
                result.Totals.Select(t => new[] { t.CompanyID, t.TotalName, t.FormattedString }));
        }

        static void Serialize(object value, string path)
        {
            using (var stream = File.Create(path))
                new XmlSerializer(value.GetType()).Serialize(stream, value);
        }

        static void WriteHtml(string path, string title, string[] headings, IEnumerable<string[]> rows)
        {
            File.WriteAllText(path, new XElement("html", new XElement("head", new XElement("title", title)), new XElement("body", new XElement("h1", title),
                new XElement("table", new XAttribute("border", 1), new XElement("tr", headings.Select(h => new XElement("th", h))),
                    rows.Select(r => new XElement("tr", r.Select(c => new XElement("td", c))))))).ToString());
        }
    }
}
