/*
 * Subscription view states; Loading is first and therefore the default value.
 */
namespace ElneTia.Client.Desktop.ViewModels {
    public enum SubscriptionViewModelState {
        Loading,
        Active,
        Canceling,
        Change,
        Free
    }
}
