/*
 * Data for one help book, readable publicly but set only inside this assembly.
 */
namespace MELSALIO.Help
{
	public class HelpBook
	{
		public string Language { get; internal set; }
		public string HelpBookHierarchyPath { get; internal set;}
		public string HelpBookInternalName { get; internal set; }
		public string HelpBookDisplayName { get; internal set; }
	}
}
