using System.Threading.Tasks;
using ElneTia.Client.Domain;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    public interface IWorkoutFileService
    {
        /// <summary>
        /// Reads the lines.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <returns></returns>
        string[] ReadLines(Workout workout);

        /// <summary>
        /// Writes the specified workout.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        IFileId Write(Workout workout, string content);

        /// <summary>
        /// Asynchronous form of Write.
        /// </summary>
        Task<IFileId> WriteAsync(Workout workout, string content);

        /// <summary>
        /// Writes the image.
        /// </summary>
        /// <param name="workout">The workout.</param>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        IFileId WriteImage(Workout workout, byte[] content);

        /// <summary>
        /// Asynchronous form of WriteImage.
        /// </summary>
        Task<IFileId> WriteImageAsync(Workout workout, byte[] content);
    }
}
