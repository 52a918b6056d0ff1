/*
 * Has one setup call and one call that shows a notification.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IExternalNotificationService
    {
        void Init();
        void ShowNotification();
    }
}
