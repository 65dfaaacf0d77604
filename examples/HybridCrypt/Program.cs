using System;
using System.IO;
using System.Text;
using EE_CryptoLib;

namespace HybridCrypt {
    /// <summary>
    /// Encrypts and decrypts a file with a new XML key pair and a new BLOB key pair
    /// </summary>
    public class Program {

        /// <summary>
        /// Encryption and decryption must pass the same file and key version numbers, or decryption
        /// returns INVALID_FILE_VERSION or INVALID_KEY_VERSION.
        /// </summary>
        private const int FILE_VERSION = 1;
        private const int KEY_VERSION = 1;

        public static int Main(string[] args) {

            if (args.Length != 1) {
                Console.WriteLine("usage: HybridCrypt FILE");
                return 1;
            }

            string file = args[0];

            // generate a RSA key pair as XML
            MemoryStream xmlPublicKey = new MemoryStream();
            MemoryStream xmlPrivateKey = new MemoryStream();
            // Each printed result is a CryptExitCode, and SUCCESS means both key streams now hold
            // UTF-8 XML text.
            Console.WriteLine("generateRsaKeysAndStoreAsXML: " + EECCrypto_1.generateRsaKeysAndStoreAsXML(xmlPublicKey, xmlPrivateKey, EECCrypto_1.RsaKeySize.rsa2048));
            // ToArray copies the whole buffer no matter where the stream position is, so no rewind
            // is needed before decoding.
            string xmlPublicKeyString = Encoding.UTF8.GetString(xmlPublicKey.ToArray());
            string xmlPrivateKeyString = Encoding.UTF8.GetString(xmlPrivateKey.ToArray());

            // generate a RSA key pair as BLOB
            MemoryStream blobPublicKey = new MemoryStream();
            MemoryStream blobPrivateKey = new MemoryStream();
            Console.WriteLine("generateRsaKeysAndStoreAsBLOB: " + EECCrypto_1.generateRsaKeysAndStoreAsBLOB(blobPublicKey, blobPrivateKey, EECCrypto_1.RsaKeySize.rsa2048));

            // encrypt the file with each public key (the library closes only the output stream)
            using (FileStream xmlInput = File.OpenRead(file))
                Console.WriteLine("encrytHybridRsaAes (XML): " + EECCrypto_1.encrytHybridRsaAes(xmlInput, File.Create(file + ".xml.enc"), xmlPublicKeyString, FILE_VERSION, KEY_VERSION));
            // The second encryption opens the file again so that it reads from offset 0.
            using (FileStream blobInput = File.OpenRead(file))
                Console.WriteLine("encrytHybridRsaAes (BLOB): " + EECCrypto_1.encrytHybridRsaAes(blobInput, File.Create(file + ".blob.enc"), blobPublicKey.ToArray(), FILE_VERSION, KEY_VERSION));

            // decrypt each file with the matching private key (the library closes only the input stream)
            using (FileStream xmlPlain = File.Create(file + ".xml.dec"))
                Console.WriteLine("decrytHybridRsaAes (XML): " + EECCrypto_1.decrytHybridRsaAes(File.OpenRead(file + ".xml.enc"), xmlPlain, xmlPrivateKeyString, FILE_VERSION, KEY_VERSION));
            using (FileStream blobPlain = File.Create(file + ".blob.dec"))
                Console.WriteLine("decrytHybridRsaAes (BLOB): " + EECCrypto_1.decrytHybridRsaAes(File.OpenRead(file + ".blob.enc"), blobPlain, blobPrivateKey.ToArray(), FILE_VERSION, KEY_VERSION));

            // The exit status only covers argument usage. Results of the individual steps are
            // printed and not checked.
            return 0;
        }

    }
}
