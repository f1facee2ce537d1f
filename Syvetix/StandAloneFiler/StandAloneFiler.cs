namespace Syvetix.StandAloneFiler
{
	/// <summary>
	/// The stand-alone filer, which files a return from a MagDataSet XML. The JALRARA filing wizard
	/// hands it to its factory; the filing joins with the submitters.
	/// </summary>
	public class StandAloneFiler
	{
		public StandAloneFiler()
		{
		}
	}
}
