namespace rage.ToolLib.Encryption
{
    public interface IEncrypter
    {
        /// <summary>
        /// False when no key is set: Encrypt then returns the data unchanged.
        /// </summary>
        bool IsEncrypting { get; }

        /// <summary>
        /// Encrypts data; the result has the same length. With inPlace the array passed in is
        /// overwritten and returned, else a new array is returned.
        /// </summary>
        byte[] Encrypt(byte[] data, bool inPlace);
    }
}
