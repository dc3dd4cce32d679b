namespace SapHana.Metadata
{
	/// <summary>Registered on a script handle as "PAGEPROVIDER"; aaQ hands it the URL of the next page of results.</summary>
	internal interface PageProvider
	{
		void aaQ(string nextPageUrl);
	}
}
