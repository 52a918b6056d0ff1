/*
 * Pushes a workout record's edited notes to the server. A null note is sent as an empty string.
 * The edit is logged on one tab-separated line with tabs and newlines escaped, and the same model
 * is returned after the PUT. Entity lifecycle handling is switched off.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Model;

namespace ElneTia.Client.Commands
{
    [DataContract]
    class NotesSyncCommand : IndividualSyncCommand<WorkoutRecord, string, NoteUpdateModel>
    {
        protected override async Task<NoteUpdateModel> PushAsync(NoteUpdateModel model)
        {
            if (model.Notes == null)
            {
                model.Notes = String.Empty;
            }

            LogWriter.WriteLine(
                string.Join("\t",
                    "Notes edited for " + model.WorkoutGuid,
                    model.Notes.Replace("\t", "[tab]").Replace("\n", "[nl]")));

            await ApiClientContext.Notes.PutAsync(model);
            return model;
        }

        protected override bool HandlesEntityLifecycle => false;
    }
}
