/*
 * Serial link settings: 115200 baud and read and write timeouts in milliseconds.
 */
namespace ElneTia.Devices.Windows.Bluegiga
{
  public static class SerialConfiguration
  {
    public const int BaudRate = 115200;
    public const int ReadTimeout = 1000;
    public const int WriteTimeout = 1000;
  }
}
