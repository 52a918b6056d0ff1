/*
 * Marks a member for an app review request and later requests it.
 */
namespace ElneTia.Client.Interfaces
{
    public interface IAppReviewRequester
    {
        void Init();
        void RequestReviewIfMarked(int memberId);
        void SetShouldRequestReview(int memberId);
    }
}
