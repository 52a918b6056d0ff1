using System;
using ElneTia.Client.Domain;

namespace ElneTia.Client.Interfaces
{
    public interface IUrlService
    {
        /// <summary>
        /// Link to the TrainingPeaks page.
        /// </summary>
        string TrainingPeaksLink { get; }

        /// <summary>
        /// Opens the specified URL in the browser.
        /// </summary>
        /// <param name="url">The URL.</param>
        void Open(string url);


        /// <summary>
        /// Opens the specified URL in the browser.
        /// </summary>
        /// <param name="uri">The URI.</param>
        void Open(Uri uri);

        /// <summary>
        /// Opens the account information page.
        /// </summary>
        void OpenAccountInformation();

        /// <summary>
        /// Opens the ant+ help page.
        /// </summary>
        void OpenAntPlusHelp();

        /// <summary>
        /// Opens the help page for ANT+ connections.
        /// </summary>
        void OpenAntPlusConnectivityHelp();

        /// <summary>
        /// Opens a help page about making Bluetooth connectivity work better.
        /// </summary>
        void OpenBluetoothConnectivityHelp();

        /// <summary>
        /// Opens the blog page.
        /// </summary>
        void OpenBlog();

        /// <summary>
        /// Opens the career information page.
        /// </summary>
        /// <param name="member">The member.</param>
        void OpenCareer(Member member = null);

        /// <summary>
        /// Opens the page to change the users payment method.
        /// </summary>
        void OpenChangePaymentMethodPage();

        /// <summary>
        /// Opens pages for device, disclaimer and electronic trainer help.
        /// </summary>
        void OpenDeviceHelp();

        void OpenDisclaimer();

        void OpenElectronicTrainerHelp();

        /// <summary>
        /// Opens the forgot password page.
        /// </summary>
        void OpenForgotPasswordPage();

        /// <summary>
        /// Opens the forgot username page.
        /// </summary>
        void OpenForgotUsernamePage();

        /// <summary>
        /// Opens the help center.
        /// </summary>
        void OpenHelpCenter();

        /// <summary>
        /// Opens my plan.
        /// </summary>
        /// <param name="member">The member.</param>
        void OpenMyPlan(Member member = null);
        /// <summary>
        /// Opens the member's plan history.
        /// </summary>
        void OpenPlanHistory(Member member);

        /// <summary>
        /// Each Open method opens its page in the browser.
        /// </summary>
        void OpenPlatformHelp();
        void OpenPodcastPage();
        void OpenPowerMatchHelp();
        void OpenPrivacyPolicy();
        void OpenRampTestFaq();
        void OpenRampTestInstructionalVideo();
        void OpenRefundPage();
        void OpenRefundPolicy();
        void OpenRenewPage();
        /// <summary>
        /// Opens the ride page for the record.
        /// </summary>
        void OpenRide(WorkoutRecord workoutRecord);

        /// <summary>
        /// Opens the signup page.
        /// </summary>
        void OpenSignupPage();

        /// <summary>
        /// Opens the annotation online.
        /// </summary>
        /// <param name="member"></param>
        /// <param name="annotation"></param>
        void OpenAnnotationOnline(Member member, Annotation annotation);


        /// <summary>
        /// Opens the support ticket page.
        /// </summary>
        void OpenSupportTicketPage();
        /// <summary>
        /// Opens the download for the ride file.
        /// </summary>
        void OpenRideFileDownload(WorkoutRecord workoutRecord);
        void OpenTeamsBrowser();
        void OpenTermsAndConditions();
        void OpenTrainingPeaks();
        void OpenTrainingQuestions();
        void OpenUsbExtension();
        void OpenVideoHelp();
        void OpenWebSite();
        void OpenWorkoutCreatorPage();
        /// <summary>
        /// Calendar pages for the member.
        /// </summary>
        void OpenCalendar(Member member);
        /// <summary>
        /// A null date leaves the date unset.
        /// </summary>
        void OpenCalendarAddEvent(Member member, DateTime? date = null);
        void OpenCalendarRecurrence(Member member, string id, int index);
        void OpenPlannedActivity(Member member, string activityId);
        /// <summary>
        /// A null planId opens the page with no plan picked.
        /// </summary>
        void OpenCalendarAddPlan(Member member, int? planId);
    }
}
