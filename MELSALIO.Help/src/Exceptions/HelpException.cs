using System;

namespace MELSALIO.Help.Exceptions
{
	/// <summary>
	/// Exception class for MELSALIO.Help exceptions.
	/// </summary>
    public class HelpException : Exception
    {}

	/// <summary>
	/// Exception for information when the content in metadata is no proper offline content.
	/// May be wrong structure or wrong filenames.
	/// </summary>
    public class InvalidOfflineContentHelpException : HelpException
    {}
}
