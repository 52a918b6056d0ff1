/*
 * Strips HTML from text and returns the rest as a string.
 */
namespace ElneTia.Interfaces
{
  public interface ITextService
  {
    string StripHtml(string text);
  }
}
