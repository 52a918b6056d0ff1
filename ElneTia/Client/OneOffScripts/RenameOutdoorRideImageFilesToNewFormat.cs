/*
 * One-off script that renames outdoor-ride PNG images in the workoutrecords container. For each
 * outsideride_*.png whose name has 36 letters, digits or hyphens after the prefix, that captured
 * text is reused, so outsideride_X.png moves to X_map_340x227.png in the same container. Names the
 * regex rejects are skipped.
 */
using System.Text.RegularExpressions;
using ElneTia.Client.Interfaces;
using ElneTia.Interfaces;

namespace ElneTia.Client.OneOffScripts
{
	public class RenameOutdoorRideImageFilesToNewFormat : IOneOffScript
	{
		private IFileStore _fileStore;
		public string OneOffScriptKey { get; } = "RenameOutdoorRideImageFilesToNewFormat";

		public void Run(IAccessor accessor)
		{
			_fileStore = accessor.Get<IFileStore>();
			
			var expression = new Regex(@"outsideride_([a-z0-9-]{36})\.png", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
			var ids = _fileStore.GetFiles("workoutrecords", "outsideride_*.png");
			foreach (var id in ids)
			{
				var match = expression.Match(id.Name);
				if (!match.Success) continue;
				var target = new FileId(id.Container, $"{match.Groups[1]}_map_340x227.png");
				Move(id,target);
			}
		}

		private void Move(IFileId source, IFileId destination)
		{
			_fileStore.Move(source, destination);
		}
	}
}
