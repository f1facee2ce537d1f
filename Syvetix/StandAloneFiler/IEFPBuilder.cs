using Syvetix.EFP;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// Builds a filing into an output folder; the stand-alone filer takes the builder that claims the filing.
    /// </summary>
    public interface IEFPBuilder
    {
        EFPCore.BuildResult Build(AtlasEFiling eFiling, IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory);

        /// <summary>Build after the user has edited the filing's data (advanced mode).</summary>
        EFPCore.BuildResult EditAndBuild(AtlasEFiling eFiling, IDataProvider dataProvider, FilingInfoDelegate callback, string outputDirectory);

        bool ClaimResponsibility(AtlasEFiling eFiling);
    }

    /// <summary>The progress of a build: step of steps done.</summary>
    public delegate void FilingInfoDelegate(int step, int of);
}
