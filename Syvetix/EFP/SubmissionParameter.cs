namespace Syvetix.EFP
{
    /// <summary>
    /// Defines a EFP web service parameter, used by the creator and submitter.
    /// </summary>
    public class SubmissionParameter
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="encryptionKeyType"></param>
        public SubmissionParameter(string name, object value, string encryptionKeyType)
        {
            // The values are stored exactly as passed, and none of them, including the value, is
            // checked for null.
            Name = name;
            Value = value;
            EncryptionKeyType = encryptionKeyType;

        }

        /// <summary>
        /// Parameter name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Parameter value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// An key to determine how to encrypt the parameter.  
        /// </summary>
        public string EncryptionKeyType { get; set; }

        /// <summary>
        /// The encryption key type is left out of this text, and Value is shown as it formats
        /// itself.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name: {0} - Value: {1}", Name, Value);
        }
    }
}
