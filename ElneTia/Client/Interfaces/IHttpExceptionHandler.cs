/*
 * Returns whether it dealt with a failed request's exception.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IHttpExceptionHandler
    {
        bool Handle(HttpException exception, string requestUrl);
    }
}
