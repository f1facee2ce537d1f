using System;

namespace WebAutomater
{
    /// <summary>
    /// The page reached is not the one expected.
    /// </summary>
    public class UnexpectedPageException : Exception
    {
        public UnexpectedPageException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The page reached lacks a value it should hold.
    /// </summary>
    public class PageFormatException : Exception
    {
        public PageFormatException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The site gave no ID for what was sent.
    /// </summary>
    public class NoIDException : Exception
    {
        public NoIDException(string message) : base(message)
        {
        }
    }
}
