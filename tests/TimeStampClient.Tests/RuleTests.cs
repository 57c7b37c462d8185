/*
 * Checks the rules behind the jobs by calling TsrAnalyzer, Revocation and TsaHttpClient directly,
 * with real responses from the shared TsaStub fixture. Request builds a SHA-256 request over
 * random bytes with a random nonce and a certificate request, optionally with a policy. Send posts
 * it and returns the body, Analyze runs the analyzer with or without a request to compare against,
 * and Item picks one named report line. Signer splits a response's embedded certificates into the
 * signing one and the other one, which the revocation tests use as its issuer. Tests that need an
 * endpoint that is dead, silent or answers with a foreign key open their own loopback listeners.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Xunit;

namespace TimeStampClient.Tests
{
    /// <summary>
    /// The rules that the jobs rest on, through TsrAnalyzer, Revocation and TsaHttpClient as the
    /// form calls them.
    /// </summary>
    public class RuleTests : IClassFixture<TsaStub>
    {
        private readonly TsaStub _stub;

        public RuleTests(TsaStub stub)
        {
            _stub = stub;
        }

        private static TimeStampRequest Request(string policy = null)
        {
            var gen = new TimeStampRequestGenerator();
            // Asking for the certificate makes the server embed certificates in the token, which
            // Signer depends on.
            gen.SetCertReq(true);
            if (policy != null)
                gen.SetReqPolicy(new DerObjectIdentifier(policy));
            var oid = Oids.HashOid("SHA256");
            // The imprint hashes 16 random bytes. The nonce is 8 random bytes read as a
            // non-negative BigInteger (sign 1), so every request differs from the next.
            return gen.Generate(oid, Oids.Hash(oid, Oids.RandomBytes(16)), new BigInteger(1, Oids.RandomBytes(8)));
        }

        private static byte[] Send(string url, TimeStampRequest request)
        {
            // No username or password and a 30-second timeout; blocking on Result keeps the helper
            // synchronous.
            return TsaHttpClient.PostAsync(url, request.GetEncoded(), null, null, 30, CancellationToken.None).Result.Body;
        }

        private static AnalysisResult Analyze(byte[] data, TimeStampRequest request = null)
        {
            // A null request makes the analysis run on the data alone, with no comparison to a
            // request.
            return TsrAnalyzer.AnalyzeAsync(data, request, false, CancellationToken.None).Result;
        }

        private static ReportItem Item(AnalysisResult r, string name)
        {
            // Single throws if the name is missing or repeated, so every lookup also asserts that
            // the line appears exactly once.
            return r.Items.Single(i => i.Name == name);
        }

        private static X509Certificate Signer(byte[] response, out X509Certificate ca)
        {
            var token = new TimeStampResponse(response).TimeStampToken;
            var certs = token.GetCertificates().EnumerateMatches(null).ToList();
            // The token must carry exactly two certificates: the one SignerID matches and one
            // other, which is taken as the CA.
            ca = certs.Single(c => !token.SignerID.Match(c));
            return certs.Single(c => token.SignerID.Match(c));
        }

        [Fact]
        public void RejectionShowsItsFailureInfo()
        {
            // The server refuses this policy and answers with status 2 and no token.
            var request = Request("1.2.3.4");
            var r = Analyze(Send(_stub.Url, request), request);
            Assert.Equal(2, r.Status);
            Assert.False(r.HasToken);
            Assert.Equal(Level.Error, Item(r, "PKIStatus").Level);
            Assert.Contains("unacceptedPolicy", Item(r, "Failure info").Value);
            // The missing token is only an Info line, so the status line alone carries the
            // failure.
            Assert.Equal(Level.Info, Item(r, "Time stamp token").Level);
        }

        [Fact]
        public void Base64AndPemAreDecoded()
        {
            var response = Send(_stub.Url, Request());
            // Base64 with line breaks, and the same text inside PEM-style armour, must both decode
            // back to the response.
            var base64 = Convert.ToBase64String(response, Base64FormattingOptions.InsertLineBreaks);
            foreach (var text in new[] { base64, "-----BEGIN TIMESTAMP RESPONSE-----\n" + base64 + "\n-----END TIMESTAMP RESPONSE-----\n" })
            {
                var r = Analyze(Encoding.ASCII.GetBytes(text));
                Assert.Equal(0, r.Status);
                Assert.True(r.HasToken);
                Assert.True(r.SignatureValid);
            }
        }

        [Fact]
        public void DataThatIsNeitherResponseNorTokenIsAFormatError()
        {
            // Bytes that are neither a response nor a token must give a Format error and no token.
            var r = Analyze(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00 });
            Assert.False(r.HasToken);
            Assert.Equal(Level.Error, Item(r, "Format").Level);
            Assert.Contains("neither a time stamp response nor a time stamp token", Item(r, "Format").Value);
        }

        [Fact]
        public void BareTokenIsAnalysedAsGranted()
        {
            var request = Request();
            var token = new TimeStampResponse(Send(_stub.Url, request)).TimeStampToken;
            // Only the token's own encoding is analysed. It still counts as granted, and its
            // imprint must equal the one the request sent.
            var r = Analyze(token.GetEncoded());
            Assert.StartsWith("A bare time stamp token", Item(r, "Format").Value);
            Assert.Equal(0, r.Status);
            Assert.True(r.SignatureValid);
            Assert.Equal(request.GetMessageImprintDigest(), r.Imprint);
        }

        [Fact]
        public void ResponseToAnotherRequestIsFlagged()
        {
            var response = Send(_stub.Url, Request());
            // Two separate Request calls differ in imprint and nonce, so the analyzer must flag
            // both.
            var r = Analyze(response, Request());
            Assert.Equal(Level.Error, Item(r, "Matches the request").Level);
            Assert.Equal("NO", Item(r, "Imprint matches the request").Value);
            Assert.Contains("DIFFERENT from the request", Item(r, "Nonce").Value);
        }

        [Fact]
        public void IssuerIsDownloadedThroughAiaWhenTheResponseLacksIt()
        {
            X509Certificate ca;
            var signer = Signer(Send(_stub.Url, Request()), out ca);
            // The candidate list holds only the signer, so the CA can come only from the download
            // through the signer's AIA URL, which the server answers.
            var issuer = Revocation.FindIssuerAsync(signer, new[] { signer }, CancellationToken.None).Result;
            Assert.Equal(ca, issuer);
        }

        [Fact]
        public void RevocationWithoutIssuerOrWithoutUrls()
        {
            X509Certificate ca;
            var signer = Signer(Send(_stub.Url, Request()), out ca);

            // Checking the CA against itself must give a single Warn line, since no revocation
            // source is found for it.
            var items = Revocation.CheckAsync(ca, ca, DateTime.UtcNow, CancellationToken.None).Result;
            Assert.Equal("Revocation info", items.Single().Name);
            Assert.Equal(Level.Warn, items.Single().Level);

            // With no issuer an Issuer line comes first, and the CRL check still ends Ok.
            items = Revocation.CheckAsync(signer, null, DateTime.UtcNow, CancellationToken.None).Result;
            Assert.Equal(new[] { "Issuer certificate", "CRL" }, items.Select(i => i.Name));
            Assert.Equal(Level.Ok, items[1].Level);
        }

        [Fact]
        public void UnreachableResponderAndCrlLeaveTheStatusUnknown()
        {
            X509Certificate signer, ca;
            int port;
            // The server is disposed once the signer is in hand, so nothing answers on its port
            // any more.
            using (var stub = new TsaStub())
            {
                signer = Signer(Send(stub.Url, Request()), out ca);
                port = stub.Port;
            }
            var items = Revocation.CheckAsync(signer, ca, DateTime.UtcNow, CancellationToken.None).Result;
            // Unreachable sources must give Warn with status UNKNOWN, never Error and never good.
            Assert.All(items, i => Assert.Equal(Level.Warn, i.Level));
            Assert.Contains("no answer, revocation status UNKNOWN", items.Single(i => i.Name == "OCSP").Value);
            Assert.Contains("could not be downloaded, revocation status UNKNOWN", items.Single(i => i.Name == "CRL").Value);

            // A responder at the same address that answers GOOD under a key the issuer never named
            var keys = GeneratorUtilities.GetKeyPairGenerator("RSA");
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            var other = keys.GenerateKeyPair();
            var listener = new HttpListener();
            // Listening on the dead server's port routes the signer's OCSP and CRL URLs to this
            // listener.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                var answering = Task.Run(() =>
                {
                    // The OCSP request, then the CRL download
                    for (var n = 0; n < 2; n++)
                    {
                        var context = listener.GetContext();
                        // POST carries the OCSP request; the CRL GET gets a 404.
                        if (context.Request.HttpMethod == "POST")
                        {
                            var body = new MemoryStream();
                            context.Request.InputStream.CopyTo(body);
                            // The reply echoes the requested certificate ID with GOOD but is
                            // signed by a freshly generated key, so its signature must fail
                            // against the issuer.
                            var gen = new BasicOcspRespGenerator(other.Public);
                            gen.AddResponse(new OcspReq(body.ToArray()).GetRequestList()[0].GetCertID(), CertificateStatus.Good);
                            var answer = new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful,
                                gen.Generate("SHA256WithRSA", other.Private, null, DateTime.UtcNow)).GetEncoded();
                            context.Response.OutputStream.Write(answer, 0, answer.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 404;
                        }
                        context.Response.Close();
                    }
                });
                items = Revocation.CheckAsync(signer, ca, DateTime.UtcNow, CancellationToken.None).Result;
                // Waiting makes sure both requests were served before the listener stops.
                answering.Wait();
                Assert.Equal(Level.Warn, items.Single(i => i.Name == "OCSP").Level);
                Assert.Contains("the response signature is NOT valid, revocation status UNKNOWN", items.Single(i => i.Name == "OCSP").Value);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void TimeoutIsAnErrorWhileCancelIsCancel()
        {
            // Port 0 picks a free port. The listener accepts connections but never replies, so
            // only the timeout or the token can end the call.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/tsa";
                var body = Request().GetEncoded();
                var timeout = Assert.ThrowsAny<Exception>(() =>
                    TsaHttpClient.PostAsync(url, body, null, null, 1, CancellationToken.None).GetAwaiter().GetResult());
                // A 1-second timeout must surface as some exception other than
                // OperationCanceledException, so callers can tell a timeout from a user cancel.
                Assert.IsNotAssignableFrom<OperationCanceledException>(timeout);
                // A token cancelled after 500 ms, well before the 30-second timeout, must surface
                // as OperationCanceledException.
                using (var cts = new CancellationTokenSource(500))
                    Assert.ThrowsAny<OperationCanceledException>(() =>
                        TsaHttpClient.PostAsync(url, body, null, null, 30, cts.Token).GetAwaiter().GetResult());
            }
            finally
            {
                silent.Stop();
            }
        }

        [Fact]
        public void ToTextRendersSectionsAndMarkers()
        {
            // The sections are interleaved, so ToText must group items by section in first-seen
            // order (A, then B), keep item order within each section and put a blank line between
            // sections.
            var items = new List<ReportItem>
            {
                new ReportItem("A", "one", "1", Level.Ok),
                new ReportItem("B", "two", "2", Level.Warn),
                new ReportItem("A", "three", "3", Level.Error),
                new ReportItem("B", "four", "4", Level.Info)
            };
            var n = Environment.NewLine;
            // Each level has a fixed four-character marker; Info gets a blank one.
            Assert.Equal("== A ==" + n + "[ OK ] one: 1" + n + "[FAIL] three: 3" + n + n +
                         "== B ==" + n + "[WARN] two: 2" + n + "[    ] four: 4" + n, TsrAnalyzer.ToText(items));
        }
    }
}
