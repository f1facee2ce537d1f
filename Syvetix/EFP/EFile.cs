namespace Syvetix.EFP
{
    public class EFile
    {
        public EFile()
        {
            // The parameterless constructor sets the file type to "EFile", and the other
            // constructor lets the caller supply "Pdf" or another type.
            FileType = "EFile";
        }

        /// <summary>
        /// constructor to allow the file type - Pdf or EFile
        /// </summary>
        /// <param name="fileType"></param>
        public EFile(string fileType)
        {
            // The value is stored exactly as given, with no check against known file types.
            FileType = fileType;
        }

		public string FileType { get; set; }
		
        public int SpecID { get; set; }
        public string FileName { get; set; }
        public byte[] FileBytes { get; set; }
        public bool IsPrimary { get; set; }

        public string SubType { get; set; }
    }
}
