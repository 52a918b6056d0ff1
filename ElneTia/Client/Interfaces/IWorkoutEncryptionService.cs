using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.Client.Interfaces
{
    /// <summary>
    ///     Provides Decryption and Encryption for the workout files
    /// </summary>
    public interface IWorkoutEncryptionService
    {
        /// <summary>
        ///     Decrypts the file with the given file context.
        /// </summary>
        /// <param name="workoutFileContext"></param>
        /// <returns></returns>
        /// <exception cref="DecryptionStreamException">Thrown when a file stream could not be opened.</exception>
        /// <exception cref="FileDecryptionException">Thrown when decrypting the file fails for an unknown reason.</exception>
        /// <exception cref="FileMissingException">Thrown when the file does not exist.</exception>
        byte[] Decrypt(IFileContext workoutFileContext, string workoutInfoForLogs);

        /// <summary>
        /// Writes the content encrypted to the file with this id.
        /// </summary>
        void Encrypt(IFileId fileId, byte[] content);
        /// <summary>
        /// Same as above, addressed by file context.
        /// </summary>
        void Encrypt(IFileContext context, byte[] content);

        /// <summary>
        /// Asynchronous form of Encrypt by file id.
        /// </summary>
        Task EncryptAsync(IFileId fileId, byte[] content);

        /// <summary>
        /// Encrypts all files, in the event that the master key has changed.
        /// it shouldn't be needed. If the should but we don't call this, decryption will fail
        /// </summary>
        void EncryptAllFiles();

        /// <summary>
        /// Encrypts all files, in the event that the master key has changed.
        /// it shouldn't be needed. If the should but we don't call this, decryption will fail
        /// </summary>
        Task EncryptAllFilesAsync();
    }
}
