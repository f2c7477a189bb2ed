// Part of the server stand-ins under stubs/ (sync server, licence server): the self-signed TLS certificate they
// make for 127.0.0.1 when they start, so that no certificate or key is kept in the repository.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509;

namespace SyncServer
{
    static class Certificate
    {
        public static X509Certificate2 MakeSelfSigned(string host)
        {
            RSA key = new RSACryptoServiceProvider(2048);
            byte[] serial = Guid.NewGuid().ToByteArray();
            serial[0] &= 0x7F;
            X509CertificateBuilder builder = new X509CertificateBuilder(3);
            builder.SerialNumber = serial;
            builder.IssuerName = "CN=" + host;
            builder.SubjectName = "CN=" + host;
            builder.NotBefore = DateTime.UtcNow.AddDays(-1);
            builder.NotAfter = DateTime.UtcNow.AddDays(1);
            builder.SubjectPublicKey = key;
            builder.Hash = "SHA256";
            byte[] raw = builder.Sign(key);
            PKCS12 p12 = new PKCS12();
            p12.Password = "stand-in";
            p12.AddCertificate(new Mono.Security.X509.X509Certificate(raw));
            p12.AddPkcs8ShroudedKeyBag(key);
            return new X509Certificate2(p12.GetBytes(), "stand-in");
        }
    }
}
