/*
 * Converts string data to objects and, in the typed form, objects back to strings.
 */
namespace ElneTia.Interfaces
{
	public interface IFilePersistor
	{
		object Read(string data);
	}

	public interface IFilePersistor<T> : IFilePersistor
	{
		T Read(string data);
		string Write(T entity);
	}
}
