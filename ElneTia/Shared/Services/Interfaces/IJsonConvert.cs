/*
 * Abstracts JSON conversion of objects to strings and back to typed values.
 */
namespace ElneTia.Shared.Services.Interfaces
{
	public interface IJsonConvert
	{
		string SerializeObject(object value);

		T DeserializeObject<T>(string value);
	}
}
