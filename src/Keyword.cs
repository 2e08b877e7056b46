using System.Collections;

namespace etaxHelpUtility;

/// <summary>
/// One keyword of the index: the entries filed under it (link to topic title) and the keywords
/// nested under it with '>'.
/// </summary>
internal class Keyword
{
	public SortedList keywords;
	public SortedList entries;
}
