using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.IO;

namespace EE_CryptoLib {
    /// <summary>
    /// Crypto tool
    /// </summary>
    public class EECCrypto_1 {

        /// <summary>
        /// Exit codes
        /// </summary>
        public enum CryptExitCode {
            /// <summary>
            /// Argument errors are thrown and never returned. ERROR stands for any exception that a
            /// public call catches after its checks.
            /// </summary>
            SUCCESS,
            ERROR,
            INVALID_FILE_VERSION,
            INVALID_KEY_VERSION
        }

        /// <summary>
        /// RSA-Key sizes
        /// </summary>
        public enum RsaKeySize
        {
            /// <summary>
            /// The values are bit counts passed straight to the RSA provider. The generators reject
            /// rsa512, so 1024 is the smallest size that works.
            /// </summary>
            rsa512 = 512,
            rsa1024 = 1024,
            rsa2048 = 2048,
            rsa4096 = 4096
        }
    

        /// <summary>
        /// AES cipher mode
        /// </summary>
        private const CipherMode AES_CIPHER_MODE = CipherMode.CBC;

        /// <summary>
        /// AES padding mode
        /// </summary>
        private const PaddingMode AES_PADDING_MODE = PaddingMode.PKCS7;

        /// <summary>
        /// AES key size
        /// </summary>
        private const int AES_KEY_SIZE = 128;

        /// <summary>
        /// Decrypts data encrypted with AES by a key which is encrypted by RSA.
        /// </summary>
        /// <param name="inputStreamEncryptedData">encrypted input stream</param>
        /// <param name="outputStreamPlainData">plain output stream</param>
        /// <param name="rsaCryptoServiceProvider">rsa key service provider class (can be configured with  public or prvate RSA key)</param>
        /// <param name="exspectedFileVersion">This version of the DORTANEX file format is exspected</param>
        /// <param name="exspectedKeyVersion">This version of the RSA key is exspected</param>
        /// <returns>exit code</returns>
        private static CryptExitCode decrytHybridRsaAes(Stream inputStreamEncryptedData, Stream outputStreamPlainData, RSACryptoServiceProvider rsaCryptoServiceProvider, int exspectedFileVersion, int exspectedKeyVersion) {

            // Reads the header, decrypts the rest with AES and returns SUCCESS. It throws on any
            // failure and leaves the conversion to ERROR to the public overloads. Header, all
            // integers big-endian: file version, key version, key length, encrypted key, IV
            // length, encrypted IV, then the AES data.
            AesCryptoServiceProvider aesCryptoServiceProvider = null;

            // Only ReadInt32 and ReadBytes go through the reader, so it consumes exactly the
            // header bytes. The stream is then positioned at the start of the AES data that
            // decryptAES reads.
            BinaryReader binaryReader = null;

            // The finally closes the reader and with it the input stream, also on an early version
            // mismatch.
            try {

                // create AES crypto service provider
                aesCryptoServiceProvider = new AesCryptoServiceProvider();
                // Mode, key size and padding must match the encrypting side. A mismatch fails at
                // the padding check or yields wrong plaintext.
                aesCryptoServiceProvider.Mode = AES_CIPHER_MODE;
                aesCryptoServiceProvider.KeySize = AES_KEY_SIZE;
                aesCryptoServiceProvider.Padding = AES_PADDING_MODE;

                // create a new binary reader for simple read operations
                binaryReader = new BinaryReader(inputStreamEncryptedData);

                // read the file version
                if (IPAddress.NetworkToHostOrder(binaryReader.ReadInt32()) != exspectedFileVersion)
                    // wrong file version
                    return CryptExitCode.INVALID_FILE_VERSION;

                // read the key version
                if (IPAddress.NetworkToHostOrder(binaryReader.ReadInt32()) != exspectedKeyVersion)
                    // wrong key version
                    return CryptExitCode.INVALID_KEY_VERSION;

                // read the length of the encrypted AES key
                int keyLength = IPAddress.NetworkToHostOrder(binaryReader.ReadInt32());

                // load the encrypted AES key
                byte[] encryptedKey = binaryReader.ReadBytes(keyLength);
                // decrypt the data encryption key with RSA
                byte[] key = rsaCryptoServiceProvider.Decrypt(encryptedKey, false);

                // read the length of the encrypted AES IV
                int initializationVectorLength = IPAddress.NetworkToHostOrder(binaryReader.ReadInt32());

                // load the encrypted AES IV
                byte[] encryptedInitializationVector = binaryReader.ReadBytes(initializationVectorLength);
                // decrypt the data encryption key IV with RSA
                byte[] initializationVector = rsaCryptoServiceProvider.Decrypt(encryptedInitializationVector, false);
                
                // init AES crypto service provider
                aesCryptoServiceProvider.Key = key;
                // The key and IV must be set before decryptAES, because the decryptor is built
                // from the values present when CreateDecryptor runs.
                aesCryptoServiceProvider.IV = initializationVector;

                // decrypt the data with AES
                decryptAES(inputStreamEncryptedData, outputStreamPlainData, aesCryptoServiceProvider);

            }
            finally {

                // close binary reader
                if (binaryReader != null) binaryReader.Close();

                // close AES crypto service provider
                if (aesCryptoServiceProvider != null) aesCryptoServiceProvider.Clear();

            }

            // This is reached only when no exception was thrown. A wrong key usually surfaces as a
            // padding exception from decryptAES.
            return CryptExitCode.SUCCESS;

        }


        /// <summary>
        /// Decrypts data encrypted with AES by a key which is encrypted by RSA.
        /// </summary>
        /// <param name="inputStreamEncryptedData">encrypted input stream</param>
        /// <param name="outputStreamPlainData">plain output stream</param>
        /// <param name="rsaXMLPrivateKey">RSA private key (private key as xml string or netwerk string)</param>
        /// <param name="exspectedFileVersion">This version of the DORTANEX file format is exspected</param>
        /// <param name="exspectedKeyVersion">This version of the RSA key is exspected</param>
        /// <returns>exit code</returns>
        public static CryptExitCode decrytHybridRsaAes(Stream inputStreamEncryptedData, Stream outputStreamPlainData, string rsaXMLPrivateKey, int exspectedFileVersion, int exspectedKeyVersion) {
            
            // check arguments
            if (inputStreamEncryptedData == null)
                throw new ArgumentNullException("inputStreamPlainData");

            // These checks throw before the try block, so callers get exceptions here rather than
            // an ERROR code.
            if (!inputStreamEncryptedData.CanRead)
                throw new ArgumentException("cant read from inputStreamPlainData");
            
            if (outputStreamPlainData == null)
                throw new ArgumentNullException("outputStreamEncryptedData");

            if (!outputStreamPlainData.CanWrite)
                throw new ArgumentException("cant write to outputStreamPlainData");

            if (rsaXMLPrivateKey == null)
                throw new ArgumentNullException("rsaXMLPrivateKey");

            if (rsaXMLPrivateKey.Length == 0)
                throw new ArgumentException("rsaXMLPrivateKey must be not empty");
           
            // create RSA crypto service provider
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;

            // default exit code
            CryptExitCode exitCode = CryptExitCode.SUCCESS;

            // Every exception from here on becomes ERROR. If the key import fails, the streams are
            // neither read nor closed.
            try {

                // create RSA crypto service provider
                rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                // The XML must carry the private parameters. Public-only XML imports without
                // error, but Decrypt then fails and the call returns ERROR.
                rsaCryptoServiceProvider.FromXmlString(rsaXMLPrivateKey);

                // decrypt the data hybridly using RSA and AES
                exitCode = decrytHybridRsaAes(inputStreamEncryptedData, outputStreamPlainData, rsaCryptoServiceProvider, exspectedFileVersion, exspectedKeyVersion);

            }
            catch (Exception) {
                
                // on exceptions return fail
                exitCode = CryptExitCode.ERROR;

            }
            finally {

                // close RSA crypto service provider
                if (rsaCryptoServiceProvider != null) rsaCryptoServiceProvider.Clear();

            }

            return exitCode;

        }


        /// <summary>
        /// Decrypts data encrypted with AES by a key which is encrypted by RSA.
        /// </summary>
        /// <param name="inputStreamEncryptedData">encrypted input stream</param>
        /// <param name="outputStreamPlainData">plain output stream</param>
        /// <param name="rsaPrivateKeyBLOB">RSA private key (private key as binary string)</param>
        /// <param name="exspectedFileVersion">This version of the DORTANEX file format is exspected</param>
        /// <param name="exspectedKeyVersion">This version of the RSA key is exspected</param>
        /// <returns>exit code</returns>
        public static CryptExitCode decrytHybridRsaAes(Stream inputStreamEncryptedData, Stream outputStreamPlainData, byte[] rsaPrivateKeyBLOB, int exspectedFileVersion, int exspectedKeyVersion) {

            // check arguments
            if (inputStreamEncryptedData == null)
                throw new ArgumentNullException("inputStreamPlainData");

            if (!inputStreamEncryptedData.CanRead)
                throw new ArgumentException("cant read from inputStreamPlainData");
            
            if (outputStreamPlainData == null)
                throw new ArgumentNullException("outputStreamEncryptedData");

            if (!outputStreamPlainData.CanWrite)
                throw new ArgumentException("cant write to outputStreamPlainData");

            if (rsaPrivateKeyBLOB == null)
                throw new ArgumentNullException("rsaPrivateKeyBLOB");

            if (rsaPrivateKeyBLOB.Length == 0)
                throw new ArgumentException("rsaPrivateKeyBLOB must be not empty");
           
            // create RSA crypto service provider
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;

            // default exit code
            CryptExitCode exitCode = CryptExitCode.SUCCESS;

            try {

                // create RSA crypto service provider
                rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                // The private-key BLOB from generateRsaKeysAndStoreAsBLOB is expected here. A
                // public-only BLOB makes Decrypt fail and the call returns ERROR.
                rsaCryptoServiceProvider.ImportCspBlob(rsaPrivateKeyBLOB);

                // decrypt the data hybridly using RSA and AES
                exitCode = decrytHybridRsaAes(inputStreamEncryptedData, outputStreamPlainData, rsaCryptoServiceProvider, exspectedFileVersion, exspectedKeyVersion);

            }
            catch (Exception) {
                
                // on exceptions return fail
                exitCode = CryptExitCode.ERROR;

            }
            finally {

                // close RSA crypto service provider
                if (rsaCryptoServiceProvider != null) rsaCryptoServiceProvider.Clear();

            }

            return exitCode;
            
        }


        /// <summary>
        /// Encrypts data hybrid using AES for data encryption and RSA for key encryption
        /// </summary>
        /// <param name="inputStreamPlainData">plain input stream</param>
        /// <param name="outputStreamEncryptedData">encrypted output stream</param>
        /// <param name="rsaCryptoServiceProvider">rsa key service provider class (can be configured with  public or prvate RSA key)</param>
        /// <param name="fileVersion">This version number is used for the encrypted file</param>
        /// <param name="keyVersion">This version number is used for the encryption keys</param>
        /// <returns>exit code</returns>
        private static CryptExitCode encrytHybridRsaAes(Stream inputStreamPlainData, Stream outputStreamEncryptedData, RSACryptoServiceProvider rsaCryptoServiceProvider, int fileVersion, int keyVersion) {

            // create AES crypto service provider
            AesCryptoServiceProvider aesCryptoServiceProvider = null;

            // create binary writer
            BinaryWriter binaryWriter = null;

            // The header layout written here must match the reading order in decrytHybridRsaAes.
            // The RSA work happens before the writer exists, so an RSA failure leaves the output
            // stream open and empty.
            try {

                // create AES crypto service provider
                aesCryptoServiceProvider = new AesCryptoServiceProvider();
                aesCryptoServiceProvider.Mode = AES_CIPHER_MODE;
                // A key size of 128 bits gives a 16-byte AES key, and the IV is always 16 bytes,
                // one AES block.
                aesCryptoServiceProvider.KeySize = AES_KEY_SIZE;
                aesCryptoServiceProvider.Padding = AES_PADDING_MODE;
                
                // generates new random key and IV for AES
                aesCryptoServiceProvider.GenerateKey();
                // A fresh key and IV are made on every call, so encrypting the same input twice
                // gives different output.
                aesCryptoServiceProvider.GenerateIV();

                // encrypt the AES key and IV with RSA
                // to decrypt the file each time use:
                //     RSACryptoServiceProvider.Decrypt with private key
                byte[] key = aesCryptoServiceProvider.Key;
                byte[] initializationVector = aesCryptoServiceProvider.IV;
                // false selects PKCS#1 v1.5 padding, which the decrypting side must also use. Each
                // RSA output is as long as the modulus, e.g. 256 bytes for rsa2048.
                byte[] encryptedKey = rsaCryptoServiceProvider.Encrypt(key, false);
                byte[] encryptedInitializationVector = rsaCryptoServiceProvider.Encrypt(initializationVector, false);

                // create binary writer
                binaryWriter = new BinaryWriter(outputStreamEncryptedData);

                // write the file version
                binaryWriter.Write(IPAddress.HostToNetworkOrder(fileVersion));

                // write the key version
                binaryWriter.Write(IPAddress.HostToNetworkOrder(keyVersion));

                // write the key length and the key itself
                binaryWriter.Write(IPAddress.HostToNetworkOrder(encryptedKey.Length));
                // With rsa2048 the header is 4 + 4 + 4 + 256 + 4 + 256 = 528 bytes, and with
                // rsa1024 it is 272 bytes.
                binaryWriter.Write(encryptedKey);

                // write the initialization vector length and the iv vector itself
                binaryWriter.Write(IPAddress.HostToNetworkOrder(encryptedInitializationVector.Length));
                binaryWriter.Write(encryptedInitializationVector);

                // encrypt the data with AES
                encryptAES(inputStreamPlainData, outputStreamEncryptedData, aesCryptoServiceProvider);

            }
            finally {
                
                // closes AES crypto service provider
                if (aesCryptoServiceProvider != null) aesCryptoServiceProvider.Clear();

                // closes binary writer
                if (binaryWriter != null) binaryWriter.Close();

            }

            // The output stream is closed by now, since both encryptAES and the writer close it.
            return CryptExitCode.SUCCESS;

        }


        /// <summary>
        /// Encrypts data hybrid using AES for data encryption and RSA for key encryption
        /// </summary>
        /// <param name="inputStreamPlainData">plain input stream</param>
        /// <param name="outputStreamEncryptedData">encrypted output stream</param>
        /// <param name="rsaXMLPublicKey">RSA public key (public key as xml string or netwerk string)</param>
        /// <param name="fileVersion">This version number is used for the encrypted file</param>
        /// <param name="keyVersion">This version number is used for the encryption keys</param>
        /// <returns>exit code</returns>
        public static CryptExitCode encrytHybridRsaAes(Stream inputStreamPlainData, Stream outputStreamEncryptedData, string rsaXMLPublicKey, int fileVersion, int keyVersion) {

            // check arguments
            if (inputStreamPlainData == null)
                throw new ArgumentNullException("inputStreamPlainData");

            if (!inputStreamPlainData.CanRead)
                throw new ArgumentException("cant read from inputStreamPlainData");
            
            if (outputStreamEncryptedData == null)
                throw new ArgumentNullException("outputStreamEncryptedData");

            if (!outputStreamEncryptedData.CanWrite)
                throw new ArgumentException("cant write to outputStreamEncryptedData");

            if (rsaXMLPublicKey == null)
                throw new ArgumentNullException("rsaXMLPublicKey");

            if (rsaXMLPublicKey.Length == 0)
                throw new ArgumentException("rsaXMLPublicKey must be not empty");

            // create RSA crypto service provider
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;

            // default exit code
            CryptExitCode exitCode = CryptExitCode.SUCCESS;

            // Every exception from here on becomes ERROR. If the key import fails, neither stream
            // is touched or closed.
            try {

                // create RSA crypto service provider
                rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                rsaCryptoServiceProvider.FromXmlString(rsaXMLPublicKey);

                // encrypt the data hybridly using RSA and AES
                exitCode = encrytHybridRsaAes(inputStreamPlainData, outputStreamEncryptedData, rsaCryptoServiceProvider, fileVersion, keyVersion);
            
            }
            catch (Exception) {
                
                // on exceptions return fail
                exitCode = CryptExitCode.ERROR;

            }
            finally {

                // close RSA crypto service provider
                if (rsaCryptoServiceProvider != null) rsaCryptoServiceProvider.Clear();

            }

            return exitCode;


        }


        /// <summary>
        /// Encrypts data hybrid using AES for data encryption and RSA for key encryption
        /// </summary>
        /// <param name="inputStreamPlainData">plain input stream</param>
        /// <param name="outputStreamEncryptedData">encrypted output stream</param>
        /// <param name="rsaPublicKeyBLOB">RSA public key (public key as binary string)</param>
        /// <param name="fileVersion">This version number is used for the encrypted file</param>
        /// <param name="keyVersion">This version number is used for the encryption keys</param>
        /// <returns>exit code</returns>
        public static CryptExitCode encrytHybridRsaAes(Stream inputStreamPlainData, Stream outputStreamEncryptedData, byte[] rsaPublicKeyBLOB, int fileVersion, int keyVersion) {

            // check arguments
            if (inputStreamPlainData == null)
                throw new ArgumentNullException("inputStreamPlainData");

            if (!inputStreamPlainData.CanRead)
                throw new ArgumentException("cant read from inputStreamPlainData");
            
            if (outputStreamEncryptedData == null)
                throw new ArgumentNullException("outputStreamEncryptedData");

            if (!outputStreamEncryptedData.CanWrite)
                throw new ArgumentException("cant write to outputStreamEncryptedData");

            if (rsaPublicKeyBLOB == null)
                throw new ArgumentNullException("rsaPublicKeyBLOB");

            if (rsaPublicKeyBLOB.Length == 0)
                throw new ArgumentException("rsaPublicKeyBLOB must be not empty");

            // create RSA crypto service provider
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;

            // default exit code
            CryptExitCode exitCode = CryptExitCode.SUCCESS;

            try {

                // create RSA crypto service provider
                rsaCryptoServiceProvider = new RSACryptoServiceProvider();
                // A public-key BLOB is enough for Encrypt. A private-key BLOB works as well,
                // because it includes the public parameters.
                rsaCryptoServiceProvider.ImportCspBlob(rsaPublicKeyBLOB);

                // encrypt the data hybridly using RSA and AES
                exitCode = encrytHybridRsaAes(inputStreamPlainData, outputStreamEncryptedData, rsaCryptoServiceProvider, fileVersion, keyVersion);
            
            }
            catch (Exception) {
                
                // on exceptions return fail
                exitCode = CryptExitCode.ERROR;

            }
            finally {

                // close RSA crypto service provider
                if (rsaCryptoServiceProvider != null) rsaCryptoServiceProvider.Clear();

            }

            return exitCode;

        }


        /// <summary>
        /// Generates a new RSA key pair and stores it into to output stream encoded as XML
        /// </summary>
        /// <param name="outputStreamPublicKey">Output stream for the public key</param>
        /// <param name="outputStreamPrivateKey">Output stream for the private key</param>
        /// <param name="rsaKeySize">Size of the RSA key</param>
        /// <returns>exit code</returns>
        public static CryptExitCode generateRsaKeysAndStoreAsXML(Stream outputStreamPublicKey, Stream outputStreamPrivateKey, RsaKeySize rsaKeySize) {

            // check arguments
            if (outputStreamPublicKey == null)
                throw new ArgumentNullException("outputStreamPublicKey");

            if (!outputStreamPublicKey.CanWrite)
                throw new ArgumentException("cant write to outputStreamPublicKey");

            if (outputStreamPrivateKey == null)
                throw new ArgumentNullException("outputStreamPrivateKey");

            if (!outputStreamPrivateKey.CanWrite)
                throw new ArgumentException("cant write to outputStreamPrivateKey");

            // The enum values are compared as integers, so rsa512 is rejected and the larger sizes
            // pass.
            if (rsaKeySize < RsaKeySize.rsa1024)
                throw new ArgumentException("rsaKeySize must be at least rsa1024");

            // create RSA crypto service provider
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;

            // this buffers are neede later and must be NULL
            byte[] privateKeyBuffer = null;
            byte[] publicKeyBuffer = null;

            // After the argument checks, any failure returns ERROR, and the output streams may
            // then hold partial data.
            try {

                // create RSA crypto service provider
                rsaCryptoServiceProvider = new RSACryptoServiceProvider((int) rsaKeySize);

                // get public key and store into output stream
                publicKeyBuffer = ENCODING_UTF8.GetBytes(rsaCryptoServiceProvider.ToXmlString(false));
                // The public key is written first. If the private export or write fails, the
                // public stream is already filled.
                outputStreamPublicKey.Write(publicKeyBuffer, 0, publicKeyBuffer.Length);

                // get private key and store into output stream
                privateKeyBuffer = ENCODING_UTF8.GetBytes(rsaCryptoServiceProvider.ToXmlString(true));
                // true includes the private parameters, so this stream must be treated as secret.
                outputStreamPrivateKey.Write(privateKeyBuffer, 0, privateKeyBuffer.Length);
                
            }
            catch (Exception) {
                
                // on exceptions return fail
                return CryptExitCode.ERROR;

            }
            finally {

                // close RSA crypto service provider
                if (rsaCryptoServiceProvider != null) rsaCryptoServiceProvider.Clear();

            }

            // Neither output stream is rewound or closed, so the caller must reset the position
            // before reading it back.
            return CryptExitCode.SUCCESS;
            
        }


        /// <summary>
        /// Generates a new RSA key pair and stores it into to output stream encoded as BLOB
        /// </summary>
        /// <param name="outputStreamPublicKey">Output stream for the public key</param>
        /// <param name="outputStreamPrivateKey">Output stream for the private key</param>
        /// <param name="rsaKeySize">Size of the RSA key</param>
        /// <returns>exit code</returns>
        public static CryptExitCode generateRsaKeysAndStoreAsBLOB(Stream outputStreamPublicKey, Stream outputStreamPrivateKey, RsaKeySize rsaKeySize) {

            // check arguments
            if (outputStreamPublicKey == null)
                throw new ArgumentNullException("outputStreamPublicKey");

            if (!outputStreamPublicKey.CanWrite)
                throw new ArgumentException("cant write to outputStreamPublicKey");

            if (outputStreamPrivateKey == null)
                throw new ArgumentNullException("outputStreamPrivateKey");

            if (!outputStreamPrivateKey.CanWrite)
                throw new ArgumentException("cant write to outputStreamPrivateKey");

            if (rsaKeySize < RsaKeySize.rsa1024)
                throw new ArgumentException("rsaKeySize must be at least rsa1024");

            // create RSA crypto service provider
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;

            try {

                // create RSA crypto service provider
                rsaCryptoServiceProvider = new RSACryptoServiceProvider((int)rsaKeySize);

                // get public key and store into output stream
                byte[] publicKeyBytes = rsaCryptoServiceProvider.ExportCspBlob(false);
                // ExportCspBlob(false) holds only the public parameters and is the BLOB that
                // encryption expects.
                outputStreamPublicKey.Write(publicKeyBytes, 0, publicKeyBytes.Length);

                // get private key and store into output stream
                byte[] privateKeyBytes = rsaCryptoServiceProvider.ExportCspBlob(true);
                // ExportCspBlob(true) is the BLOB that decryption expects.
                outputStreamPrivateKey.Write(privateKeyBytes, 0, privateKeyBytes.Length);
                
            }
            catch (Exception) {
                
                // on exceptions return fail
                return CryptExitCode.ERROR;

            }
            finally {

                // close RSA crypto service provider
                if (rsaCryptoServiceProvider != null) rsaCryptoServiceProvider.Clear();

            }

            return CryptExitCode.SUCCESS;
            
        }

        /// <summary>
        /// GetBytes writes no byte order mark, so the key streams hold just the XML text, and
        /// Encoding.UTF8.GetString gives it back unchanged.
        /// </summary>
        private static Encoding ENCODING_UTF8 = Encoding.UTF8;


        /// <summary>
        /// Copies an input stream into an output stream
        /// </summary>
        /// <param name="inputStream">input stream</param>
        /// <param name="outputStream">output stream</param>
        private static void copyStream(Stream inputStream, Stream outputStream) {

            // Data is copied in 1024-byte chunks. A 5000-byte input takes five reads with data,
            // the last one 904 bytes, plus a final read that returns 0.
            byte[] buffer = new byte[1024];
            int bytes = inputStream.Read(buffer, 0, buffer.Length);
            
            // An empty input writes nothing. When the target is an encrypting CryptoStream, its
            // Close still adds one 16-byte padding block.
            if (bytes > 0) {

                do {
                    // Only the byte count returned by Read is written, because a read can return
                    // fewer bytes than the buffer holds.
                    outputStream.Write(buffer, 0, bytes);
                    bytes = inputStream.Read(buffer, 0, buffer.Length);
                }
                while (bytes > 0);
            
            }
        }


        /// <summary>
        /// Decrypts an input stream and writes the plain data to an output stream.
        /// Uses AES for decryption.
        /// </summary>
        /// <param name="inputStreamEncryptedData">input stream (only readable)</param>
        /// <param name="outputStreamPlainData">output stream (only writeable)</param>
        /// <param name="aesCryptoServiceProvider">aes service provider</param>
        private static void decryptAES(Stream inputStreamEncryptedData, Stream outputStreamPlainData, AesCryptoServiceProvider aesCryptoServiceProvider) {

            // CryptoStream that handels the decryption
            CryptoStream decryptStream = null;

            // Plaintext is written as it is decrypted, so on a padding failure the bytes already
            // copied stay in the output.
            try {

                // get the decryptor
                var decryptor = aesCryptoServiceProvider.CreateDecryptor();

                // create a decrypt stream (CryptoStream)
                decryptStream = new CryptoStream(inputStreamEncryptedData, decryptor, CryptoStreamMode.Read);

                // decrypt the data
                copyStream(decryptStream, outputStreamPlainData);

            }
            finally {

                // Closing the CryptoStream also closes the input stream it wraps.
                if (decryptStream != null) decryptStream.Close();

            }

        }


        /// <summary>
        /// Encrypts an input stream and writes the encrypted data to an output stream.
        /// Uses AES for encryption.
        /// </summary>
        /// <param name="inputStreamPlainData">input stream (only readable)</param>
        /// <param name="outputStreamEncryptedData">output stream (only writeable)</param>
        /// <param name="aesCryptoServiceProvider">aes service provider</param>
        private static void encryptAES(Stream inputStreamPlainData, Stream outputStreamEncryptedData, AesCryptoServiceProvider aesCryptoServiceProvider) {

            // CryptoStream that handels the encryption
            CryptoStream encryptStream = null;

            try {
                
                // get the encrytor
                var encryptor = aesCryptoServiceProvider.CreateEncryptor();

                // create a encrypt stream (CryptoStream)
                encryptStream = new CryptoStream(outputStreamEncryptedData, encryptor, CryptoStreamMode.Write);
               
                // encrypt the data
                copyStream(inputStreamPlainData, encryptStream);

            }
            finally {

                // Close writes the final padded block: 5000 plaintext bytes become 5008 encrypted
                // bytes. It also closes the output stream.
                if (encryptStream != null) encryptStream.Close();

            }

        }

    }
}
