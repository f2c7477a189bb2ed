/*
 * Tests ZalreNo's RSA, DSA, ElGamal, ASN.1 writers and tree, distinguished-name and PEM helpers
 * against independent results. These results come from the runtime's RSA and DSA providers, from
 * System.Numerics.BigInteger arithmetic, and from fixed vectors in PubKeyVectors. Many ZalreNo
 * calls follow a two-call size protocol: a first call with null or missing buffers returns false
 * and reports the needed sizes through the ref counters, then the caller allocates and calls
 * again. RsaTests shares static key arrays across its tests. SignMatchesMonoPkcs1 flips a byte of
 * the shared DigestInfo in place and restores it in a finally block so that the other tests still
 * see the original bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SBASN1Tree;
using SBMath;
using Xunit;
using static ZalreNo.Tests.PubKeyVectors;

namespace ZalreNo.Tests
{
    public class RsaTests
    {
        /// <summary>
        /// DER RSA private key from the RsaKey vector; KeysEncodeAsOpenSslDoes re-encodes its parts
        /// and must get these exact bytes back.
        /// </summary>
        static readonly byte[] Key = Hex(RsaKey);
        /// <summary>
        /// Parts that RsaParts extracts from Key. The tests use P[0] as modulus and P[1] as public
        /// exponent, which KeysEncodeAsOpenSslDoes confirms via DecodePublicKey, and P[2] as the
        /// private exponent for signing and decrypting. All eight parts are passed in order to
        /// EncodePrivateKey.
        /// </summary>
        static readonly byte[][] P = RsaParts(Key);
        // DigestInfo(SHA-1) || SHA-1("abc"): what PKCS#1 v1.5 signs and what Mono's SignHash signs too.
        static readonly byte[] Sha1Abc = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("abc"));
        /// <summary>
        /// The 15-byte prefix plus the 20-byte hash gives a 35-byte block; this static array is
        /// mutated and restored by SignMatchesMonoPkcs1.
        /// </summary>
        static readonly byte[] DigestInfo = Hex("3021300906052B0E03021A05000414").Concat(Sha1Abc).ToArray();

        [Fact]
        public void GenerateMakesAPkcs1KeyThatMonoAccepts()
        {
            byte[] n = null, e = null, d = null, blob = null;
            int ns = 0, es = 0, ds = 0, bs = 0;
            // First call with null buffers is expected to fail while filling ns, es, ds and bs
            // with the sizes to allocate.
            Assert.False(SBRSA.__Global.Generate(512, ref n, ref ns, ref e, ref es, ref d, ref ds, ref blob, ref bs));
            n = new byte[ns]; e = new byte[es]; d = new byte[ds]; blob = new byte[bs];
            Assert.True(SBRSA.__Global.Generate(512, ref n, ref ns, ref e, ref es, ref d, ref ds, ref blob, ref bs));
            // Only the first bs bytes are the key, so the blob is cut to that length before it is
            // validated and split into parts.
            blob = blob.Take(bs).ToArray();
            Assert.True(SBRSA.__Global.IsValidKey(blob));
            var parts = RsaParts(blob);
            // BigInteger reads little-endian two's complement, so the big-endian exponent is
            // reversed and a 00 byte is appended to keep it positive; 01 00 01 becomes 01 00 01
            // 00, which is 65537.
            Assert.Equal(new BigInteger(65537), new BigInteger(parts[1].Reverse().Concat(new byte[] { 0 }).ToArray()));
            using (var rsa = Mono(parts))
            {
                // False selects PKCS#1 v1.5 padding rather than OAEP, which is what SBRSA's plain
                // Decrypt must undo.
                byte[] ct = rsa.Encrypt(Encoding.ASCII.GetBytes("generated"), false);
                byte[] pt = new byte[parts[0].Length];
                int size = pt.Length;
                // size goes in as the room in pt and comes out as the plaintext length, which the
                // next line uses to slice the string.
                Assert.True(SBRSA.__Global.Decrypt(ct, blob, ref pt, ref size));
                Assert.Equal("generated", Encoding.ASCII.GetString(pt, 0, size));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SignMatchesMonoPkcs1(bool crt)
        {
            byte[] sig = new byte[P[0].Length];
            int size = sig.Length;
            // With crt the whole DER key is passed; without it only modulus and private exponent
            // are. PKCS#1 v1.5 signing has no randomness, so both paths must give the same bytes
            // as the runtime.
            Assert.True(crt ? SBRSA.__Global.Sign(DigestInfo, Key, ref sig, ref size)
                : SBRSA.__Global.Sign(DigestInfo, P[0], P[2], ref sig, ref size));
            using (var rsa = Mono(P))
                Assert.Equal(rsa.SignHash(Sha1Abc, CryptoConfig.MapNameToOID("SHA1")), Fit(sig.Take(size).ToArray(), 128));
            Assert.True(SBRSA.__Global.ValidateSignature(DigestInfo, P[0], P[1], sig));
            // Flipping the low bit of the last hash byte gives a digest the signature does not
            // cover; the finally block flips it back because DigestInfo is static and shared.
            DigestInfo[DigestInfo.Length - 1] ^= 1;
            try { Assert.False(SBRSA.__Global.ValidateSignature(DigestInfo, P[0], P[1], sig)); }
            finally { DigestInfo[DigestInfo.Length - 1] ^= 1; }
        }

        [Fact]
        public void Pkcs1BlocksOutOfShapeAreRefused()
        {
            // 00 01, eight FF, 00, then filler before the DigestInfo
            byte[] filled = Hex("0001FFFFFFFFFFFFFFFF00").Concat(Enumerable.Repeat((byte)0x5A, 128 - 11 - DigestInfo.Length)).Concat(DigestInfo).ToArray();
            // Raw with P[2] is a correct private-key operation, so the signature is mathematically
            // valid and only its padding shape is wrong. Here the filler is 128 - 11 - 35 = 82
            // bytes of 5A between the 00 separator and the DigestInfo.
            Assert.False(SBRSA.__Global.ValidateSignature(DigestInfo, P[0], P[1], Raw(filled, P[2])));
            // 00 02 and nonzero padding to the end, no zero byte before a message
            byte[] ct = Raw(Hex("0002").Concat(Enumerable.Repeat((byte)7, 126)).ToArray(), P[1]), pt = new byte[129];
            int size = pt.Length;
            // Both the modulus-and-exponent path and the DER-key path must refuse the same bad
            // block.
            Assert.False(SBRSA.__Global.Decrypt(ct, P[0], P[2], ref pt, ref size));
            // The failed call may have changed size, so it is reset to the buffer length before
            // the next attempt.
            size = pt.Length;
            Assert.False(SBRSA.__Global.Decrypt(ct, Key, ref pt, ref size));
        }

        // Plain RSA of a 128-byte block under the test key's modulus
        static byte[] Raw(byte[] block, byte[] exp)
        {
            // Turns big-endian unsigned bytes into a BigInteger: reverse to little-endian and
            // append 00 so a leading 0x80+ byte is not read as negative.
            Func<byte[], BigInteger> n = b => new BigInteger(b.Reverse().Concat(new byte[] { 0 }).ToArray());
            // ToByteArray is little-endian and may carry an extra 00 sign byte, so it is reversed
            // to big-endian and passed to Fit with the 128-byte length.
            return Fit(BigInteger.ModPow(n(block), n(exp), n(P[0])).ToByteArray().Reverse().ToArray(), 128);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Pkcs1EncryptionAgreesWithMono(bool crt)
        {
            byte[] msg = Encoding.ASCII.GetBytes("attack at dawn");
            byte[] ct = new byte[P[0].Length];
            int size = ct.Length;
            // Encryption pads with random bytes, so the ciphertext is checked by having the
            // runtime decrypt it rather than by comparing bytes.
            Assert.True(SBRSA.__Global.Encrypt(msg, P[0], P[1], ref ct, ref size));
            using (var rsa = Mono(P))
            {
                Assert.Equal(msg, rsa.Decrypt(Fit(ct.Take(size).ToArray(), 128), false));
                byte[] monoCt = rsa.Encrypt(msg, false);
                byte[] pt = new byte[P[0].Length];
                size = pt.Length;
                // crt only changes the decryption path here; encryption above always uses modulus
                // and public exponent.
                Assert.True(crt ? SBRSA.__Global.Decrypt(monoCt, Key, ref pt, ref size)
                    : SBRSA.__Global.Decrypt(monoCt, P[0], P[2], ref pt, ref size));
                Assert.Equal(msg, pt.Take(size).ToArray());
            }
        }

        [Fact]
        public void OaepSha1AgreesWithMono()
        {
            byte[] msg = Encoding.ASCII.GetBytes("oaep message");
            byte[] ct = new byte[128];
            int size = ct.Length;
            // Each buffer is passed as array, offset and length. The label is null with length 0,
            // 28929 is the hash identifier, and ct receives the output at offset 0 with size as
            // room in and length out.
            Assert.True(SBRSA.__Global.EncryptOAEP(msg, 0, msg.Length, P[0], 0, P[0].Length, P[1], 0, P[1].Length, null, 0, 0, 28929, ct, 0, ref size));
            using (var rsa = Mono(P))
            {
                // True asks the runtime for OAEP decryption of ZalreNo's ciphertext.
                Assert.Equal(msg, rsa.Decrypt(Fit(ct.Take(size).ToArray(), 128), true));
                byte[] monoCt = rsa.Encrypt(msg, true);
                byte[] pt = new byte[128];
                size = pt.Length;
                Assert.True(SBRSA.__Global.DecryptOAEP(monoCt, 0, monoCt.Length, P[0], 0, P[0].Length, P[2], 0, P[2].Length, null, 0, 0, 28929, pt, 0, ref size));
                Assert.Equal(msg, pt.Take(size).ToArray());
            }
            // A fixed ciphertext vector checks decoding against known bytes, independent of the
            // random padding the calls above use.
            byte[] zero = Hex(OaepCtZeroSeed), pt0 = new byte[128];
            size = pt0.Length;
            Assert.True(SBRSA.__Global.DecryptOAEP(zero, 0, zero.Length, P[0], 0, P[0].Length, P[2], 0, P[2].Length, null, 0, 0, 28929, pt0, 0, ref size));
            Assert.Equal("zero seed", Encoding.ASCII.GetString(pt0, 0, size));
        }

        [Theory]
        [InlineData("label", true)]
        [InlineData("other", false)]
        public void OaepSha256WithLabelDecryptsOpenSslVector(string label, bool ok)
        {
            byte[] ct = Hex(OaepCt), l = Encoding.ASCII.GetBytes(label), pt = new byte[128];
            int size = pt.Length;
            // OAEP binds the label into the padding, so the same ciphertext must decrypt under the
            // matching label and be refused under a different one.
            Assert.Equal(ok, SBRSA.__Global.DecryptOAEP(ct, 0, ct.Length, P[0], 0, P[0].Length, P[2], 0, P[2].Length, l, 0, l.Length, 28932, pt, 0, ref size));
            if (ok)
                Assert.Equal("hello oaep", Encoding.ASCII.GetString(pt, 0, size));
        }

        [Theory]
        [InlineData(28929, "lbl")]
        [InlineData(28930, "lbl")]
        [InlineData(28931, "lbl")]
        [InlineData(28935, "")]
        [InlineData(28935, "lbl")]
        [InlineData(28933, "lbl")]
        public void OaepRoundTripsForEachHashAndLabelOffset(int hashAlg, string label)
        {
            byte[] msg = Encoding.ASCII.GetBytes("short"), ct = new byte[128], pt = new byte[128];
            // Three junk bytes sit in front of the label so that encryption reads it at offset 3
            // while decryption reads it at offset 0. The round trip only succeeds if the offset is
            // honoured; the empty-label case has length 0 either way.
            byte[] l = Encoding.ASCII.GetBytes(label), shifted = new byte[] { 1, 2, 3 }.Concat(l).ToArray();
            int size = ct.Length;
            Assert.True(SBRSA.__Global.EncryptOAEP(msg, 0, msg.Length, P[0], 0, P[0].Length, P[1], 0, P[1].Length, shifted, 3, l.Length, hashAlg, ct, 0, ref size));
            int psize = pt.Length;
            Assert.True(SBRSA.__Global.DecryptOAEP(ct, 0, size, P[0], 0, P[0].Length, P[2], 0, P[2].Length, l, 0, l.Length, hashAlg, pt, 0, ref psize));
            Assert.Equal(msg, pt.Take(psize).ToArray());
        }

        [Fact]
        public void PssVerifiesOpenSslSignatureAndItsOwn()
        {
            byte[] h = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("abc"));
            byte[] sig = Hex(PssSig);
            // The 32-byte SHA-256 digest is passed at offset 0 with hash identifier 28932 and a
            // further 32, the same values SignPSS and the next VerifyPSS receive.
            Assert.True(SBRSA.__Global.VerifyPSS(h, 0, 32, 28932, 32, P[0], 0, P[0].Length, P[1], 0, P[1].Length, sig, 0, sig.Length));
            byte[] own = new byte[128];
            int size = own.Length;
            // Two leading 7 bytes make SignPSS read the digest at offset 2.
            byte[] padded = new byte[] { 7, 7 }.Concat(h).ToArray();
            // SignPSS takes modulus, public and private exponent; size goes in as the room in own
            // and comes out as the signature length used by the verify below.
            Assert.True(SBRSA.__Global.SignPSS(padded, 2, 32, 28932, 32, P[0], 0, P[0].Length, P[1], 0, P[1].Length, P[2], 0, P[2].Length, ref own, 0, ref size));
            Assert.True(SBRSA.__Global.VerifyPSS(h, 0, 32, 28932, 32, P[0], 0, P[0].Length, P[1], 0, P[1].Length, own, 0, size));
            // One changed digest bit must make the fixed signature fail verification.
            h[0] ^= 1;
            Assert.False(SBRSA.__Global.VerifyPSS(h, 0, 32, 28932, 32, P[0], 0, P[0].Length, P[1], 0, P[1].Length, sig, 0, sig.Length));
        }

        [Fact]
        public void KeysEncodeAsOpenSslDoes()
        {
            byte[] spki = null, key = null, n = null, e = null, alg = null;
            int size = 0, ksize = 0, ns = 0, es = 0;
            byte[] rsaOid = Hex("2A864886F70D010101");
            // First call only learns the needed size; its result is ignored.
            SBRSA.__Global.EncodePublicKey(P[0], P[1], rsaOid, ref spki, ref size);
            Assert.True(SBRSA.__Global.EncodePublicKey(P[0], P[1], rsaOid, ref spki, ref size));
            Assert.Equal(Hex(RsaSpki), spki.Take(size).ToArray());
            SBRSA.__Global.EncodePrivateKey(P[0], P[1], P[2], P[3], P[4], P[5], P[6], P[7], ref key, ref ksize);
            Assert.True(SBRSA.__Global.EncodePrivateKey(P[0], P[1], P[2], P[3], P[4], P[5], P[6], P[7], ref key, ref ksize));
            Assert.Equal(Key, key.Take(ksize).ToArray());
            // With n and e still null the decode fails and reports ns and es; alg is checked only
            // after the second call.
            Assert.False(SBRSA.__Global.DecodePublicKey(Hex(RsaSpki), ref n, ref ns, ref e, ref es, ref alg));
            n = new byte[ns]; e = new byte[es];
            Assert.True(SBRSA.__Global.DecodePublicKey(Hex(RsaSpki), ref n, ref ns, ref e, ref es, ref alg));
            Assert.Equal(P[0], n);
            Assert.Equal(P[1], e);
            Assert.Equal(rsaOid, alg);
        }

        [Fact]
        public void MalformedKeysAreRefused()
        {
            // Buffers are generous so each refusal below comes from the malformed input, not from
            // lack of room.
            byte[] n = new byte[200], e = new byte[8], alg = null, pt = new byte[200];
            int ns = n.Length, es = e.Length, size = pt.Length;
            // exponent INTEGER (02 03 01 00 01) turned into an OCTET STRING
            string bad = RsaSpki.Replace("0203010001", "0403010001");
            // Only the exponent's tag byte changes (02 to 04), so the decoder must check the tag
            // and not just the length and content.
            Assert.False(SBRSA.__Global.DecodePublicKey(Hex(bad), ref n, ref ns, ref e, ref es, ref alg));
            // A DER key cut short by 10 bytes must make Decrypt fail rather than use partial
            // parts.
            Assert.False(SBRSA.__Global.Decrypt(new byte[128], Key.Take(Key.Length - 10).ToArray(), ref pt, ref size));
            // Dropping just the last byte of the key is enough for IsValidKey to refuse it.
            Assert.False(SBRSA.__Global.IsValidKey(Key.Take(Key.Length - 1).ToArray()));
        }

        [Fact]
        public void Rfc4055ParamsAreWrittenAndRead()
        {
            // WritePSSParams is given four values, yet ReadPSSParams returns five; the fourth read
            // back equals the first hash identifier.
            Assert.Equal(Hex(PssParams), SBRSA.__Global.WritePSSParams(28932, 32, 513, 1));
            int h = 0, s = 0, mgf = 0, mh = 0, tf = 0;
            byte[] pss = Hex(PssParams);
            Assert.True(SBRSA.__Global.ReadPSSParams(pss, 0, pss.Length, ref h, ref s, ref mgf, ref mh, ref tf));
            Assert.Equal(new[] { 28932, 32, 513, 28932, 1 }, new[] { h, s, mgf, mh, tf });
            // WriteOAEPParams is given the label as a string, and ReadOAEPParams returns it as a
            // string too.
            Assert.Equal(Hex(OaepParams), SBRSA.__Global.WriteOAEPParams(28932, 28932, "label"));
            string label = null;
            byte[] oaep = Hex(OaepParams);
            Assert.True(SBRSA.__Global.ReadOAEPParams(oaep, 0, oaep.Length, ref h, ref mh, ref label));
            Assert.Equal(new[] { 28932, 28932 }, new[] { h, mh });
            Assert.Equal("label", label);
            // With default hash, MGF hash and empty label, the parameters reduce to an ASN.1 NULL
            // (05 00).
            Assert.Equal(new byte[] { 5, 0 }, SBRSA.__Global.WriteOAEPParams(28929, 28929, ""));
            // SHA-1 (the default, left out) with MGF1-SHA-256
            Assert.Equal(Hex("301EA11C301A06092A864886F70D010108300D06096086480165030402010500"), SBRSA.__Global.WriteOAEPParams(28929, 28932, ""));
        }

        [Fact]
        public void MSKeyBlobsMatchMonoCspBlobs()
        {
            byte[] blob = null;
            // With a null blob and size -1, WriteMSKeyBlob is expected to allocate and fill both
            // in a single call.
            int size = -1;
            Assert.True(SBMSKeyBlob.__Global.WriteMSKeyBlob(Key, ref blob, ref size, SBMSKeyBlob.__Global.SB_KEY_BLOB_RSA));
            using (var rsa = Mono(P))
                Assert.Equal(rsa.ExportCspBlob(true), blob.Take(size).ToArray());

            // DSA: a Mono key (the blob writer keeps g and x at their DER length, so take one where they are full length)
            DSAParameters d;
            byte[] mono;
            do
            {
                using (var dsa = new DSACryptoServiceProvider(1024))
                {
                    d = dsa.ExportParameters(true);
                    mono = dsa.ExportCspBlob(true);
                }
            }
            while (d.G[0] == 0 || d.X[0] == 0);
            byte[] dsaKey = null;
            int ksize = 0;
            // Sizing call; the second call below does the actual encoding.
            SBDSA.__Global.EncodePrivateKey(d.P, d.Q, d.G, d.Y, d.X, ref dsaKey, ref ksize);
            Assert.True(SBDSA.__Global.EncodePrivateKey(d.P, d.Q, d.G, d.Y, d.X, ref dsaKey, ref ksize));
            size = -1;
            blob = null;
            Assert.True(SBMSKeyBlob.__Global.WriteMSKeyBlob(dsaKey, ref blob, ref size, SBMSKeyBlob.__Global.SB_KEY_BLOB_DSS));
            // all but the DSSSEED (counter and seed) that ZalreNo fills with FFFFFFFF and random bytes
            Assert.Equal(mono.Length, size);
            // The last 24 bytes hold the DSSSEED, a 4-byte counter and a 20-byte seed, and are
            // left out of the comparison.
            Assert.Equal(mono.Take(mono.Length - 24), blob.Take(size - 24));
        }

        [Fact]
        public void DsaKeyDecodesAndEncodesAsOpenSslDoes()
        {
            byte[] dsaKey = Hex(DsaKey);
            byte[] p = null, q = null, g = null, y = null, x = null, again = null;
            int ps = 0, qs = 0, gs = 0, ys = 0, xs = 0, asize = 0;
            // Unlike the other parts, p is passed by value, so the array allocated on the next
            // line is filled in place while only ps is reported back.
            Assert.False(SBDSA.__Global.DecodePrivateKey(dsaKey, p, ref ps, ref q, ref qs, ref g, ref gs, ref y, ref ys, ref x, ref xs));
            p = new byte[ps]; q = new byte[qs]; g = new byte[gs]; y = new byte[ys]; x = new byte[xs];
            Assert.True(SBDSA.__Global.DecodePrivateKey(dsaKey, p, ref ps, ref q, ref qs, ref g, ref gs, ref y, ref ys, ref x, ref xs));
            // Expected byte lengths of p, q, g, y and x as decoded from the vector.
            Assert.Equal(new[] { 129, 21, 128, 128, 20 }, new[] { ps, qs, gs, ys, xs });
            SBDSA.__Global.EncodePrivateKey(p, q, g, y, x, ref again, ref asize);
            Assert.True(SBDSA.__Global.EncodePrivateKey(p, q, g, y, x, ref again, ref asize));
            // Re-encoding the decoded parts must reproduce the vector byte for byte.
            Assert.Equal(dsaKey, again.Take(asize).ToArray());
            // An RSA private key has a different SEQUENCE layout and must not decode as DSA.
            Assert.False(SBDSA.__Global.DecodePrivateKey(Hex(RsaKey), p, ref ps, ref q, ref qs, ref g, ref gs, ref y, ref ys, ref x, ref xs));
        }
    }

    public class ElgamalTests
    {
        [Fact]
        public void EncryptDecryptSignVerify()
        {
            TLInt p = L(1), g = L(1), x = L(1), y = L(1), a = L(1), b = L(1), dest = L(1);
            Assert.True(SBElgamal.__Global.Generate(256, p, g, x, y));
            BigInteger P_ = B(p), G_ = B(g), X_ = B(x);
            // The generated public value must satisfy y = g^x mod p.
            Assert.Equal(BigInteger.ModPow(G_, X_, P_), B(y));
            BigInteger m = BigInteger.Parse("123456789012345678901234567890");
            Assert.True(SBElgamal.__Global.Encrypt(L(m), p, g, y, a, b));
            // independent decryption: m = b / a^x mod p
            BigInteger s = BigInteger.ModPow(B(a), X_, P_);
            // s^(p-2) is the inverse of s mod p by Fermat's little theorem, valid when p is prime.
            Assert.Equal(m, B(b) * BigInteger.ModPow(s, P_ - 2, P_) % P_);
            Assert.True(SBElgamal.__Global.Decrypt(p, g, x, a, b, dest));
            Assert.Equal(m, B(dest));

            Assert.True(SBElgamal.__Global.Sign(L(m), p, g, x, a, b));
            // y^a * a^b = g^m (mod p)
            Assert.Equal(BigInteger.ModPow(G_, m, P_), BigInteger.ModPow(B(y), B(a), P_) * BigInteger.ModPow(B(a), B(b), P_) % P_);
            Assert.True(SBElgamal.__Global.Verify(L(m), p, g, y, a, b));
            // A signature for m must not verify for m + 1.
            Assert.False(SBElgamal.__Global.Verify(L(m + 1), p, g, y, a, b));
        }
    }

    public class Asn1Tests
    {
        [Fact]
        public void DerWritersEncodeX690()
        {
            // 0x80 has its top bit set, so DER prepends 00 to keep the INTEGER positive: tag 02,
            // length 2, content 00 80.
            Assert.Equal(Hex("02020080"), SBASN1.__Global.WriteInteger(new byte[] { 0x80 }));
            // 0 encodes as the single byte 00; 300 is 0x012C, two content bytes.
            Assert.Equal(Hex("0201000202012C"), SBASN1.__Global.WriteInteger(0).Concat(SBASN1.__Global.WriteInteger(300)).ToArray());
            // BIT STRING content starts with a count of unused bits, here 00 before AA.
            Assert.Equal(Hex("0101FF0500030200AA"), SBASN1.__Global.WriteBoolean(true).Concat(SBASN1.__Global.WriteNULL()).Concat(SBASN1.__Global.WriteBitString(new byte[] { 0xAA })).ToArray());
            // Tag 0x18, length 15, then fourteen ASCII digits for year through second followed by
            // Z.
            Assert.Equal(Hex("180F32303234303130323033303430355A"), SBASN1.__Global.WriteGeneralizedTime(new DateTime(2024, 1, 2, 3, 4, 5)));
            Assert.Equal(Hex("3009060355040313024869"), SBASN1.__Global.WriteSequence(new[] { SBASN1.__Global.WriteOID(Hex("550403")), SBASN1.__Global.WritePrintableString("Hi") }));
            // Negative values use minimal two's complement: -1 is FF, -129 is FF 7F.
            Assert.Equal(Hex("0201FF0202FF7F"), SBASN1.__Global.WriteInteger(-1).Concat(SBASN1.__Global.WriteInteger(-129)).ToArray());
        }

        [Fact]
        public void ContentOnlyTagsSaveIntoAnExactBuffer()
        {
            var outer = new TElASN1ConstrainedTag();
            var inner = (TElASN1ConstrainedTag)outer.GetField(outer.AddField(true));
            var leaf = (TElASN1SimpleTag)inner.GetField(inner.AddField(false));
            leaf.TagId = 4;
            leaf.Content = new byte[] { 1, 2 };
            // With WriteHeader off on both constrained tags, only the leaf's own tag, length and
            // content are saved.
            outer.WriteHeader = false;
            inner.WriteHeader = false;
            Assert.Equal(Hex("04020102"), Save(outer));
        }

        [Fact]
        public void LargeSequenceKeepsItsLength()
        {
            // The last byte is set so the content comparison would catch a lost or shifted tail.
            byte[] big = new byte[70000];
            big[69999] = 9;
            byte[] der = SBASN1.__Global.WriteSequence(new[] { SBASN1.__Global.WriteInteger(1), SBASN1.__Global.WriteOctetString(big) });
            // 70000 is 0x011170, so the OCTET STRING needs long-form length 83 01 11 70. The
            // sequence holds 3 + 5 + 70000 = 70008 = 0x011178 bytes.
            Assert.Equal(Hex("30830111780201010483011170"), der.Take(13).ToArray());
            // LoadFromBuffer puts each top-level element under this root, so the sequence is child
            // 0.
            var tree = new TElASN1ConstrainedTag();
            Assert.True(tree.LoadFromBuffer(der));
            var seq = (TElASN1ConstrainedTag)tree.GetField(0);
            Assert.Equal(big, ((TElASN1SimpleTag)seq.GetField(1)).Content);
            Assert.Equal(der, Save(seq));
        }

        [Fact]
        public void CertificateParsesIntoTreeAndSavesBack()
        {
            byte[] der = Hex(Cert);
            var tree = new TElASN1ConstrainedTag();
            Assert.True(tree.LoadFromBuffer(der));
            var cert = (TElASN1ConstrainedTag)tree.GetField(0);
            // A certificate is a SEQUENCE of three: to-be-signed part, signature algorithm and
            // signature value.
            Assert.Equal(3, cert.Count);
            var tbs = (TElASN1ConstrainedTag)cert.GetField(0);
            // 0xA0 is the context-specific constructed tag [0] that opens the first field.
            Assert.Equal(0xA0, tbs.GetField(0).TagId);
            Assert.Equal(4242, SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)tbs.GetField(1)));
            // The signature value must be a primitive BIT STRING (tag 3).
            Assert.True(cert.GetField(2).CheckType(3, false));
            Assert.Equal(der, Save(cert));
            // Cutting the last 5 bytes leaves the outer length longer than the data, which must
            // make loading fail.
            Assert.False(new TElASN1ConstrainedTag().LoadFromBuffer(der.Take(der.Length - 5).ToArray()));
        }

        [Fact]
        public void StreamingWriterOutputParsesWithUndefinedLength()
        {
            var ms = new MemoryStream();
            byte[] data = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
            // asn1WriteFunc is static, shared state that both streaming tests set, so every
            // streamed byte goes to ms.
            SBASN1.__Global.asn1WriteFunc = (s, d, size, off) => ms.Write(d, off, size);
            // Opens a SEQUENCE with indefinite length (30 80), closed by asn1CloseConstrained with
            // the two end-of-contents bytes 00 00.
            Assert.True(SBASN1.__Global.asn1AddSeq(null));
            Assert.True(SBASN1.__Global.asn1AddInt(null, 300, true));
            Assert.True(SBASN1.__Global.asn1AddBool(null, true));
            Assert.True(SBASN1.__Global.asn1AddBuf(null, data, data.Length));
            SBASN1.__Global.asn1CloseConstrained(null);
            byte[] ber = ms.ToArray();
            // 200 bytes of content need the long-form length 81 C8.
            Assert.Equal(Hex("30800202012C0101010481C8").Concat(data).Concat(new byte[2]), ber);
            var tree = new TElASN1ConstrainedTag();
            Assert.True(tree.LoadFromBuffer(ber));
            var seq = (TElASN1ConstrainedTag)tree.GetField(0);
            // The indefinite-length flag survives parsing, which lets Save reproduce the 80 length
            // byte and trailing zeros.
            Assert.True(seq.UndefSize);
            Assert.Equal(3, seq.Count);
            Assert.Equal(300, SBASN1Tree.__Global.ASN1ReadInteger((TElASN1SimpleTag)seq.GetField(0)));
            Assert.Equal(ber, Save(seq));
        }

        [Fact]
        public void StreamingWriterEncodesTagsAndIntegersInDer()
        {
            var ms = new MemoryStream();
            SBASN1.__Global.asn1WriteFunc = (s, d, size, off) => ms.Write(d, off, size);
            // Class 2 is context-specific (0x80). Tag 30 fits the low form (9E), 31 needs 1F and
            // then the number (9F 1F), and 200 needs base-128 digits 81 48.
            foreach (byte tag in new byte[] { 30, 31, 200 })
                Assert.True(SBASN1.__Global.asn1AddTag(null, 2, false, tag, 0, null, false, 0));
            // a big-endian INTEGER 00 00 7F
            Assert.True(SBASN1.__Global.asn1AddTag(null, 0, false, 2, 3, new byte[] { 0, 0, 0x7F }, false, 0));
            Assert.Equal(Hex("9E00" + "9F1F00" + "9F814800" + "02017F"), ms.ToArray());
        }

        [Theory]
        [InlineData(0, "00")]
        [InlineData(127, "7F")]
        [InlineData(128, "0080")]
        [InlineData(int.MaxValue, "7FFFFFFF")]
        public void IntegersInAndOut(int value, string content)
        {
            var tag = new TElASN1SimpleTag();
            SBASN1Tree.__Global.ASN1WriteInteger(tag, value);
            Assert.Equal(Hex(content), tag.Content);
            Assert.Equal(value, SBASN1Tree.__Global.ASN1ReadInteger(tag));
            // A saved simple tag is its id 02, a one-byte length and the content.
            Assert.Equal(new byte[] { 2, (byte)tag.Content.Length }.Concat(tag.Content), Save(tag));
        }
    }

    public class NamePemTests
    {
        [Fact]
        public void NameLoadsAndSavesAsDer()
        {
            byte[] der = Hex(NameDer);
            var tree = new TElASN1ConstrainedTag();
            Assert.True(tree.LoadFromBuffer(der));
            var rdn = new SBRDN.TElRelativeDistinguishedName();
            // The root's child 0 is the element that holds the attribute pairs, loaded in order.
            Assert.True(rdn.LoadFromTag((TElASN1ConstrainedTag)tree.GetField(0)));
            Assert.Equal(2, rdn.Count);
            Assert.Equal("Alice", Encoding.ASCII.GetString(rdn[0]));
            // Tags keep each value's string type: 0x13 is PrintableString and 0x0C is UTF8String.
            Assert.Equal(0x13, rdn.get_Tags(0));
            Assert.Equal("Org", Encoding.ASCII.GetString(rdn[1]));
            Assert.Equal(0x0C, rdn.get_Tags(1));
            // IndexOf matches on the attribute OID bytes and returns -1 when none match.
            Assert.Equal(1, rdn.IndexOf(new byte[] { 0x55, 0x04, 0x0A }));
            Assert.Equal(-1, rdn.IndexOf(new byte[] { 0x55, 0x04, 0x07 }));

            var copy = new SBRDN.TElRelativeDistinguishedName();
            copy.Add(new byte[] { 0x55, 0x04, 0x03 }, Encoding.ASCII.GetBytes("Alice"), 0x13);
            copy.Add(new byte[] { 0x55, 0x04, 0x0A }, Encoding.ASCII.GetBytes("Org"), 0x0C);
            var outTag = new TElASN1ConstrainedTag();
            // Adding the same OIDs, values and tags in the same order must save the identical DER.
            Assert.True(copy.SaveToTag(outTag));
            Assert.Equal(der, Save(outTag));
        }

        [Fact]
        public void BytesToKeyMatchesOpenSsl()
        {
            // openssl enc -aes-256-cbc -pass pass:secret -S 0102030405060708 -P -md md5
            var m = typeof(SBPEM.__Global).GetMethod("BytesToKey", BindingFlags.NonPublic | BindingFlags.Static);
            byte[] keyIv = (byte[])m.Invoke(null, new object[] { Encoding.ASCII.GetBytes("secret"), Hex("0102030405060708"), 48 });
            Assert.Equal(Hex("C9E5A1BD216DBE1317E230CEF48F38EE7F0E17AD64022144BCCEC4A1AA2879AB" + "E24B32BBBC4EF02ECBCB6576523AD893"), keyIv);
            var hex = typeof(SBPEM.__Global).GetMethod("HexStringToBuffer", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(new byte[] { 0x0A, 0x1B, 0xFF }, (byte[])hex.Invoke(null, new object[] { "0A1BFF" }));
            // An odd number of hex digits yields an empty array, not a partial one.
            Assert.Empty((byte[])hex.Invoke(null, new object[] { "ABC" }));
        }
    }
}
