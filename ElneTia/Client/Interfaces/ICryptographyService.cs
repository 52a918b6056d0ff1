/*
 * Encrypts or decrypts the contents of a stream into a byte array.
 */
using System.IO;

namespace ElneTia.Client.Interfaces
{
    public interface ICryptographyService
    {
        byte[] Decrypt(Stream stream);
        byte[] Encrypt(Stream stream);
    }
}
