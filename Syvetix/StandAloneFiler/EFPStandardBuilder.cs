/*
 * Builds an e-filing for self-submission and writes its outputs to a directory, either directly or
 * after the user edits the data in a modal editor form. Build reports progress through the
 * callback as steps out of four, clears the output directory, then writes the filing, build
 * result, files, errors, parameters and totals. EditAndBuild passes the editor's data provider on
 * to Build. ClaimResponsibility declines filings whose AtlasID is 5 or 12 and accepts all others.
 */
using System;
using Syvetix.EFP;
using System.IO;
using System.Windows.Forms;
using Syvetix.EFP.Editor;

namespace Syvetix.StandAloneFiler
{
    public class EFPStandardBuilder : IEFPBuilder
    {

        public Syvetix.EFP.EFPCore.BuildResult Build(AtlasEFiling eFiling, Syvetix.EFP.IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory)
        {
            // The build runs before the directory is cleared, so if it throws, the previous
            // outputs stay in place.
            Syvetix.EFP.EFPCore.BuildResult result = Syvetix.EFP.EFPCore.BuildForSelfSubmit(dataProvider,eFiling.SubmissionType,eFiling.AtlasID, eFiling.ReportingPeriodBeginDate, eFiling.ReportingPeriodEndDate, SourceWorkspaceType.MemoryStream);
            callback.Invoke(2, 4);

            //Deletes any files left in the output directory from the previous build
            foreach (string file in Directory.EnumerateFiles(outputDirectory))
            {
                // Each failed delete is ignored so that one undeletable file does not stop the
                // build.
                try { File.Delete(file); }catch{}
            }

            EFPBuilder.WriteAtlasEFilingXmlFile(eFiling, outputDirectory);
            EFPBuilder.WriteBuildResultXmlFile(result, outputDirectory);
            EFPBuilder.WriteFiles(result, outputDirectory);
            EFPBuilder.WriteErrorsFilesParametersAndTotalsFromNewBuild(result, outputDirectory);
            callback.Invoke(3, 4);

            callback.Invoke(4, 4);
            return result;
        }

        public Syvetix.EFP.EFPCore.BuildResult EditAndBuild(AtlasEFiling eFiling, Syvetix.EFP.IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory)
        {
            var editor = new PTSEditForm("Filing", eFiling.Jurisdiction, eFiling.Type, eFiling.AtlasID, dataProvider, eFiling.FriendlyDisplayName, eFiling.CrmMagMediaType, eFiling.CrmSubType);

            // Any result other than OK, including Cancel, throws instead of returning.
            if (editor.ShowDialog() == DialogResult.OK)
            {
                // Uses the editor's provider, which holds the edited data, rather than the
                // original one.
                return this.Build(eFiling, editor.DataProvider, callback, outputDirectory);
            }
            else
            {
                throw new Exception("Error occured in Advanced Mode Editor that returned an unknown DialogResult.");
            }
        }
        public bool ClaimResponsibility(AtlasEFiling eFiling)
        {
            if (eFiling.AtlasID == 5 || eFiling.AtlasID == 12)
            {
                return false;
            }
            return true;
        }

    }
}
