/*
 * Checks that a licence file is refused, and is not copied into the import folder, when the
 * verifier is built with the key name the program uses. The licence and the import folder live in
 * a temp folder with a unique name that finally deletes. The import file is checked only after the
 * verifier is disposed.
 */
using System;
using System.IO;
using TtnEncryptDecrypt;
using Xunit;

namespace TontinardTests
{
    public class SignVerifyEnvelopeTests
    {
        [Fact]
        public void LicenceIsRefusedAndNotImportedWithoutKey()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ttn-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var licence = Path.Combine(folder, "licence.xml");
                File.WriteAllText(licence, "<SoftwareLicenseInformation><ApplicationId>A</ApplicationId><EndDate>01.01.2099 00:00:00</EndDate></SoftwareLicenseInformation>");
                var importDir = Path.Combine(folder, "License");

                // The program passes "Key"; no public key is shipped in that folder.
                using (var verifier = new SignVerifyEnvelope("Key"))
                {
                    Assert.False(verifier.VerifyXmlFile(licence));
                    Assert.False(verifier.VerifyXmlFileAndImport(importDir, "License.xml", licence));
                }
                Assert.False(File.Exists(Path.Combine(importDir, "License.xml")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
