/*
 * Holds the network name and prints it as "-Network name".
 */
namespace ElneTia.Devices.Commands
{
	public class SetAntNetworkArgs
	{
		public virtual string Network { get; set; }
		
		public override string ToString()
		{
			return $"-Network {Network}";
		}
	}
}
