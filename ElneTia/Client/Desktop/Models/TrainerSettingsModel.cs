/*
 * Presents one TrainerSettings record for editing. The constructor and Refresh copy its mode,
 * offset and power match into change-notifying properties, and ids read straight from Settings.
 * Setting these properties does not write back to Settings.
 */
using System;
using ReactiveUI;
using ElneTia.Client.Domain;
using ElneTia.Client.Extensions;
using ElneTia.Devices.Client.Interfaces.Devices;

using ElneTia.Devices.Client.Interfaces.Enum;

namespace ElneTia.Client.Desktop.Models
{
    public class TrainerSettingsModel : ReactiveObject
    {
        private ITrainerMode _mode;
        private PowerMatch _powerMatch;
        private int _offset;

        public TrainerSettingsModel(TrainerSettings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));

            Settings = settings;
            // Fills the properties with stored values instead of defaults.
            Refresh();
        }

        public TrainerSettings Settings { get; }

        public int Id => Settings.Id;

        public int DeviceId => Settings.DeviceId;

        public int MemberId => Settings.MemberId;

        public ITrainerMode Mode
        {
            get => _mode;
            set => this.RaiseAndSetIfChanged(ref _mode, value);
        }

        public PowerMatch PowerMatch
        {
            get => _powerMatch;
            set => this.RaiseAndSetIfChanged(ref _powerMatch, value);
        }

        public int Offset
        {
            get => _offset;
            set => this.RaiseAndSetIfChanged(ref _offset, value);
        }

        /// <summary>
        /// Overwrites any unsaved edits in the three properties with the values currently held by
        /// Settings.
        /// </summary>
        public void Refresh()
        {
            // Mode is derived through GetMode rather than read from a stored property.
            Mode = Settings.GetMode();
            Offset = Settings.Offset;
            PowerMatch = Settings.PowerMatch;
        }
    }
}
