/*
 * Loads an RSA public key once, when constructed, from PublicKey.xml in a folder under the
 * program's base directory, and then checks the enveloped XML signatures of licence files against
 * it. Both public methods read the whole file into bytes and pass them to Verify. The import
 * method writes those same bytes, without reading the file again, and only after Verify returns
 * true. A missing or unreadable key leaves the key null, so every check returns false instead of
 * throwing. Dispose releases the key and can be called more than once.
 */
using log4net;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace TtnEncryptDecrypt
{
    /// <summary>
    /// Checks the enveloped XML signature of a licence file against the RSA public key
    /// (RSAKeyValue XML) kept in a folder of the program. Without that key nothing is accepted.
    /// </summary>
    public class SignVerifyEnvelope : IDisposable
    {
        public const string PUBLIC_KEY_FILENAME = "PublicKey.xml";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(SignVerifyEnvelope));
        private RSA _publicKey;
        private bool _disposed;

        /// <param name="keyDirName">Folder of the public key, relative to the program folder.</param>
        public SignVerifyEnvelope(string keyDirName)
        {
            // The key is looked up as base directory, then keyDirName, then PublicKey.xml; with a
            // keyDirName of Keys that is <base>/Keys/PublicKey.xml.
            var keyFile = Path.Combine(AppContext.BaseDirectory, keyDirName, PUBLIC_KEY_FILENAME);
            if (!File.Exists(keyFile))
            {
                _logger.Warn($"Clé publique introuvable: {keyFile}");
                return;
            }
            try
            {
                var key = RSA.Create();
                key.FromXmlString(File.ReadAllText(keyFile));
                _publicKey = key;
            }
            catch (Exception ex)
            {
                _logger.Error($"Clé publique illisible: {keyFile}", ex);
            }
        }

        public bool VerifyXmlFile(string path)
        {
            try
            {
                // Any read, parse or signature error is logged and turned into false, so callers
                // only ever see a bool.
                return Verify(File.ReadAllBytes(path));
            }
            catch (Exception ex)
            {
                _logger.Error($"La signature de {path} n'a pas pu être vérifiée", ex);
                return false;
            }
        }

        /// <summary>
        /// Verifies sourceFile and, when its signature is valid, stores the same content as
        /// rootDir/fileName.
        /// </summary>
        public bool VerifyXmlFileAndImport(string rootDir, string fileName, string sourceFile)
        {
            byte[] content;
            try
            {
                content = File.ReadAllBytes(sourceFile);
                if (!Verify(content))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"La signature de {sourceFile} n'a pas pu être vérifiée", ex);
                return false;
            }
            // This point is reached only for a verified file. Errors while creating the folder or
            // writing the file are outside the try block, so they reach the caller.
            Directory.CreateDirectory(rootDir);
            File.WriteAllBytes(Path.Combine(rootDir, fileName), content);
            return true;
        }

        /// <summary>
        /// One signature, whose single reference covers the whole document.
        /// </summary>
        private bool Verify(byte[] content)
        {
            if (_publicKey == null)
            {
                return false;
            }
            // PreserveWhitespace keeps the document exactly as it was signed, because dropping
            // whitespace would change the digest. DTDs are refused and no external resources are
            // resolved.
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            using (var reader = XmlReader.Create(new MemoryStream(content), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                doc.Load(reader);
            }
            var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // Anything other than exactly one Signature element in the XML-DSig namespace,
            // anywhere in the document, gives false.
            if (signatures.Count != 1)
            {
                return false;
            }
            var signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)signatures[0]);
            // An empty Uri means the reference covers the whole document. A reference to only part
            // of it would leave the rest unchecked, so any other Uri, or more than one reference,
            // is rejected.
            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "")
            {
                return false;
            }
            return signedXml.CheckSignature(_publicKey);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _publicKey?.Dispose();
            _publicKey = null;
            _disposed = true;
        }
    }
}
