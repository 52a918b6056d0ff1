/*
 * Transfers only a workout's notes. A NoteUpdateModel is matched to a WorkoutRecord by its string
 * WorkoutGuid, and just the Id and Notes values are mapped between them.
 */
using System.Linq;
using System.Linq.Expressions;
using ElneTia.Adapter;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;
using ElneTia.Lookup;
using ElneTia.Model;

namespace ElneTia.Client.Api.Adapters.V1
{
  public class NotesAdapter : EntityModelAdapter<NotesAdapter, WorkoutRecord, string, WorkoutRecordNotesLookup, NoteUpdateModel>
  {
    static NotesAdapter()
    {
      Map(d => d.Id, m => m.WorkoutGuid);
      Map(d => d.Notes, m => m.Notes);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ElneTia.Client.Api.Adapters.V1.NotesAdapter"/> class.
    /// </summary>
    /// <param name="lookupLeft">Lookup left.</param>
    /// <param name="lookupRight">Lookup right.</param>
    public NotesAdapter(WorkoutRecordNotesLookup lookupLeft, BasicLookup<WorkoutRecord, NoteUpdateModel> lookupRight)
      : base(lookupLeft, lookupRight)
    {
    }
  }

  public class WorkoutRecordNotesLookup : ModelEntityLookup<NoteUpdateModel, WorkoutRecord, string>
  {
    public WorkoutRecordNotesLookup(EntityFactory<WorkoutRecord> factory, IAccessor accessor)
      : base(factory, accessor)
    {
      // The entity key is the GUID string carried by the model, which matches the
      // WorkoutGuid-to-Id mapping in the adapter.
      RegisterGetEntityId(m => m.WorkoutGuid);
    }
  }
}
