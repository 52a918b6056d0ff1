/*
 * Supplies the base URL string for web views.
 */
namespace ElneTia.Interfaces
{
	public interface IWebViewBaseUrl
	{
		string Get();
	}
}
