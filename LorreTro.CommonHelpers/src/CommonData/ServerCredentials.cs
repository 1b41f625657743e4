/*
 * Holds a user name and password and converts them to and from a versioned binary record: one
 * version byte, then the user name, then the password. Each string goes through Secrets.Encrypt
 * before encoding and Secrets.Decrypt after decoding. Both directions return the number of bytes
 * they cover, so callers can place records one after another in a shared buffer.
 */
using System;

namespace LorreTro.CommonHelpers.CommonData
{
    public class ServerCredentials : EncodedObjectBase<ServerCredentials>
    {
        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
        }

        private string _Password;
        public string Password
        {
            get { return _Password; }
        }

        /// <summary>
        /// Written as the first byte of every record, and FromByteArray accepts only 1, so the
        /// writer and the reader must change together.
        /// </summary>
        private byte CurrentVersion = 1;
        public ServerCredentials()
        { }

        public ServerCredentials(String userName, String password)
        {
            _UserName = userName;
            _Password = password;
        }

        public override int GetSerializedSize()
        {
            // Gets the size by running the same Encode sequence with a null buffer at offset 0, so
            // it always matches what SerializeToBinary writes.
            int dataLen = SerializeToBinary(null, 0);
            return dataLen;
        }

        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int currentOffset = offset;

            currentOffset += EncodedObjectBase<ServerCredentials>.Encode(CurrentVersion, binaryData, currentOffset);

            currentOffset += EncodedObjectBase<ServerCredentials>.Encode(Secrets.Encrypt(_UserName), binaryData, currentOffset);
            currentOffset += EncodedObjectBase<ServerCredentials>.Encode(Secrets.Encrypt(_Password), binaryData, currentOffset);

            return (currentOffset - offset);
        }

        /// <summary>
        /// Reads fields in the order SerializeToBinary writes them. Fields are assigned only after
        /// both strings decode, so a decode failure leaves the old values in place. A version other
        /// than 1 throws InvalidCastException.
        /// </summary>
        public override int FromByteArray(byte[] binData, int offset)
        {
            int currentOffset = offset;
            byte version = 0;

            currentOffset += EncodedObjectBase<ServerCredentials>.DecodeByte(binData, currentOffset, out version);
            if (version == 1)
            {
                string userName = String.Empty;
                currentOffset += EncodedObjectBase<ServerCredentials>.DecodeString(binData, currentOffset, out userName);

                string password = String.Empty;
                currentOffset += EncodedObjectBase<ServerCredentials>.DecodeString(binData, currentOffset, out password);

                _UserName = Secrets.Decrypt(userName);
                _Password = Secrets.Decrypt(password);
            }
            else
            {
                throw new System.InvalidCastException("Invalid version or format");
            }

            return (currentOffset - offset);
        }
    }
}
