/*
 * Reads and writes workout files, marking encrypted files with a fixed preamble placed in front of
 * the ciphertext. Decrypt treats a file without the preamble as plaintext and returns it
 * unchanged. A file with the preamble that fails to decrypt is recovered by trimming trailing
 * bytes until decryption succeeds, and is then rewritten re-encrypted. Every write goes through
 * the private Encrypt, which adds the preamble. EncryptAllFiles converts the unencrypted .txt
 * workouts in bulk, and files that already start with the preamble are left as they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ElneTia.Client.Exceptions;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Enum;

namespace ElneTia.Client.Services
{
    public class WorkoutEncryptionService : IWorkoutEncryptionService
    {
        private readonly ICryptographyService _cryptographyService;
        private readonly IFileStore _fileStore;

        /// <summary>
        /// Tells Decrypt whether the recovered content must be written back to repair the file.
        /// </summary>
        private enum DecryptionResult
        {
            Successful = 0,
            SuccessfulButFileIsCorrupted = 1
        }

        /// <summary>
        /// Marker that separates encrypted files from plaintext ones; it is checked on read and
        /// prepended on every encrypted write.
        /// </summary>
        private static readonly byte[] Preamble = Encoding.UTF8.GetBytes("++++");

        public WorkoutEncryptionService(ICryptographyService cryptographyService, IFileStore fileStore)
        {
            if (cryptographyService == null)
                throw new ArgumentNullException(nameof(cryptographyService));
            if (fileStore == null)
                throw new ArgumentNullException(nameof(fileStore));
            _cryptographyService = cryptographyService;
            _fileStore = fileStore;
        }

        /// <summary>
        /// The read stream is closed by the using block before any repair write, so the file is not
        /// open for reading when it is rewritten.
        /// </summary>
        public byte[] Decrypt(IFileContext workoutFileContext, string workoutInfoForLogs)
        {
            byte[] decryptedBytes;
            DecryptionResult decryptionResult;

            using (var inputStream = workoutFileContext.ReadStream())
            {
                (decryptedBytes, decryptionResult) = DecryptInternal(inputStream, workoutInfoForLogs);
            }

            // Re-encrypting the recovered plaintext produces a well-formed file, so later reads
            // take the normal path.
            if (decryptionResult == DecryptionResult.SuccessfulButFileIsCorrupted)
            {
                TrackingLastFileLogger.Log($"Repairing corrupted workout file {workoutInfoForLogs}", GetType().Name);
                workoutFileContext.Write(Encrypt(decryptedBytes));
                TrackingLastFileLogger.Log($"Repaired corrupted workout file {workoutInfoForLogs}", GetType().Name);
            }

            return decryptedBytes;
        }

        private Tuple<byte[], DecryptionResult> DecryptInternal(Stream stream, string workoutInfo)
        {
            // A file shorter than the preamble, or with different leading bytes, cannot match and
            // falls through to the plaintext path.
            if (Preamble.SequenceEqual(stream.Read(Preamble.Length)))
                try
                {
                    return Tuple.Create(_cryptographyService.Decrypt(stream), DecryptionResult.Successful);
                }
                catch (ContentNotDecryptableException exception)
                {
                    // The workaround has to seek back past the preamble, so on a non-seekable
                    // stream the original exception is rethrown.
                    if (!stream.CanSeek)
                        throw;
                    if (TryDecryptionWorkaround(stream, out var decryptedBytes, workoutInfo))
                        return Tuple.Create(decryptedBytes, DecryptionResult.SuccessfulButFileIsCorrupted);
                    throw new DecryptCorruptedWorkoutFileFailedException(workoutInfo, exception);
                }

            // No preamble means plaintext: the stream is rewound so the bytes already checked are
            // included, and the result counts as Successful, so no rewrite happens.
            stream.Seek(0, SeekOrigin.Begin);
            return Tuple.Create(stream.ReadAllBytes(), DecryptionResult.Successful);
        }

        /// <summary>
        /// Copies the ciphertext after the preamble into memory, then removes one trailing byte at
        /// a time and retries decryption. It stops after 500 tries or at one byte. For example,
        /// 1000 bytes of ciphertext are tried at lengths 999 down to 500; the full length is not
        /// retried because it has already failed.
        /// </summary>
        private bool TryDecryptionWorkaround(Stream stream, out byte[] decryptedBytes, string workoutInfo)
        {
            TrackingLastFileLogger.Log($"Workout file {workoutInfo} is corrupted. Attempting decryption workaround.", GetType().Name);
            using (var tempStream = new MemoryStream())
            {
                stream.Seek(Preamble.Length, SeekOrigin.Begin);
                stream.CopyTo(tempStream);
                int rewindTotal = 0;
                while (tempStream.Length > 1 && rewindTotal < 500) // add some sort of protection to not go forever and ever
                {
                    tempStream.SetLength(tempStream.Length - 1); // rewind by one byte
                    // Truncation leaves the position at the new end, so the stream is rewound for
                    // Decrypt to read from the start.
                    tempStream.Seek(0, SeekOrigin.Begin);
                    rewindTotal++;
                    try
                    {
                        decryptedBytes = _cryptographyService.Decrypt(tempStream);
                        TrackingLastFileLogger.Log($"Successfully decrypted corrupted workout file {workoutInfo} using the workaround.", GetType().Name);
                        return true;
                    }
                    catch (ContentNotDecryptableException)
                    {
                        // Ignore and keep rewinding
                    }
                }
            }

            // Every trimmed length failed, so the caller throws
            // DecryptCorruptedWorkoutFileFailedException.
            decryptedBytes = null;
            return false;
        }

        /// <summary>
        /// The public overloads differ only in destination; each checks the target for null but
        /// passes content straight to the private Encrypt.
        /// </summary>
        public void Encrypt(IFileId fileId, byte[] content)
        {
            if (fileId == null)
                throw new ArgumentNullException(nameof(fileId));

            _fileStore.Write(fileId, Encrypt(content));
        }

        public void Encrypt(IFileContext context, byte[] content)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            context.Write(Encrypt(content));
        }

        public Task EncryptAsync(IFileId fileId, byte[] content)
        {
            if (fileId == null)
                throw new ArgumentNullException(nameof(fileId));

            return _fileStore.WriteAsync(fileId, Encrypt(content));
        }

        /// <summary>
        /// Encrypts the plaintext, and if the output is exactly 8212 bytes long, appends a newline
        /// to the plaintext and encrypts again, repeating until the length differs. The output
        /// length includes the 4-byte preamble.
        /// </summary>
        private byte[] Encrypt(byte[] content)
        {
            byte[] encryptedBytes;
            while (true) // this is a hack to eliminate incompatibilities between some versions of .NET regarding AES encryption - file must not be exactly 8212 in length - for more see: TR-15809
            {
                using (var inputStream = new MemoryStream(content))
                {
                    encryptedBytes = Encrypt(inputStream);
                }
                if (encryptedBytes.Length != 8212)
                    break;
                // Array.Resize puts a new array in the local variable, so the caller's content
                // array is not modified.
                Array.Resize(ref content, content.Length + 1);
                content[content.Length - 1] = Convert.ToByte('\n');
            }
            return encryptedBytes;
        }

        private byte[] Encrypt(Stream stream)
        {
            // Output is the preamble followed by the ciphertext of the whole stream from its
            // current position.
            return Preamble.Concat(_cryptographyService.Encrypt(stream)).ToArray();
        }

        public void EncryptAllFiles()
        {
            // Blocks the calling thread until every page task has finished.
            EncryptAllFilesAsync().Wait();
        }

        public Task EncryptAllFilesAsync()
        {
            // Each page runs on its own task and handles its files one after another, so pages run
            // concurrently. A failure on one file is logged and the loop moves on to the next
            // file.
            Func<IList<IFileId>, Task> rewriteFileIdsAsync = async fileIds =>
              {
                  await Task.Factory.StartNew(() =>
                  {
                      foreach (var fileId in fileIds)
                      {
                          try
                          {
                              _fileStore.Invoke(fileId, c => TryRewrite(c));
                          }
                          catch (Exception ex)
                          {
                              TrackingLastFileLogger.Log(new StringBuilder("Error encrypting file[")
                                  .Append(fileId.Name).AppendLine("]")
                                  .AppendLine(ex.ToString()).ToString(), GetType().Name);
                          }
                      }
                  });
              };
            // Only .txt files in the Workouts folder are handled.
            var allFileIds = _fileStore.GetFiles(SpecialFolder.Workouts.ToContainer(), null).Where(f => f.Name.EndsWith(".txt"));
            // Each page of up to 250 file ids becomes one task, and WhenAll finishes when all of
            // them have.
            var pageTasks = allFileIds.Paginate(250).Select(rewriteFileIdsAsync);
            return Task.WhenAll(pageTasks);
        }

        /// <summary>
        /// Returns false and leaves the file untouched if it already begins with the preamble;
        /// otherwise it encrypts the whole content from the start and overwrites the file. This
        /// path calls the stream overload of Encrypt directly.
        /// </summary>
        private bool TryRewrite(IFileContext context)
        {
            byte[] contentBytes;
            using (var stream = context.ReadStream())
            {
                if (Preamble.SequenceEqual(stream.Read(Preamble.Length)))
                    return false;
                stream.Seek(0, SeekOrigin.Begin);
                contentBytes = Encrypt(stream);
            }

            // The write happens after the read stream is closed by the using block.
            context.Write(contentBytes);
            return true;
        }
    }
}
