/*
 * Tests of EECCrypto_1 that round-trip 5000 bytes of data through hybrid RSA/AES encryption with
 * XML and BLOB key pairs, check the plain version header, and check the returned codes and
 * exceptions for bad versions, keys and arguments. Each test makes its own key pairs, and xmlKeys
 * and encryptXml are shared. Because plainData always uses seed 1, each call returns the same
 * bytes, so the decrypted output can be compared with a fresh call.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using Xunit;
using static EE_CryptoLib.EECCrypto_1;

namespace EE_CryptoLib.Tests {
    /// <summary>
    /// Tests of the public calls of EECCrypto_1
    /// </summary>
    public class EECCrypto_1Tests {

        /// <summary>
        /// The two versions differ from each other and from zero, so the header asserts fail if the
        /// versions are swapped or never written.
        /// </summary>
        private const int FILE_VERSION = 3;
        private const int KEY_VERSION = 7;

        /// <summary>
        /// Plain data larger than one copy buffer (1024 bytes)
        /// </summary>
        private static byte[] plainData() {
            byte[] data = new byte[5000];
            new Random(1).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Generates a RSA key pair as XML strings
        /// </summary>
        private static (string publicKey, string privateKey) xmlKeys() {
            MemoryStream publicKey = new MemoryStream();
            MemoryStream privateKey = new MemoryStream();
            // 1024-bit keys are used because argumentsAreChecked shows rsa512 is rejected.
            Assert.Equal(CryptExitCode.SUCCESS, generateRsaKeysAndStoreAsXML(publicKey, privateKey, RsaKeySize.rsa1024));
            return (Encoding.UTF8.GetString(publicKey.ToArray()), Encoding.UTF8.GetString(privateKey.ToArray()));
        }

        /// <summary>
        /// Encrypts the plain data with an XML public key
        /// </summary>
        private static byte[] encryptXml(string publicKey) {
            MemoryStream encrypted = new MemoryStream();
            // The XML overload takes the public key as a string.
            Assert.Equal(CryptExitCode.SUCCESS, encrytHybridRsaAes(new MemoryStream(plainData()), encrypted, publicKey, FILE_VERSION, KEY_VERSION));
            return encrypted.ToArray();
        }

        [Fact]
        public void xmlKeysRoundTrip() {
            var keys = xmlKeys();
            byte[] encrypted = encryptXml(keys.publicKey);

            // header: file version and key version in network byte order
            Assert.Equal(FILE_VERSION, BinaryPrimitives.ReadInt32BigEndian(encrypted.AsSpan(0)));
            // The key version starts at offset 4, right after the four-byte file version, so the
            // header takes at least 8 bytes.
            Assert.Equal(KEY_VERSION, BinaryPrimitives.ReadInt32BigEndian(encrypted.AsSpan(4)));

            MemoryStream decrypted = new MemoryStream();
            // Decryption is given the expected versions, and they must match the header for it to
            // return SUCCESS.
            Assert.Equal(CryptExitCode.SUCCESS, decrytHybridRsaAes(new MemoryStream(encrypted), decrypted, keys.privateKey, FILE_VERSION, KEY_VERSION));
            Assert.Equal(plainData(), decrypted.ToArray());
        }

        [Fact]
        public void blobKeysRoundTrip() {
            MemoryStream publicKey = new MemoryStream();
            MemoryStream privateKey = new MemoryStream();
            Assert.Equal(CryptExitCode.SUCCESS, generateRsaKeysAndStoreAsBLOB(publicKey, privateKey, RsaKeySize.rsa1024));

            MemoryStream encrypted = new MemoryStream();
            // The BLOB overload takes the raw exported key bytes instead of a string.
            Assert.Equal(CryptExitCode.SUCCESS, encrytHybridRsaAes(new MemoryStream(plainData()), encrypted, publicKey.ToArray(), FILE_VERSION, KEY_VERSION));

            MemoryStream decrypted = new MemoryStream();
            Assert.Equal(CryptExitCode.SUCCESS, decrytHybridRsaAes(new MemoryStream(encrypted.ToArray()), decrypted, privateKey.ToArray(), FILE_VERSION, KEY_VERSION));
            Assert.Equal(plainData(), decrypted.ToArray());
        }

        [Fact]
        public void decryptRejectsWrongVersionsAndKeys() {
            var keys = xmlKeys();
            var otherKeys = xmlKeys();
            byte[] encrypted = encryptXml(keys.publicKey);

            // Each call gets its own MemoryStream over the same bytes, since reading moves the
            // stream's position. A mismatched version gives its own exit code, not a generic
            // error.
            Assert.Equal(CryptExitCode.INVALID_FILE_VERSION, decrytHybridRsaAes(new MemoryStream(encrypted), new MemoryStream(), keys.privateKey, FILE_VERSION + 1, KEY_VERSION));
            Assert.Equal(CryptExitCode.INVALID_KEY_VERSION, decrytHybridRsaAes(new MemoryStream(encrypted), new MemoryStream(), keys.privateKey, FILE_VERSION, KEY_VERSION + 1));
            // A private key from another pair, or the public key in place of a private one, gives
            // ERROR instead of throwing.
            Assert.Equal(CryptExitCode.ERROR, decrytHybridRsaAes(new MemoryStream(encrypted), new MemoryStream(), otherKeys.privateKey, FILE_VERSION, KEY_VERSION));
            Assert.Equal(CryptExitCode.ERROR, decrytHybridRsaAes(new MemoryStream(encrypted), new MemoryStream(), keys.publicKey, FILE_VERSION, KEY_VERSION));
        }

        [Fact]
        public void encryptWithMalformedKeyFails() {
            // A key XML with no key values still gives the ERROR code, while null or empty
            // arguments throw.
            Assert.Equal(CryptExitCode.ERROR, encrytHybridRsaAes(new MemoryStream(plainData()), new MemoryStream(), "<RSAKeyValue/>", FILE_VERSION, KEY_VERSION));
        }

        [Fact]
        public void argumentsAreChecked() {
            var keys = xmlKeys();

            Assert.Throws<ArgumentNullException>(() => encrytHybridRsaAes(null, new MemoryStream(), keys.publicKey, FILE_VERSION, KEY_VERSION));
            Assert.Throws<ArgumentException>(() => decrytHybridRsaAes(new MemoryStream(), new MemoryStream(), "", FILE_VERSION, KEY_VERSION));
            // The output stream is made read-only, so it can't be written and the call throws.
            Assert.Throws<ArgumentException>(() => encrytHybridRsaAes(new MemoryStream(plainData()), new MemoryStream(new byte[16], false), keys.publicKey, FILE_VERSION, KEY_VERSION));
            Assert.Throws<ArgumentException>(() => generateRsaKeysAndStoreAsXML(new MemoryStream(), new MemoryStream(), RsaKeySize.rsa512));
            Assert.Throws<ArgumentException>(() => generateRsaKeysAndStoreAsBLOB(new MemoryStream(), new MemoryStream(), RsaKeySize.rsa512));
        }

    }
}
