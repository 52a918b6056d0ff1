/*
 * Holds a fixed list of five onboarding slides and tracks which one is selected, raising
 * property-change notifications so a bound view can update. SelectedIndex and CurrentItem are
 * stored separately, and setting one never changes the other, so whoever sets them must keep them
 * in step. Both setters return early when the value is unchanged, so no event fires for a repeated
 * assignment.
 */
using System.Collections.Generic;
using System.Linq;

namespace ElneTia.Client.Desktop.Models
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using ElneTia.Client.Desktop.ViewModels;

    public class FeatureSlidesModel : INotifyPropertyChanged
    {
		private int _selectedIndex;

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// The early return means assigning the current index again raises no event. No
				// range check is made, so -1 or a value past the end of Items is stored as given.
				if (value == _selectedIndex)
				{
					return;
				}

				_selectedIndex = value;
				OnPropertyChanged();
			}
		}

		private FeatureEducation _currentItem;

		public FeatureEducation CurrentItem
		{
			get { return _currentItem; }
			set
			{
				// This compares object identity, not content, so a different FeatureEducation
				// instance with identical fields still counts as a change and raises a
				// notification.
				if (ReferenceEquals(value, _currentItem))
				{
					return;
				}

				_currentItem = value;
				OnPropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name, for example "CurrentItem", when a
		/// setter calls this with no argument. The null-conditional skips the call when nothing has
		/// subscribed.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// The property is get-only, but the list itself can still be changed through IList. Each
		/// model instance builds its own list.
		/// </summary>
		public IList<FeatureEducation> Items { get; } = new List<FeatureEducation>
		{
			new FeatureEducation
			{
				// List order sets slide positions, so this slide is at index 0 and the last is at
				// index 4.
				Title = "Pair Your Devices",
				Description = "First off, you need to pair your power meter, speed/cadence sensor or heart rate monitor.",
				ImageUrl = "../Images/onboarding-devices.png",
				Points = new[]
				{
					"Plug in your ANT+ stick or BLE dongle and wake up your devices.",
					"Locate the device you’d like to pair under the Devices tab.",
					"Click the corresponding pair button.",
					"You’re all set! Make sure to pair all your favorite training devices.",
				}
			},
			new FeatureEducation
			{
				Title = "VirtualPower",
				Description = "Connect a speed sensor and a supported trainer for power-based training without a power meter. (If you’re using a power meter, you can move on to the next page).",
				ImageUrl = "../Images/onboarding-virtualpower.png",
				Points = new[]
				{
					 "Under the Devices tab, check the corresponding box to enable VirtualPower.",
					 "Select your trainer from the drop down menu.",
					 "Pair any speed sensor and enjoy the benefits of VirtualPower.",
				}
			},
			new FeatureEducation
			{
				Title = "FTP Test",
				Description = "Assess your fitness for personally scaled workouts and to track your fitness as you get stronger over time.",
				ImageUrl = "../Images/onboarding-ftp.png",
				Points = new[]
				{
				  "Choose either the 8-minute or 20-minute FTP test from the workout list.",
				  "Make sure you’re well-rested before the workout for the most accurate results.",
				  "Follow the instructions while you workout - you’ll need to go ALL OUT during the testing interval(s).",
				  "Once completed, workouts will automatically scale to your personal fitness level.",
				}
			},
			new FeatureEducation
			{
				Title = "Training Plans",
				Description = "Search over 80+ training plans to find one that suits your specific training needs.",
				ImageUrl = "../Images/onboarding-plans-2.png",
				Points = new[]
				{
				  "Select the Base, Build or Specialty phase depending on your training progress.",
				  "Browse training plans and when you find what you’re looking for, load the corresponding workout.",
				}
			},
			new FeatureEducation
			{
				Title = "Workout Explanation",
				Description = "You’re almost ready to start training. Here’s a quick look at what you’ll see during a workout and what it all means.",
				ImageUrl = "../Images/onboarding-ride.png",
				Points = new[]
				{
				  "Power is your current power output.",
				  "Target is the power output you’re striving to achieve.",
				  "Interval Time shows how much time you have left on your current interval.",
				}
			},
		};
	}
}
