/*
 * Parses a time stamp response or a bare token, given as DER, Base64 or PEM, and builds an
 * AnalysisResult that holds a list of report items. Each item has a section, a name, a value and a
 * level. AnalyzeAsync drives the work: it decodes the input, reports the PKIStatus, and then calls
 * ReportInfo, ReportQcStatements and ReportCertificatesAsync in that order. The order matters
 * because ReportInfo stores the imprint algorithm and the generation time on the result, and the
 * certificate, chain and revocation steps read those values. When the signer certificate is not
 * embedded in the token, the certificate, chain and revocation reports are skipped. ToText renders
 * the finished items grouped by section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace TimeStampClient
{
    /// <summary>
    /// Decodes a time stamp response and its token and produces a line by line report of everything
    /// relevant: status, token content, the TSA certificate, the signature and the chain.
    /// </summary>
    public static class TsrAnalyzer
    {
        // id-pe-qcStatements
        private static readonly DerObjectIdentifier QcStatementsOid = X509Extensions.QCStatements;
        /// <summary>
        /// ReportEss looks up these two signed attribute identifiers in the token. When both are
        /// present, the V2 attribute takes precedence and the legacy one is only noted.
        /// </summary>
        private static readonly DerObjectIdentifier EssSigningCert = PkcsObjectIdentifiers.IdAASigningCertificate;   // RFC 2634
        private static readonly DerObjectIdentifier EssSigningCertV2 = PkcsObjectIdentifiers.IdAASigningCertificateV2; // RFC 5816

        /// <summary>
        /// Used to flag a SHA-1 signature digest and an ESSCertIDv2 hashed with SHA-1. It is also
        /// the fixed hash algorithm that CompareCertHash uses for the legacy ESSCertID.
        /// </summary>
        private const string Sha1Oid = "1.3.14.3.2.26";
        /// <summary>
        /// Extended key usage value that ReportSignerCertificate looks for and prints as
        /// "timeStamping" instead of the raw OID.
        /// </summary>
        private const string TimeStampingOid = "1.3.6.1.5.5.7.3.8";

        /// <summary>
        /// Maps both statement OIDs and QcType member OIDs to labels for ReportQcSequence. A
        /// statement OID missing from this table is reported as "Unknown statement", and an
        /// unlisted QcType member is printed as its raw OID.
        /// </summary>
        private static readonly Dictionary<string, string> QcNames = new Dictionary<string, string>
        {
            { "0.4.0.1862.1.1", "QcCompliance (qualified certificate)" },
            { "0.4.0.1862.1.2", "QcLimitValue" },
            { "0.4.0.1862.1.3", "QcRetentionPeriod" },
            { "0.4.0.1862.1.4", "QcSSCD (qualified signature creation device)" },
            { "0.4.0.1862.1.5", "QcPDS (PKI disclosure statements)" },
            { "0.4.0.1862.1.6", "QcType" },
            { "0.4.0.19422.1.1", "esi4-qtstStatement-1 (qualified electronic time stamp)" },
            { "0.4.0.1862.1.6.1", "id-etsi-qct-esign (electronic signature)" },
            { "0.4.0.1862.1.6.2", "id-etsi-qct-eseal (electronic seal)" },
            { "0.4.0.1862.1.6.3", "id-etsi-qct-web (website authentication)" }
        };

        /// <summary>
        /// Keys are bit positions in the PKIFailureInfo BIT STRING, where bit 0 is the most
        /// significant bit of the first byte. Bits with no entry are never named; if none of the
        /// set bits are listed, the raw bytes are printed in hex.
        /// </summary>
        private static readonly Dictionary<int, string> FailBits = new Dictionary<int, string>
        {
            { 0, "badAlg (unrecognized or unsupported hash algorithm)" },
            { 2, "badRequest (transaction not permitted or supported)" },
            { 5, "badDataFormat (the data submitted has the wrong format)" },
            { 14, "timeNotAvailable (the TSA's time source is not available)" },
            { 15, "unacceptedPolicy (the requested TSA policy is not supported)" },
            { 16, "unacceptedExtension (the requested extension is not supported)" },
            { 17, "addInfoNotAvailable (the additional information requested could not be understood or is not available)" },
            { 25, "systemFailure (the request cannot be handled due to system failure)" }
        };

        /// <summary>
        /// The array index equals the PKIStatus value, so StatusNames[2] is "rejection". Values
        /// outside 0..5 are shown as "unknown".
        /// </summary>
        private static readonly string[] StatusNames = { "granted", "grantedWithMods", "rejection", "waiting", "revocationWarning", "revocationNotification" };

        /// <summary>
        /// Section titles. ToText groups items by these exact strings, so items that share a title
        /// end up under one heading even when they were added at different times.
        /// </summary>
        private const string SecStatus = "Response status";
        private const string SecInfo = "Time stamp info";
        private const string SecQc = "qcStatements (ETSI EN 319 422)";
        private const string SecSig = "Signature";
        private const string SecEss = "Signing certificate attribute";
        private const string SecChain = "Certificate chain";
        private const string SecCert = "TSA certificate";

        /// <summary>
        /// Analyzes a response (or a bare token). <paramref name="request"/> may be null.
        /// </summary>
        public static async Task<AnalysisResult> AnalyzeAsync(byte[] data, TimeStampRequest request,
            bool checkRevocation, System.Threading.CancellationToken ct)
        {
            // Every check appends to this result. Early returns still hand back whatever was
            // collected up to that point.
            var r = new AnalysisResult();
            // Input that already starts with a DER SEQUENCE tag passes through unchanged; only
            // text input is converted.
            data = DecodeIfBase64(data);

            TimeStampResponse tsResp = null;
            TimeStampToken token = null;
            try
            {
                // The wrapped TimeStampResp form is tried first. If it fails, the exception is
                // kept so its message can be reported when the bare token parse also fails.
                tsResp = new TimeStampResponse(data);
            }
            catch (Exception respEx)
            {
                // Not a response: maybe it is a bare token
                try
                {
                    // Fallback for a plain CMS SignedData token, for example one pulled out of a
                    // signed document, which has no status wrapper.
                    token = new TimeStampToken(new CmsSignedData(data));
                    r.Add(SecStatus, "Format", "A bare time stamp token (CMS SignedData) without the PKIStatus wrapper", Level.Info);
                    // A bare token has no PKIStatus, so it is recorded as granted (0). The
                    // tsResp-only block below is skipped because tsResp stays null.
                    r.Status = 0;
                }
                catch (Exception)
                {
                    // Both parse attempts failed. Only the first exception's message is shown, and
                    // no token sections are produced.
                    r.Add(SecStatus, "Format", "The data is neither a time stamp response nor a time stamp token: " + respEx.Message, Level.Error);
                    return r;
                }
            }

            if (tsResp != null)
            {
                r.Status = tsResp.Status;
                r.StatusString = tsResp.GetStatusString() ?? string.Empty;
                // Any status outside the StatusNames range is printed as "unknown" rather than
                // throwing.
                var statusName = r.Status >= 0 && r.Status < StatusNames.Length ? StatusNames[r.Status] : "unknown";
                // Only granted (0) and grantedWithMods (1) count as success. The line level is
                // then Ok for 0, Warn for 1 and Error for everything else.
                var ok = r.Status == 0 || r.Status == 1;
                r.Add(SecStatus, "PKIStatus", r.Status + " (" + statusName + ")",
                    ok ? (r.Status == 0 ? Level.Ok : Level.Warn) : Level.Error);
                // The free text is Info on success and Error otherwise, matching how the status
                // itself was judged.
                if (!string.IsNullOrEmpty(r.StatusString))
                {
                    r.Add(SecStatus, "Status text", r.StatusString, ok ? Level.Info : Level.Error);
                }

                // A failInfo is reported whenever the server sent one, even alongside a success
                // status.
                var failInfo = tsResp.GetFailInfo();
                if (failInfo != null)
                {
                    var bits = new List<string>();
                    // Example: a set bit 14 lives in fb[14 / 8] = fb[1] under the mask 0x80 >> (14
                    // % 8) = 0x02, so a second byte of 0x02 yields "timeNotAvailable". The length
                    // check skips bits that lie beyond a short BIT STRING.
                    byte[] fb = failInfo.GetBytes();
                    foreach (var kv in FailBits)
                    {
                        if (kv.Key / 8 < fb.Length && (fb[kv.Key / 8] & (0x80 >> (kv.Key % 8))) != 0)
                        {
                            bits.Add(kv.Value);
                        }
                    }
                    r.Add(SecStatus, "Failure info", bits.Count > 0 ? string.Join("; ", bits) : Oids.Hex(fb), Level.Error);
                }

                // A rejection normally carries no token, so its absence is only Info there. A
                // success status with no token is an Error.
                token = tsResp.TimeStampToken;
                if (token == null)
                {
                    r.Add(SecStatus, "Time stamp token", "Missing: the server did not grant the request", ok ? Level.Error : Level.Info);
                    return r;
                }

                // Request matching is only possible when the caller kept the original request;
                // with a null request this check is silently absent.
                if (request != null)
                {
                    try
                    {
                        // Any mismatch found by the library surfaces as an exception, and its
                        // message becomes the Error line.
                        tsResp.Validate(request);
                        r.Add(SecStatus, "Matches the request", "Imprint, nonce, policy and algorithm match the request", Level.Ok);
                    }
                    catch (Exception vex)
                    {
                        r.Add(SecStatus, "Matches the request", vex.Message, Level.Error);
                    }
                }
            }

            // From here on a token exists, whether it was unwrapped from the response or parsed
            // bare.
            r.Token = token;
            r.HasToken = true;
            // ReportInfo must run before ReportCertificatesAsync because it fills r.ImprintOid and
            // r.GenTimeUtc, which are used for the digest comparison, the certificate validity
            // period, the chain verification time and the revocation time.
            ReportInfo(r, token, request);
            ReportQcStatements(r, token);
            await ReportCertificatesAsync(r, token, checkRevocation, ct);
            return r;
        }

        /// <summary>
        /// Returns a DER byte array when the input is Base64 or PEM text that decodes to something
        /// starting with the SEQUENCE tag 0x30. Otherwise it returns the input untouched, so a
        /// decode failure never hides the original bytes from the parsers.
        /// </summary>
        private static byte[] DecodeIfBase64(byte[] data)
        {
            // Null and empty input are passed on as they are, and so is input that already looks
            // like DER.
            if (data == null || data.Length == 0 || data[0] == 0x30)
            {
                return data;
            }
            try
            {
                // Trim removes surrounding whitespace and newlines, because
                // Convert.FromBase64String is strict about what it accepts.
                string s = Encoding.ASCII.GetString(data).Trim();
                // For PEM, every header and footer line beginning with dashes is dropped and the
                // remaining lines are joined. Trimming each line also strips the '\r' left behind
                // by CRLF endings.
                if (s.StartsWith("-----"))
                {
                    // PEM
                    s = string.Join(string.Empty, s.Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim()));
                }
                byte[] raw = Convert.FromBase64String(s);
                // Decoded bytes that do not start with a SEQUENCE are not accepted as DER, and the
                // caller gets the original data back.
                if (raw.Length > 0 && raw[0] == 0x30)
                {
                    return raw;
                }
            }
            catch { }
            return data;
        }

        /// <summary>
        /// Adds the TSTInfo fields to the report and stores imprint, serial, policy, time and TSA
        /// name on the result. Every comparison with the request is skipped when request is null.
        /// </summary>
        private static void ReportInfo(AnalysisResult r, TimeStampToken token, TimeStampRequest request)
        {
            var info = token.TimeStampInfo;
            r.Add(SecInfo, "Version", info.TstInfo.Version.Value.ToString(), Level.Info);
            r.Policy = info.Policy;
            r.Add(SecInfo, "Policy", info.Policy, Level.Info);
            if (request != null && request.ReqPolicy != null)
            {
                // Policies are compared as OID strings. A server answering with another policy
                // only gets a Warn, not an Error.
                r.Add(SecInfo, "Requested policy", request.ReqPolicy + (request.ReqPolicy == info.Policy ? " (same)" : " (the server answered with a different one)"),
                    request.ReqPolicy == info.Policy ? Level.Ok : Level.Warn);
            }
            r.ImprintOid = info.MessageImprintAlgOid;
            r.Imprint = info.GetMessageImprintDigest();
            r.Add(SecInfo, "Hash algorithm (request)", Oids.Name(info.MessageImprintAlgOid) + " (" + info.MessageImprintAlgOid + ")", Level.Info);
            r.Add(SecInfo, "Message imprint", Oids.Hex(r.Imprint), Level.Info);
            r.SerialNumber = info.SerialNumber.ToString();
            // The serial is printed in decimal and upper-case hex, for example 255 becomes "255
            // (0xFF)".
            r.Add(SecInfo, "Serial number", info.SerialNumber + "  (0x" + info.SerialNumber.ToString(16).ToUpperInvariant() + ")", Level.Info);

            r.GenTimeUtc = info.GenTime; // already UTC
            // The time string is taken from the ASN.1 GeneralizedTime, so any fractional seconds
            // the TSA encoded are shown exactly as sent.
            string genTime = info.TstInfo.GenTime.TimeString;
            r.Add(SecInfo, "Time (UTC)", genTime + "   (local: " + info.GenTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + ")", Level.Info);
            // A positive skew means the token time is earlier than this machine's clock.
            var skew = DateTime.UtcNow - info.GenTime;
            if (request != null)
            {
                // With a request, the token is assumed to be fresh, so the gap is read as clock
                // difference; anything beyond 60 seconds either way is a Warn.
                r.Add(SecInfo, "Difference from this PC clock", skew.TotalSeconds.ToString("F1") + " s",
                    Math.Abs(skew.TotalSeconds) > 60 ? Level.Warn : Level.Info);
            }
            else
            {
                // Without a request, the gap is shown as the token's age. Once it reaches a day
                // the days are included, so 26 hours shows as "1.02:00:00".
                r.Add(SecInfo, "Age of the time stamp", skew.ToString(skew.TotalDays >= 1 ? "d\\.hh\\:mm\\:ss" : "hh\\:mm\\:ss"), Level.Info);
            }

            var acc = info.Accuracy;
            if (acc == null)
            {
                r.Add(SecInfo, "Accuracy", "Not present", Level.Info);
            }
            else
            {
                var sb = new StringBuilder();
                // Each present unit is appended with a trailing "; ", which TrimEnd then strips.
                // For example, seconds 1 and millis 500 give "1 s; 500 ms".
                if (acc.Seconds != null) sb.Append(acc.Seconds.Value + " s; ");
                if (acc.Millis != null) sb.Append(acc.Millis.Value + " ms; ");
                if (acc.Micros != null) sb.Append(acc.Micros.Value + " us; ");
                r.Add(SecInfo, "Accuracy", sb.Length == 0 ? "Present but empty" : sb.ToString().TrimEnd(' ', ';'), Level.Info);
            }

            r.Add(SecInfo, "Ordering", info.IsOrdered ? "true" : "false / not present", Level.Info);

            if (info.Nonce == null)
            {
                // A nonce that the request carried but the response lacks is an Error; otherwise
                // its absence is just Info.
                r.Add(SecInfo, "Nonce", request != null && request.Nonce != null ? "MISSING in the response (it was in the request)" : "Not present",
                    request != null && request.Nonce != null ? Level.Error : Level.Info);
            }
            else
            {
                string match = string.Empty;
                Level level = Level.Info;
                if (request != null && request.Nonce != null)
                {
                    // The nonce is compared as a whole value through Equals, not as bytes.
                    bool same = request.Nonce.Equals(info.Nonce);
                    match = same ? "  (matches the request)" : "  (DIFFERENT from the request)";
                    level = same ? Level.Ok : Level.Error;
                }
                r.Add(SecInfo, "Nonce", info.Nonce + match, level);
            }

            if (info.Tsa != null)
            {
                // A directoryName is printed as an X.500 name. Other choices use their ASN.1 text.
                r.TsaName = info.Tsa.TagNo == GeneralName.DirectoryName
                    ? X509Name.GetInstance(info.Tsa.Name).ToString()
                    : info.Tsa.ToString();
                r.Add(SecInfo, "TSA name (tsa field)", r.TsaName, Level.Info);
            }
            else
            {
                r.Add(SecInfo, "TSA name (tsa field)", "Not present", Level.Info);
            }

            // Both the digest bytes and the hash algorithm OID must match for "Yes". A correct
            // digest under another algorithm OID still reports "NO".
            if (request != null && request.GetMessageImprintDigest() != null)
            {
                bool same = request.GetMessageImprintDigest().SequenceEqual(r.Imprint) &&
                            request.MessageImprintAlgOid == info.MessageImprintAlgOid;
                r.Add(SecInfo, "Imprint matches the request", same ? "Yes" : "NO", same ? Level.Ok : Level.Error);
            }
        }

        /// <summary>
        /// Walks the TSTInfo extensions. The qcStatements extension is decoded and expanded under
        /// the qc section, and every other extension is listed under the info section with its size
        /// only.
        /// </summary>
        private static void ReportQcStatements(AnalysisResult r, TimeStampToken token)
        {
            bool found = false;
            // A token without extensions still ends up with a "Not present" qc line because found
            // stays false.
            var extensions = token.TimeStampInfo.TstInfo.Extensions;
            if (extensions != null)
            {
                foreach (var oid in extensions.ExtensionOids)
                {
                    var ext = extensions.GetExtension(oid);
                    if (oid.Equals(QcStatementsOid))
                    {
                        found = true;
                        r.Add(SecQc, "qcStatements in TSTInfo", "Present" + (ext.IsCritical ? " (critical)" : ""), Level.Ok);
                        try
                        {
                            // The extension value is an OCTET STRING that wraps the DER of the
                            // qcStatements SEQUENCE, so it is parsed a second time. Malformed
                            // content becomes a Warn line instead of aborting the report.
                            var seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(ext.Value.GetOctets()));
                            ReportQcSequence(r, seq, true);
                        }
                        catch (Exception ex)
                        {
                            r.Add(SecQc, "Decoding", ex.Message, Level.Warn);
                        }
                    }
                    else
                    {
                        r.Add(SecInfo, "Extension " + oid.Id, (ext.IsCritical ? "critical, " : "") + ext.Value.GetOctets().Length + " bytes", Level.Info);
                    }
                }
            }
            if (!found)
            {
                r.Add(SecQc, "qcStatements in TSTInfo", "Not present", Level.Info);
            }
        }

        /// <summary>
        /// Each element is a QCStatement SEQUENCE: an OID followed by optional data. Only the
        /// QcType and QcRetentionPeriod data are decoded. The tstInfo flag chooses how the final
        /// qualified verdict is reported.
        /// </summary>
        private static void ReportQcSequence(AnalysisResult r, Asn1Sequence seq, bool tstInfo)
        {
            bool qualified = false;
            foreach (Asn1Encodable e in seq)
            {
                // A non-SEQUENCE element, or one whose first item is not an OID, throws here. That
                // exception reaches the caller's try block and ends the loop.
                var qc = Asn1Sequence.GetInstance(e);
                string id = DerObjectIdentifier.GetInstance(qc[0]).Id;
                if (!QcNames.TryGetValue(id, out string name))
                {
                    name = "Unknown statement";
                }
                string extra = string.Empty;
                if (qc.Count > 1)
                {
                    // A malformed optional part is ignored, and the statement is still listed
                    // without the extra text.
                    try
                    {
                        if (id == "0.4.0.1862.1.6")
                        {
                            // QcType carries a SEQUENCE of type OIDs. Each is mapped through
                            // QcNames, and unlisted ones are kept as raw OIDs.
                            var types = Asn1Sequence.GetInstance(qc[1]).Cast<Asn1Encodable>()
                                .Select(t => DerObjectIdentifier.GetInstance(t).Id)
                                .Select(oid => QcNames.TryGetValue(oid, out string n) ? n : oid);
                            extra = ": " + string.Join(", ", types);
                        }
                        else if (id == "0.4.0.1862.1.3")
                        {
                            extra = ": " + DerInteger.GetInstance(qc[1]).Value + " years";
                        }
                    }
                    catch { }
                }
                // The esi4-qtstStatement-1 entry in QcNames is the only statement that sets the
                // qualified flag, and it is the only one shown as Ok.
                if (id == "0.4.0.19422.1.1") qualified = true;
                r.Add(SecQc, id, name + extra, id == "0.4.0.19422.1.1" ? Level.Ok : Level.Info);
            }
            // For the token, a verdict is always written, with a Warn when the statement is
            // absent. For the certificate, a line appears only when the statement is found, so a
            // missing statement there adds nothing.
            if (tstInfo)
            {
                r.Add(SecQc, "Qualified time stamp (eIDAS)", qualified ? "Yes: esi4-qtstStatement-1 is present" : "esi4-qtstStatement-1 is NOT present",
                    qualified ? Level.Ok : Level.Warn);
            }
            else if (qualified)
            {
                r.Add(SecQc, "Qualified time stamp (eIDAS)", "Yes: esi4-qtstStatement-1 is declared in the TSA certificate (not repeated in the token)", Level.Ok);
            }
        }

        /// <summary>
        /// Used for the numbered certificate list: the subject followed by its issuer.
        /// </summary>
        private static string CertLine(X509Certificate c)
        {
            return c.SubjectDN + "  [issuer: " + c.IssuerDN + "]";
        }

        /// <summary>
        /// Lists the embedded certificates, finds the signer, checks the ESS attribute, the signer
        /// info and the signature, then the signer certificate, the chain and, when requested,
        /// revocation. Everything after the signature checks needs the signer certificate.
        /// </summary>
        private static async Task ReportCertificatesAsync(AnalysisResult r, TimeStampToken token, bool checkRevocation, System.Threading.CancellationToken ct)
        {
            var certs = new List<X509Certificate>();
            try
            {
                // Passing a null selector returns every certificate in the token's store. Any
                // failure leaves the list empty, which is then reported as "None".
                certs.AddRange(token.GetCertificates().EnumerateMatches(null));
            }
            catch { }

            if (certs.Count == 0)
            {
                r.Add(SecChain, "Certificates in the response", "None (the server did not include its certificate; the request must set certReq or the server must be set to include it)", Level.Warn);
            }
            else
            {
                r.Add(SecChain, "Certificates in the response", certs.Count.ToString(), Level.Info);
                for (int i = 0; i < certs.Count; i++)
                {
                    r.Add(SecChain, "  #" + (i + 1), CertLine(certs[i]), Level.Info);
                }
            }

            // The signer
            X509Certificate signer = certs.FirstOrDefault(c => token.SignerID.Match(c));

            // This runs even when signer is null, so the attribute itself is still reported and
            // only the hash comparison is marked as impossible.
            ReportEss(r, token, signer);

            // CMS signer information
            try
            {
                var cms = token.ToCmsSignedData();
                // Only the first SignerInformation is inspected.
                var si = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
                r.Add(SecSig, "Signature digest algorithm", Oids.Name(si.DigestAlgorithmID.Algorithm.Id), Level.Info);
                r.Add(SecSig, "Signature algorithm", Oids.Name(si.SignatureAlgorithm.Algorithm.Id) + " (" + si.SignatureAlgorithm.Algorithm.Id + ")", Level.Info);
                if (si.DigestAlgorithmID.Algorithm.Id == Sha1Oid)
                {
                    r.Add(SecSig, "Weak digest", "The signature uses SHA-1", Level.Warn);
                }
                // This is Info only: signing with a digest other than the imprint algorithm is
                // allowed, so it is shown as a server setting rather than a fault.
                if (r.ImprintOid != null && si.DigestAlgorithmID.Algorithm.Id != r.ImprintOid)
                {
                    r.Add(SecSig, "Response hash algorithm", "The server signs with " + Oids.Name(si.DigestAlgorithmID.Algorithm.Id) +
                        " while the request used " + Oids.Name(r.ImprintOid) + " (server setting: Time Stamp Response Hash Algorithm)", Level.Info);
                }
                else
                {
                    r.Add(SecSig, "Response hash algorithm", "Same as the request", Level.Info);
                }

                var signed = si.SignedAttributes;
                // signed[...] returns null for an absent attribute, and that null is how
                // signingTime presence is told apart.
                r.Add(SecSig, "Signed attributes", signed == null ? "None" : signed.Count.ToString() +
                    " (signingTime " + (signed[CmsAttributes.SigningTime] == null ? "not present" : "present") + ")", Level.Info);
            }
            catch (Exception ex)
            {
                r.Add(SecSig, "Signer information", ex.Message, Level.Warn);
            }

            // Without the signer certificate there is no key to verify with, so the method returns
            // here. The TSA certificate, chain and revocation sections are then never written.
            if (signer == null)
            {
                r.SignatureError = "The signer certificate is not included in the response, the signature cannot be verified";
                r.Add(SecSig, SecSig, r.SignatureError, Level.Warn);
                return;
            }
            else
            {
                try
                {
                    var cms = token.ToCmsSignedData();
                    var si = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().First();
                    // This step checks only the cryptographic signature against the certificate's
                    // public key. The certificate rules are checked separately by token.Validate
                    // below.
                    bool ok = si.Verify(signer.GetPublicKey());
                    if (ok)
                    {
                        r.SignatureValid = true;
                        r.Add(SecSig, SecSig, "Valid (the token was not altered)", Level.Ok);
                    }
                    else
                    {
                        r.SignatureError = "The signature does not match the content";
                        r.Add(SecSig, SecSig, r.SignatureError, Level.Error);
                    }
                }
                catch (Exception ex)
                {
                    r.SignatureError = ex.Message;
                    r.Add(SecSig, SecSig, "Cannot be verified: " + ex.Message, Level.Error);
                }

                try
                {
                    // Validate throws on the first failed rule, so only that one message is
                    // reported even if more rules would fail.
                    token.Validate(signer);
                    r.Add(SecSig, "RFC 3161 token validation", "Valid at the time stamp time (certificate validity, key usage and ESSCertID checked)", Level.Ok);
                }
                catch (Exception ex)
                {
                    r.Add(SecSig, "RFC 3161 token validation", ex.Message, Level.Error);
                }
            }

            ReportSignerCertificate(r, signer, certs);
            await ReportChainAsync(r, signer, certs, ct);

            if (checkRevocation)
            {
                try
                {
                    // An issuer lookup failure or a revocation failure becomes one Warn line.
                    // Cancellation is rethrown so the caller's token still stops the whole
                    // analysis.
                    var issuer = await Revocation.FindIssuerAsync(signer, certs, ct);
                    // Revocation is checked as of the token's generation time taken from TSTInfo,
                    // not the current time.
                    r.Items.AddRange(await Revocation.CheckAsync(signer, issuer, r.GenTimeUtc, ct));
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    r.Add("Revocation", "Check", ex.Message, Level.Warn);
                }
            }
        }

        /// <summary>
        /// Reports which signing certificate attribute the token uses and compares its hash with
        /// the signer certificate.
        /// </summary>
        private static void ReportEss(AnalysisResult r, TimeStampToken token, X509Certificate signer)
        {
            // A token with no signed attributes cannot carry either ESS attribute, so the report
            // is an Error.
            var attrs = token.SignedAttributes;
            if (attrs == null)
            {
                r.Add(SecEss, SecEss, "No signed attributes", Level.Error);
                return;
            }
            // When both forms are present, the V2 attribute is the one parsed and compared, and
            // the legacy form is only mentioned as present.
            var v2 = attrs[EssSigningCertV2];
            var v1 = attrs[EssSigningCert];
            if (v2 != null)
            {
                try
                {
                    var essv2 = SigningCertificateV2.GetInstance(v2.AttrValues[0]);
                    // Only the first ESSCertID in the list is compared against the signer.
                    var c = essv2.GetCerts()[0];
                    string h = c.HashAlgorithm.Algorithm.Id;
                    // An ESSCertIDv2 that itself uses SHA-1 gets a Warn, the same as the legacy
                    // attribute.
                    r.Add(SecEss, "Attribute", "ESSCertIDv2 (RFC 5816), hashed with " + Oids.Name(h), h == Sha1Oid ? Level.Warn : Level.Ok);
                    r.Add(SecEss, "Legacy ESSCertID (SHA-1)", v1 != null ? "Also present" : "Not used", Level.Info);
                    CompareCertHash(r, signer, h, c.GetCertHash());
                }
                catch (Exception ex)
                {
                    r.Add(SecEss, "ESSCertIDv2", ex.Message, Level.Warn);
                }
            }
            else if (v1 != null)
            {
                try
                {
                    var essv1 = Org.BouncyCastle.Asn1.Ess.SigningCertificate.GetInstance(v1.AttrValues[0]);
                    var c = essv1.GetCerts()[0];
                    r.Add(SecEss, "Attribute", "Legacy ESSCertID (RFC 2634 / RFC 3161), SHA-1", Level.Warn);
                    r.Add(SecEss, "Legacy ESSCertID (SHA-1)", "In use (server option: Use the legacy ESSCertID attribute)", Level.Info);
                    CompareCertHash(r, signer, Sha1Oid, c.GetCertHash());
                }
                catch (Exception ex)
                {
                    r.Add(SecEss, "ESSCertID", ex.Message, Level.Warn);
                }
            }
            else
            {
                r.Add(SecEss, "Attribute", "Neither ESSCertID nor ESSCertIDv2 is present", Level.Error);
            }
        }

        /// <summary>
        /// Hashes the signer's full DER encoding with the named algorithm and compares it byte for
        /// byte with the hash stored in the attribute. An unsupported algorithm surfaces as a Warn
        /// through the catch.
        /// </summary>
        private static void CompareCertHash(AnalysisResult r, X509Certificate signer, string hashOid, byte[] expected)
        {
            if (signer == null)
            {
                r.Add(SecEss, "Certificate hash", "Cannot be compared: signer certificate not included", Level.Warn);
                return;
            }
            try
            {
                var actual = Oids.Hash(hashOid, signer.GetEncoded());
                bool same = actual.SequenceEqual(expected);
                r.Add(SecEss, "Certificate hash", same ? "Matches the signer certificate" : "DOES NOT match the signer certificate", same ? Level.Ok : Level.Error);
            }
            catch (Exception ex)
            {
                r.Add(SecEss, "Certificate hash", ex.Message, Level.Warn);
            }
        }

        /// <summary>
        /// Reports the signer's identity, validity, key, key usages and certificate-level
        /// qcStatements. It is only called with a non-null signer.
        /// </summary>
        private static void ReportSignerCertificate(AnalysisResult r, X509Certificate signer, List<X509Certificate> all)
        {
            r.Add(SecCert, "Subject", signer.SubjectDN.ToString(), Level.Info);
            r.Add(SecCert, "Issuer", signer.IssuerDN.ToString(), Level.Info);
            r.Add(SecCert, "Serial number", signer.SerialNumber.ToString(16).ToUpperInvariant(), Level.Info);
            DateTime nb = signer.NotBefore;
            DateTime na = signer.NotAfter;
            // Both bounds are inclusive. A token generated exactly at NotAfter still counts as
            // inside the period.
            bool periodOk = r.GenTimeUtc >= nb && r.GenTimeUtc <= na;
            r.Add(SecCert, "Valid", nb.ToString("u") + "  ->  " + na.ToString("u") + (periodOk ? "" : "   (the time stamp is OUTSIDE this period)"),
                periodOk ? Level.Ok : Level.Error);
            // Expiry relative to now is only Info. What matters for the token is the period check
            // above, which uses the generation time.
            if (DateTime.UtcNow > na)
            {
                r.Add(SecCert, "Certificate expired", "The certificate has expired; the time stamp stays valid if it was issued inside the validity period and the certificate was not revoked", Level.Info);
            }

            try
            {
                // The certificate is loaded into the .NET type to read the key size. Any failure
                // here just leaves out the public key line.
                using (var cert = Oids.LoadCert(signer.GetEncoded()))
                {
                    var rsa = cert.GetRSAPublicKey();
                    var ec = cert.GetECDsaPublicKey();
                    if (rsa != null)
                    {
                        string v = "RSA " + rsa.KeySize + " bits";
                        // RSA keys below 2048 bits are a Warn.
                        r.Add(SecCert, "Public key", v, rsa.KeySize >= 2048 ? Level.Ok : Level.Warn);
                    }
                    else if (ec != null)
                    {
                        var ecPub = signer.GetPublicKey() as Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters;
                        // A named curve is shown through Oids.Name. A key without a named
                        // parameter set is labelled "explicit parameters".
                        string curve = ecPub != null && ecPub.PublicKeyParamSet != null ? Oids.Name(ecPub.PublicKeyParamSet.Id) : "explicit parameters";
                        string v = "ECDSA " + ec.KeySize + " bits (" + curve + ")";
                        // EC keys below 256 bits are a Warn.
                        r.Add(SecCert, "Public key", v, ec.KeySize >= 256 ? Level.Ok : Level.Warn);
                    }
                    else
                    {
                        r.Add(SecCert, "Public key", cert.PublicKey.Oid.FriendlyName, Level.Info);
                    }
                }
            }
            catch { }

            var ku = signer.GetKeyUsage();
            var critSet = signer.GetCriticalExtensionOids();
            bool kuCrit = critSet.Contains(X509Extensions.KeyUsage.Id);
            if (ku == null)
            {
                r.Add(SecCert, "Key usage", "Not present", Level.Warn);
            }
            else
            {
                // Index 0 of the key usage bits is digitalSignature. Ok requires that bit to be
                // set and the extension to be critical; any other combination is a Warn.
                r.Add(SecCert, "Key usage", (ku[0] ? "digitalSignature" : "digitalSignature NOT set") + (kuCrit ? ", critical" : ", NOT critical"),
                    ku[0] && kuCrit ? Level.Ok : Level.Warn);
            }

            try
            {
                var eku = signer.GetExtendedKeyUsage();
                bool ekuCrit = critSet.Contains(X509Extensions.ExtendedKeyUsage.Id);
                if (eku == null)
                {
                    r.Add(SecCert, "Extended key usage", "Not present", Level.Error);
                }
                else
                {
                    // Ok needs timeStamping as the sole purpose and a critical extension. If
                    // timeStamping is present but not alone or not critical, the result is a Warn.
                    // A list without timeStamping is an Error. For example, {timeStamping} marked
                    // non-critical gives a Warn.
                    bool tsOnly = eku.Count == 1 && eku[0].Id == TimeStampingOid;
                    r.Add(SecCert, "Extended key usage", string.Join(", ", eku.Select(o => o.Id == TimeStampingOid ? "timeStamping" : o.Id)) +
                        (ekuCrit ? ", critical" : ", NOT critical"),
                        tsOnly && ekuCrit ? Level.Ok : (eku.Any(o => o.Id == TimeStampingOid) ? Level.Warn : Level.Error));
                }
            }
            catch (Exception ex)
            {
                r.Add(SecCert, "Extended key usage", ex.Message, Level.Warn);
            }

            // qcStatements embedded in the TSA certificate
            try
            {
                Asn1OctetString v = signer.GetExtensionValue(QcStatementsOid);
                if (v == null)
                {
                    r.Add(SecQc, "qcStatements in the TSA certificate", "Not present", Level.Info);
                }
                else
                {
                    r.Add(SecQc, "qcStatements in the TSA certificate", "Present", Level.Ok);
                    // GetExtensionValue returns the OCTET STRING wrapper, and FromExtensionValue
                    // unwraps it to the qcStatements SEQUENCE. Passing false makes
                    // ReportQcSequence report a verdict only when the statement is found.
                    ReportQcSequence(r, Asn1Sequence.GetInstance(X509ExtensionUtilities.FromExtensionValue(v)), false);
                }
            }
            catch (Exception ex)
            {
                r.Add(SecQc, "qcStatements in the TSA certificate", ex.Message, Level.Warn);
            }
        }

        /// <summary>
        /// First describes how much of the chain the token embeds, then builds and checks a chain
        /// against the machine's trust store as of the token's generation time.
        /// </summary>
        private static async Task ReportChainAsync(AnalysisResult r, X509Certificate signer, List<X509Certificate> certs, System.Threading.CancellationToken ct)
        {
            // Completeness
            bool anyRoot = certs.Any(c => c.IssuerDN.Equivalent(c.SubjectDN));
            // The walk matches names only: each step looks for a certificate whose subject equals
            // the current issuer. It stops at a self-issued certificate or after 10 steps. For
            // signer, then intermediate, then root all embedded, chain holds 3 and complete stays
            // true.
            bool complete = true;
            var cur = signer;
            var chain = new List<X509Certificate> { signer };
            for (int i = 0; i < 10 && !cur.IssuerDN.Equivalent(cur.SubjectDN); i++)
            {
                // Excluding cur keeps a certificate from being picked as its own parent.
                var parent = certs.FirstOrDefault(c => c != cur && c.SubjectDN.Equivalent(cur.IssuerDN));
                if (parent == null)
                {
                    complete = false;
                    break;
                }
                chain.Add(parent);
                cur = parent;
            }
            // One embedded certificate or none is always reported as "only the TSA certificate",
            // whatever the walk found.
            if (certs.Count <= 1)
            {
                r.Add(SecChain, "Chain", "Only the TSA certificate is included (server option: Include whole chain on the Time Stamp Response is off)", Level.Info);
            }
            else if (complete && anyRoot)
            {
                r.Add(SecChain, "Chain", "Complete: " + chain.Count + " certificates up to the root (server option: Include whole chain is on)", Level.Ok);
            }
            else
            {
                r.Add(SecChain, "Chain", "Partial: " + chain.Count + " of the chain included, the root is not in the response", Level.Info);
            }

            // Validation with the Windows trust store, chain errors included
            try
            {
                using (var full = Oids.LoadCert(signer.GetEncoded()))
                using (var chainBuilder = new X509Chain())
                {
                    // Every embedded certificate except the signer's own entry is offered as an
                    // intermediate; the trust anchor must still come from the machine store.
                    foreach (X509Certificate c in certs)
                    {
                        if (c != signer)
                        {
                            chainBuilder.ChainPolicy.ExtraStore.Add(Oids.LoadCert(c.GetEncoded()));
                        }
                    }
                    chainBuilder.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck; // done separately
                    // The time checks are relaxed and the verification time is set to the token's
                    // time. This avoids failing just because a certificate has expired since the
                    // token was issued.
                    chainBuilder.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
                    // VerificationTime is given in local time, so the UTC generation time is
                    // converted first.
                    chainBuilder.ChainPolicy.VerificationTime = r.GenTimeUtc.ToLocalTime();
                    bool built = chainBuilder.Build(full);
                    var status = chainBuilder.ChainStatus.Where(s => s.Status != X509ChainStatusFlags.NoError).ToList();
                    if (built)
                    {
                        // On success the last chain element is the root, and its subject is shown.
                        r.Add(SecChain, "Trust (Windows store)", "The chain is trusted by this PC, " + chainBuilder.ChainElements.Count + " certificates, root: " +
                            chainBuilder.ChainElements[chainBuilder.ChainElements.Count - 1].Certificate.Subject, Level.Ok);
                    }
                    else
                    {
                        // All non-OK status flags are joined. An untrusted or partial chain also
                        // gets a hint to install the TSA root.
                        r.Add(SecChain, "Trust (Windows store)", string.Join("; ", status.Select(s => s.Status.ToString())) +
                            (status.Any(s => s.Status == X509ChainStatusFlags.UntrustedRoot ||
                                             s.Status == X509ChainStatusFlags.PartialChain)
                                ? "  (install the TSA root certificate to trust it)" : ""),
                            Level.Warn);
                    }
                    // Disposing the chain does not release the certificates offered as intermediates.
                    foreach (var extra in chainBuilder.ChainPolicy.ExtraStore)
                        extra.Dispose();
                }
            }
            catch (Exception ex)
            {
                r.Add(SecChain, "Trust (Windows store)", ex.Message, Level.Warn);
            }

            await Task.CompletedTask;
        }

        /// <summary>Renders the report as plain text.</summary>
        public static string ToText(IEnumerable<ReportItem> items)
        {
            // Renders the items as plain text, one block per section with the section title
            // between "==" markers.
            var sb = new StringBuilder();
            bool first = true;
            // GroupBy keeps sections in the order their first item appeared. A section that was
            // added to at several points prints as one block.
            foreach (var group in items.GroupBy(x => x.Section))
            {
                // A blank line separates blocks, except before the first.
                if (!first) sb.AppendLine();
                first = false;
                sb.AppendLine("== " + group.Key + " ==");
                foreach (var it in group)
                {
                    // Info and any other level print as a blank tag. For example, an Ok PKIStatus
                    // item prints as "[ OK ] PKIStatus: 0 (granted)".
                    string tag = it.Level == Level.Ok ? "[ OK ]" : it.Level == Level.Warn ? "[WARN]" : it.Level == Level.Error ? "[FAIL]" : "[    ]";
                    sb.AppendLine(tag + " " + it.Name + ": " + it.Value);
                }
            }
            return sb.ToString();
        }
    }
}
