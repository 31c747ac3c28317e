// Stands in for the CertEnroll COM library (CERTENROLLLib): only the classes, interfaces and enum values
// CertGenerator uses. It makes a real self-signed RSA certificate and PFX with BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CERTENROLLLib
{
    public enum X500NameFlags { XCN_CERT_NAME_STR_NONE = 0 }
    public enum X509KeySpec { XCN_AT_NONE = 0, XCN_AT_KEYEXCHANGE = 1, XCN_AT_SIGNATURE = 2 }
    public enum X509PrivateKeyExportFlags { XCN_NCRYPT_ALLOW_EXPORT_NONE = 0, XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 2 }
    public enum ObjectIdGroupId { XCN_CRYPT_HASH_ALG_OID_GROUP_ID = 1 }
    public enum ObjectIdPublicKeyFlags { XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0 }
    public enum AlgorithmFlags { AlgorithmFlagsNone = 0 }
    public enum X509CertificateEnrollmentContext { ContextUser = 1, ContextMachine = 2 }
    public enum EncodingType { XCN_CRYPT_STRING_BASE64 = 1 }
    public enum InstallResponseRestrictionFlags { AllowUntrustedCertificate = 2 }
    public enum PFXExportOptions { PFXExportChainWithRoot = 2 }

    public class CX500DistinguishedName
    {
        internal X509Name Name;

        /// <summary>Takes a name such as "CN=subject".</summary>
        public void Encode(string strName, X500NameFlags nameFlags = X500NameFlags.XCN_CERT_NAME_STR_NONE) => Name = new X509Name(strName);
    }

    public class CX509PrivateKey
    {
        public string ProviderName { get; set; }
        public bool MachineContext { get; set; }
        public int Length { get; set; }
        public X509KeySpec KeySpec { get; set; }
        public X509PrivateKeyExportFlags ExportPolicy { get; set; }
        internal AsymmetricCipherKeyPair KeyPair;

        /// <summary>Generates the RSA key pair of Length bits.</summary>
        public void Create()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), Length));
            KeyPair = generator.GenerateKeyPair();
        }
    }

    public class CObjectId
    {
        /// <summary>An OID in dotted form, or for a hash algorithm its name (e.g. "SHA512").</summary>
        public string Value { get; private set; }

        public void InitializeFromAlgorithmName(ObjectIdGroupId groupId, ObjectIdPublicKeyFlags keyFlags,
            AlgorithmFlags algFlags, string strAlgorithmName) => Value = strAlgorithmName;

        public void InitializeFromValue(string strValue) => Value = strValue;
    }

    public class CObjectIds : List<CObjectId> { }

    public abstract class CX509Extension
    {
        internal DerObjectIdentifier Oid;
        internal Asn1Encodable Value;
    }

    public class CX509ExtensionEnhancedKeyUsage : CX509Extension
    {
        public void InitializeEncode(CObjectIds usages)
        {
            Oid = X509Extensions.ExtendedKeyUsage;
            Value = new ExtendedKeyUsage(usages.Select(u => new DerObjectIdentifier(u.Value)).ToList());
        }
    }

    public class CX509Extensions : List<CX509Extension> { }

    public class CX509CertificateRequestCertificate
    {
        private CX509PrivateKey _key;
        internal X509Certificate Certificate;
        public CX500DistinguishedName Subject { get; set; }
        public CX500DistinguishedName Issuer { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime NotAfter { get; set; }
        public CX509Extensions X509Extensions { get; } = new CX509Extensions();
        public CObjectId HashAlgorithm { get; set; }

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext context, CX509PrivateKey privateKey, string strTemplateName) => _key = privateKey;

        /// <summary>Builds the certificate and signs it with the key (self-signed when Issuer is Subject).</summary>
        public void Encode()
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ProbablePrime(120, new SecureRandom()));
            generator.SetSubjectDN(Subject.Name);
            generator.SetIssuerDN(Issuer.Name);
            generator.SetNotBefore(NotBefore.ToUniversalTime());
            generator.SetNotAfter(NotAfter.ToUniversalTime());
            generator.SetPublicKey(_key.KeyPair.Public);
            foreach (var extension in X509Extensions)
                generator.AddExtension(extension.Oid, false, extension.Value);
            Certificate = generator.Generate(new Asn1SignatureFactory(HashAlgorithm.Value + "WITHRSA", _key.KeyPair.Private));
        }

        internal AsymmetricKeyParameter PrivateKey => _key.KeyPair.Private;
    }

    public interface IX509Enrollment2
    {
        string CertificateFriendlyName { get; set; }
        void InitializeFromRequest(CX509CertificateRequestCertificate request);
        string CreateRequest(EncodingType encoding);
        void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword);
        string CreatePFX(string strPassword, PFXExportOptions exportOptions, EncodingType encoding);
    }

    public class CX509Enrollment : IX509Enrollment2
    {
        private CX509CertificateRequestCertificate _request;
        private X509Certificate _installed;
        public string CertificateFriendlyName { get; set; }

        public void InitializeFromRequest(CX509CertificateRequestCertificate request) => _request = request;

        /// <summary>For a certificate request this is the signed certificate itself, DER in base64.</summary>
        public string CreateRequest(EncodingType encoding) => Convert.ToBase64String(_request.Certificate.GetEncoded());

        /// <summary>Takes the issued certificate (base64 DER) as the one to pair with the request's key.</summary>
        public void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword) =>
            _installed = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(strResponse));

        /// <summary>The installed certificate with its private key as a password-protected PKCS#12, in base64.</summary>
        public string CreatePFX(string strPassword, PFXExportOptions exportOptions, EncodingType encoding)
        {
            var store = new Pkcs12StoreBuilder().Build();
            var entry = new X509CertificateEntry(_installed);
            store.SetKeyEntry(CertificateFriendlyName ?? "", new AsymmetricKeyEntry(_request.PrivateKey), new[] { entry });
            using (var stream = new MemoryStream())
            {
                store.Save(stream, strPassword.ToCharArray(), new SecureRandom());
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
