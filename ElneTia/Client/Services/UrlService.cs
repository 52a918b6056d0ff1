/*
 * Builds web addresses for the site's pages and help articles, tags them with tracking query
 * parameters, and passes them to an Open(string) that each subclass supplies. Most public Open*
 * methods give CreateUri a fixed address and a label; CreateUri runs AppendUtmParameters, where
 * the subclass's IsMobile and UtmMedium choose the tracking values. Account pages go through
 * OpenRestrictedUri, which wraps the page in a login address carrying the current member's
 * username, or opens nothing when no member is signed in. Member-specific calendar methods fall
 * back to the general career page when the member or username is missing.
 */
using System;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Utilities;
using Member = ElneTia.Client.Domain.Member;

namespace ElneTia.Client.Services
{
	public abstract class UrlService: IUrlService
	{
		private readonly IMemberService _memberService;

		/// <summary>
		/// A null member service throws here, so CreateRestrictedUri can read CurrentMember without
		/// checking the service.
		/// </summary>
		protected UrlService(IMemberService memberService)
		{
			_memberService = memberService ?? throw new ArgumentNullException(nameof(memberService));
		}

		public abstract void Open(string url);

		/// <summary>
		/// Converting to AbsoluteUri funnels every open through the subclass's string overload, and
		/// a null uri throws here instead of reaching it.
		/// </summary>
		public void Open(Uri uri)
		{
			if (uri == null)
				throw new ArgumentNullException(nameof(uri));

			Open(uri.AbsoluteUri);
		}

		public void OpenAccountInformation()
		{
			OpenRestrictedUri("/profile/account-information", "Account Information");
		}

		public void OpenAntPlusHelp()
		{
			Open(CreateUri("http://support.ridecoach.example/hc/en-us/articles/206007776", "Ant+ Help"));
		}

		public void OpenAntPlusConnectivityHelp()
		{
			// The fragment picks the page section: on mobile it is the lowercased UtmMedium plus
			// "-section", otherwise "desktop-section". UriBuilder keeps the fragment after the
			// query that CreateUri sets.
			Open(CreateUri("http://support.ridecoach.example/hc/en-us/articles/201618914-ANT-Connectivity#" + (IsMobile ? UtmMedium.ToLower() : "desktop") + "-section", "Ant+ Device Help"));
		}

		public void OpenBluetoothConnectivityHelp()
		{
			Open(CreateUri("https://support.ridecoach.example/hc/en-us/articles/201377504-Bluetooth-Smart-Connectivity", "Bluetooth Help"));
		}

		public void OpenBlog()
		{
			Open(CreateUri("http://blog.ridecoach.example", "Blog"));
		}

		/// <summary>
		/// A null member or a blank username opens the general career page; otherwise the username
		/// becomes a path segment, so "ann" gives .../career/ann.
		/// </summary>
		public void OpenCareer(Member member = null)
		{
			const string url = @"https://www.ridecoach.example/career";

			var username = member?.Username;

			Open(CreateUri(string.IsNullOrWhiteSpace(username) ? url : url + "/" + username, "Career"));
		}

		public void OpenCalendar(Member member = null)
		{
			// Only a null member or null username takes the fallback to the career page.
			if (member?.Username == null)
			{
				OpenCareer();
				return;
			}

			Open(CreateUri(@"https://www.ridecoach.example/career/" + member.Username + "/calendar", "Calendar"));
		}

		public void OpenChangePaymentMethodPage()
		{
			OpenRestrictedUri("/change-payment-method", "Change Payment Method");
		}

		public void OpenDeviceHelp()
		{
			Open(CreateUri(@"http://support.ridecoach.example/hc/en-us/sections/200282894-Connecting-Devices-and-Sensors", "Device Help"));
		}

		public void OpenDisclaimer()
		{
			Open(CreateUri(@"https://www.ridecoach.example/disclaimer", "Disclaimer"));
		}

		public void OpenElectronicTrainerHelp()
		{
			Open(CreateUri(@"http://support.ridecoach.example/hc/en-us/articles/201371770-Electronic-Trainers-Explained", "Trainer Modes"));
		}

		public void OpenForgotPasswordPage()
		{
			Open(CreateUri(@"https://www.ridecoach.example/reset-password", "Forgot Password"));
		}

		public void OpenForgotUsernamePage()
		{
			Open(CreateUri(@"https://www.ridecoach.example/forgot-username", "Forgot Username"));
		}

		public void OpenHelpCenter()
		{
			Open(CreateUri(@"http://support.ridecoach.example", "Support"));
		}

		/// <summary>
		/// Builds the same address as OpenCareer and differs only in the utm_content label "My
		/// Plan".
		/// </summary>
		public void OpenMyPlan(Member member = null)
		{
			const string url = @"https://www.ridecoach.example/career";

			var username = member?.Username;

			Open(CreateUri(string.IsNullOrWhiteSpace(username) ? url : url + "/" + username, "My Plan"));
		}

		public void OpenPlanHistory(Member member)
		{
			// Unlike the calendar methods, a null member throws instead of falling back to the
			// career page.
			if (member == null)
				throw new ArgumentNullException(nameof(member));

			Open(CreateUri(@"https://www.ridecoach.example/career/" + member.Username + "/plans", "Plan History"));
		}

		/// <summary>
		/// Virtual so a subclass can open a platform-specific article; by default it opens the help
		/// center.
		/// </summary>
		public virtual void OpenPlatformHelp()
		{
			OpenHelpCenter();
		}

		public void OpenPodcastPage()
		{
			Open(CreateUri(@"https://www.ridecoach.example/podcast", "Podcast"));
		}

		public void OpenPowerMatchHelp()
		{
			Open(CreateUri(@"http://support.ridecoach.example/hc/en-us/articles/204631294-PowerMatch-Using-Power-Meters-with-Electronic-Trainers", "PowerMatch Help"));
		}

		public void OpenPrivacyPolicy()
		{
			Open(CreateUri(@"https://www.ridecoach.example/privacy-policy", "Privacy Policy"));
		}

		public void OpenRampTestFaq()
		{
			Open(CreateUri(@"https://support.ridecoach.example/hc/en-us/articles/360006903031-Ramp-Test-FAQ", "Ramp Test FAQ"));
		}

		public void OpenRampTestInstructionalVideo()
		{
			Open(CreateUri(@"https://www.ridecoach.example/redirect/ramp-test-video", "Ramp Test instructional video"));
		}

		public void OpenRefundPage()
		{
			OpenRestrictedUri("/refund-subscription", "Refund");
		}

		public void OpenRefundPolicy()
		{
			Open(CreateUri(@"https://www.ridecoach.example/refund-policy", "Refund Policy"));
		}

		public void OpenRenewPage()
		{
			Open(CreateUri(@"https://www.ridecoach.example/renew-subscription", "Renew"));
		}

		public void OpenRide(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			// The record's Id goes into the id query parameter, and AppendUtmParameters adds its
			// keys to this existing query.
			Open(CreateUri("https://www.ridecoach.example/share?id=" + workoutRecord.Id, "Career Ride"));
		}

		public void OpenSignupPage()
		{
			Open(CreateUri(@"https://www.ridecoach.example/sign-up", "Sign Up"));
		}

		public void OpenSupportTicketPage()
		{
			Open(CreateUri(@"http://support.ridecoach.example/hc/en-us/requests/new", "Submit a Request"));
		}

		public void OpenTeamsBrowser()
		{
			Open(CreateUri(@"https://www.ridecoach.example/teams/browse", "Teams"));
		}

		public void OpenTermsAndConditions()
		{
			Open(CreateUri(@"https://www.ridecoach.example/terms-and-conditions", "Terms and Conditions"));
		}

		public void OpenRideFileDownload(WorkoutRecord workoutRecord)
		{
			if (workoutRecord == null)
				throw new ArgumentNullException(nameof(workoutRecord));

			Open(CreateUri("https://www.ridecoach.example/downloadfit?guid=" + workoutRecord.Id, "FIT Download"));
		}

		/// <summary>
		/// Opened as a plain string in OpenTrainingPeaks, so it bypasses CreateUri and carries no
		/// tracking parameters.
		/// </summary>
		public string TrainingPeaksLink => "http://www.trainingpeaks.com";

		public void OpenTrainingPeaks()
		{
			Open(TrainingPeaksLink);
		}

		public void OpenTrainingQuestions()
		{
			Open(CreateUri(@"https://support.ridecoach.example/hc/en-us/categories/200097620-Training-Questions", "Training Plans FAQs"));
		}

		public void OpenUsbExtension()
		{
			Open(CreateUri(@"https://www.ridecoach.example/usb-extension", "USB Extension"));
		}

		public void OpenVideoHelp()
		{
			Open(CreateUri(@"http://support.ridecoach.example/hc/en-us/articles/201883654-Using-Videos", "Video Help"));
		}

		public void OpenWebSite()
		{
			Open(CreateUri(@"https://www.ridecoach.example", "Website"));
		}

		public void OpenWorkoutCreatorPage()
		{
			Open(CreateUri(@"http://support.ridecoach.example/hc/en-us/articles/201377834", "Workout Creator"));
		}

		public void OpenCalendarAddEvent(Member member, DateTime? date = null)
		{
			if (member?.Username == null)
			{
				OpenCareer();
				return;
			}

			var url = $@"https://www.ridecoach.example/career/" + member.Username + "/calendar/add-event";

			// When a date is given, it is appended as ?date= followed by the year, month and day
			// in yyyy-MM-dd form.
			if (date != null)
				url = $"{url}?date={date:yyyy-MM-dd}";

			Open(CreateUri(url, "Calendar Add Event"));
		}

		public void OpenAnnotationOnline(Member member, Annotation annotation)
		{
			if (member?.Username == null)
			{
				OpenCareer();
				return;
			}

			Open(CreateUri(@"https://www.ridecoach.example/career/" + member.Username + "/calendar?annotationid=" + annotation.Id, "Edit Annotation"));
		}

		public void OpenPlannedActivity(Member member, string activityId)
		{
			if (member?.Username == null)
			{
				OpenCareer();
				return;
			}

			Open(CreateUri(@"https://www.ridecoach.example/career/" + member.Username + "/calendar?activityid=" + activityId, "Edit PlannedActivity"));
		}

		public void OpenCalendarAddPlan(Member member, int? planId)
		{
			// The plan link needs both a username and a plan id; if either is missing, the career
			// page opens instead.
			if (member?.Username == null || planId == null)
			{
				OpenCareer();
				return;
			}

			Open(CreateUri($"https://www.ridecoach.example/career/{member.Username}/calendar?planid={planId.Value}", "Calendar Add Plan"));
		}

		public void OpenCalendarRecurrence(Member member, string id, int index)
		{
			if (member?.Username == null)
			{
				OpenCareer();
				return;
			}

			Open(CreateUri($"https://www.ridecoach.example/career/{member.Username}/calendar?recurrenceid={id}&index={index}", "Edit Calendar Recurrence"));
		}

		/// <summary>
		/// False unless a subclass overrides it; it selects utm_source and the help-article
		/// fragment in OpenAntPlusConnectivityHelp.
		/// </summary>
		protected virtual bool IsMobile => false;

		/// <summary>
		/// Throws on a null builder or a blank content label. It adds the three utm keys to the
		/// builder's existing query, overwriting any keys with the same names, and returns the same
		/// builder so callers can read .Uri.
		/// </summary>
		protected UriBuilder AppendUtmParameters(UriBuilder builder, string content)
		{
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			if (string.IsNullOrWhiteSpace(content))
				throw new ArgumentNullException(nameof(content));

			// The existing query is read first so parameters already in the address are kept
			// beside the utm keys.
			var query = HttpUtility.ParseQueryString(builder.Query);
			query["utm_source"] = IsMobile ? "Mobile App" : "Desktop App";
			query["utm_medium"] = UtmMedium;
			query["utm_content"] = content;

			builder.Query = query.ToString();

			return builder;
		}

		/// <summary>
		/// Whitespace-only arguments also throw ArgumentNullException.
		/// </summary>
		protected Uri CreateUri(string url, string content)
		{
			if (string.IsNullOrWhiteSpace(url))
				throw new ArgumentNullException(nameof(url));

			if (string.IsNullOrWhiteSpace(content))
				throw new ArgumentNullException(nameof(content));

			return AppendUtmParameters(new UriBuilder(url), content).Uri;
		}

		protected Uri CreateRestrictedUri(string path, string content)
		{
			if (string.IsNullOrWhiteSpace(path))
				throw new ArgumentNullException(nameof(path));

			if (string.IsNullOrWhiteSpace(content))
				throw new ArgumentNullException(nameof(content));

			// With no signed-in member this returns null, and OpenRestrictedUri then opens
			// nothing.
			var member = _memberService.CurrentMember;
			if (member == null)
				return null;

			// The login query is parsed and extended, so account=true stays next to username and
			// returnurl.
			var builder = new UriBuilder(@"https://www.ridecoach.example/login?account=true");

			var query = HttpUtility.ParseQueryString(builder.Query);
			query["username"] = member.Username;
			// The return page is built on a UriBuilder with no host, and only PathAndQuery is
			// kept. The login page therefore gets a site-relative address such as
			// "/refund-subscription?utm_source=...".
			query["returnurl"] = AppendUtmParameters(new UriBuilder { Path = path }, content).Uri.PathAndQuery;

			builder.Query = query.ToString();

			return builder.Uri;
		}

		/// <summary>
		/// Supplies utm_medium for every tagged link; on mobile, its lowercased form also names the
		/// section anchor in the ANT+ connectivity article.
		/// </summary>
		protected abstract string UtmMedium { get; }

		/// <summary>
		/// Skips Open when CreateRestrictedUri returns null because no member is signed in.
		/// </summary>
		private void OpenRestrictedUri(string path, string content)
		{
			var uri = CreateRestrictedUri(path, content);
			if (uri != null)
				Open(uri);
		}
	}
}
