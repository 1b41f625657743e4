/*
 * Holds a server user name, password and custom-user flag, and converts them to and from a
 * versioned byte layout through EncodedObjectBase helpers. Both strings are DPAPI-encrypted with
 * Secrets before encoding and decrypted after decoding, so the bytes only decode on the machine
 * that wrote them. The layout is a version byte, the encrypted user name and password, and in
 * version 2 a boolean. FromByteArray reads the version byte and dispatches to the matching
 * decoder.
 */
using System;
using LorreTro.Helpers;

using System.Security.Principal;


namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class ServerCredentials : EncodedObjectBase<ServerCredentials>
    {
        #region private fields
        private string _UserName;
        private string _Password;
        private bool _IsCustomUser;
        #endregion

        #region properties

        public string UserName
        {
            get { return _UserName;}
            protected set { _UserName = value; }
        }

        public string Password
        {
            get { return _Password; }
            protected set { _Password = value; }
        }

        public bool IsCustomUser
        {
            get { return _IsCustomUser; }
            protected set { _IsCustomUser = value; }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Written as the first byte; FromByteArray accepts only 1 and 2, so raising this needs a
        /// new decoder case.
        /// </summary>
        private byte CurrentVersion = 2;

        public ServerCredentials()
        {

        }

        public ServerCredentials(string userName, string password, bool isCustomUser = false)
        {
            _UserName = userName;
            _Password = password;
            _IsCustomUser = isCustomUser;
        }

        #endregion

        #region deserialization methods

        public override int GetSerializedSize()
        {
            // Sizes the output by running the full serializer with a null buffer and taking the
            // byte count it returns, which also encrypts both strings.
            int totalLength = this.SerializeToBinary(null, 0);
            return totalLength;
        }

        public override int SerializeToBinary(byte[] binaryData, int offset)
        {
            int pos = offset;
            pos += Encode(CurrentVersion, binaryData, pos);
            pos += Encode(Secrets.Encrypt(_UserName), binaryData, pos);
            pos += Encode(Secrets.Encrypt(_Password), binaryData, pos);
            pos += Encode(IsCustomUser, binaryData, pos);
            // Returns the number of bytes written, not the end position, so callers add it to
            // their own offset.
            return pos - offset;
        }

        public override int FromByteArray(byte[] binData, int offset)
        {
            int pos = offset;
            byte version = 0;
            pos += DecodeByte(binData, pos, out version);
            switch (version)
            {
                case 1:
                    pos += DecodeVersion1(binData, pos);
                    break;
                case 2:
                    pos += DecodeVersion2(binData, pos);
                    break;
                
                default:
                    // Any version other than 1 or 2 throws before any further field is read.
                    throw new InvalidCastException("Invalid version or format");
            }

            return pos - offset;
        }

        /// <summary>
        /// Version 1 has no flag, so _IsCustomUser keeps its current value, which is false on a new
        /// instance.
        /// </summary>
        protected int DecodeVersion1(byte[] binData, int offset)
        {
            int pos = offset;
            string tmpUser = string.Empty;
            pos += DecodeString(binData, pos, out tmpUser);
            string tmpPassword = string.Empty;
            pos += DecodeString(binData, pos, out tmpPassword);
            // Decrypt passes null or empty strings through, so empty credentials round-trip as
            // empty.
            _UserName = Secrets.Decrypt(tmpUser);
            _Password = Secrets.Decrypt(tmpPassword);

            return pos - offset;
        }
        protected int DecodeVersion2(byte[] binData, int offset)
        {
            int pos = offset;
            string tmpUser = string.Empty;
            pos += DecodeString(binData, pos, out tmpUser);
            string tmpPassword = string.Empty;
            pos += DecodeString(binData, pos, out tmpPassword);
            bool tmpIsCustomUser = false;
            pos += DecodeBoolean(binData, pos, out tmpIsCustomUser);
            _UserName = Secrets.Decrypt(tmpUser);
            _Password = Secrets.Decrypt(tmpPassword);
            _IsCustomUser = tmpIsCustomUser;
            return pos - offset;
        }
        #endregion DeserializationMethods

    }

}
