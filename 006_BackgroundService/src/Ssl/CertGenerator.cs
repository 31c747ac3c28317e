/*
 * Creates a self-signed certificate through the CertEnroll COM interfaces and writes it beside the
 * executable twice: as a password-protected PFX, and as a base64 text certificate. It then adds
 * the text certificate to a LocalMachine store. CreateAndAddToStore is the only public entry
 * point, and it runs creation, then Save, then AddToStore. That order matters because AddToStore
 * reads the .cer file that Save has just written. Every password use goes through the shared
 * static SecureString, so the PFX on disk and the certificate loaded in memory are protected by
 * the same value.
 */
using CERTENROLLLib;
using Logger;
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using SystemInformation;

namespace BackgroundService.Ssl
{
    public class CertGenerator
    {
        /// <summary>
        /// Built once, when the type is first used, from the two Device values joined together.
        /// Each use turns it back into a plain string through NetworkCredential.Password, because
        /// the COM and X509 calls take ordinary strings.
        /// </summary>
        public static readonly SecureString SecureString =
            new NetworkCredential(string.Empty,Device.GetUniqueKey() + Device.GetConfigDeviceUuid()).SecurePassword;

        public string CreateAndAddToStore(StoreName storeName, string subjectName, string outputPfxName,
            string outputCerName, X509KeyStorageFlags keyStorageFlags)
        {
            var cert = CreateSelfSignedCertificate(subjectName, keyStorageFlags);
            // Save returns outputCerName, so the store receives the text certificate, which
            // carries no private key.
            return AddToStore(storeName, Save(cert, outputPfxName, outputCerName), outputPfxName);
        }

        private X509Certificate2 CreateSelfSignedCertificate(string subjectName,
            X509KeyStorageFlags keyStorageFlags)
        {
            var dn = new CX500DistinguishedName();
            dn.Encode("CN=" + subjectName, X500NameFlags.XCN_CERT_NAME_STR_NONE);

            // The key belongs to the machine context rather than a user profile. It is created
            // exportable in plaintext because CreatePFX below exports the private key along with
            // the certificate.
            var key = new CX509PrivateKey
            {
                ProviderName = "Microsoft Base Cryptographic Provider v1.0",
                MachineContext = true,
                Length = 2048,
                KeySpec = X509KeySpec.XCN_AT_SIGNATURE,
                ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG
            };

            key.Create();

            var hashobj = new CObjectId();
            hashobj.InitializeFromAlgorithmName(ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
                ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY, AlgorithmFlags.AlgorithmFlagsNone, "SHA512");

            var serverauthoid = new CObjectId();
            serverauthoid.InitializeFromValue("1.3.6.1.5.5.7.3.1");
            var oidlist = new CObjectIds();
            oidlist.Add(serverauthoid);
            var enhkeyusage = new CX509ExtensionEnhancedKeyUsage();
            enhkeyusage.InitializeEncode(oidlist);

            var request = new CX509CertificateRequestCertificate();
            // Subject and Issuer are set to the same name, which makes the certificate
            // self-signed.
            request.InitializeFromPrivateKey(X509CertificateEnrollmentContext.ContextMachine, key, "");
            request.Subject = dn;
            request.Issuer = dn;
            // NotBefore is set one day back so that a clock running slightly behind still treats
            // the certificate as valid. NotAfter ends validity ten years after creation.
            request.NotBefore = DateTime.Now.AddDays(-1);
            request.NotAfter = DateTime.Now.AddYears(10);
            request.X509Extensions.Add((CX509Extension) enhkeyusage);
            request.HashAlgorithm = hashobj;
            request.Encode();

            CX509Enrollment enroll = new CX509Enrollment();
            IX509Enrollment2 enrollment = enroll;
            enrollment.InitializeFromRequest(request);
            enrollment.CertificateFriendlyName = subjectName;
            var csr = enrollment.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64);
            // For a certificate-type request the encoded output of CreateRequest is already the
            // signed certificate, so it is fed straight back as the response.
            // AllowUntrustedCertificate is needed because no trusted issuer stands behind it.
            enrollment.InstallResponse(InstallResponseRestrictionFlags.AllowUntrustedCertificate, csr,
                EncodingType.XCN_CRYPT_STRING_BASE64, new NetworkCredential(string.Empty,SecureString).Password);
            var base64_encoded = enrollment.CreatePFX(new NetworkCredential(string.Empty,SecureString).Password,
                PFXExportOptions.PFXExportChainWithRoot, EncodingType.XCN_CRYPT_STRING_BASE64);

            // CreatePFX returns base64 text, so it is decoded before X509Certificate2 loads it
            // with the same password and the caller's storage flags.
            var binaryCert = Convert.FromBase64String(base64_encoded);
            return new X509Certificate2(binaryCert, new NetworkCredential(string.Empty,SecureString).Password, keyStorageFlags);
        }


        private string Save(X509Certificate cert, string outputPfxName, string outputCerName)
        {
            // Relative file names resolve against the current directory, so pointing it at the
            // executable's folder places both files there. The change applies to the whole
            // process.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllBytes(outputPfxName,
                cert.Export(X509ContentType.Pfx, new NetworkCredential(string.Empty,SecureString).Password));
            // The DER bytes are base64-encoded with a line break every 76 characters and wrapped
            // in BEGIN/END markers. This is the text form that CreateFromCertFile reads back in
            // AddToStore.
            File.WriteAllText(outputCerName,
                "-----BEGIN CERTIFICATE-----\r\n" +
                Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks) +
                "\r\n-----END CERTIFICATE-----");
            return outputCerName;
        }

        private string AddToStore(StoreName storeName, string file, string pfxName)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Any failure while opening the store or adding the certificate is logged as fatal
            // with only its stack trace and is not rethrown. The method returns the same string
            // whether or not the certificate was added.
            try
            {
                X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(X509Certificate.CreateFromCertFile(file)));
                store.Close();
            }
            catch (Exception e)
            {
               Log.Instance.Fatal(e.StackTrace);
            }

            return pfxName;
        }
    }
}
