namespace HelpStandardizationBrick
{
  /// <summary>
  /// Struct for help index or help ID
  /// </summary>
  internal struct HelpItem
  {
    /// <summary>
    /// The help identifier. IndexName or HelpID
    /// </summary>
    internal string HelpId { get; set; }

    /// <summary>
    /// The web address of the help topic as its fully qualified web Uri
    /// </summary>
    internal string TopicWebAddress { get; set; }
  }
}
