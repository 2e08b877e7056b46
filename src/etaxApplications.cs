namespace etaxHelpUtility;

/// <summary>
/// The application a keyword index is built for. KeywordIndex names its output file after the
/// member, so Client writes Client_index.xml, the file the navigator page loads.
/// </summary>
public enum etaxApplications
{
	Client
}
