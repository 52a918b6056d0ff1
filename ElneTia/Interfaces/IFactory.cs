/*
 * Makes new T values; because T is covariant, a factory of a derived type fits.
 */
namespace ElneTia.Interfaces
{
	public interface IFactory<out T>
	{
		T Create();
	}
}
