/*
 * Reports on the revocation status of a TSA certificate using that certificate's own extensions.
 * CRL URLs come from the CRL Distribution Points extension and OCSP and issuer URLs from Authority
 * Information Access. FindIssuerAsync locates the issuing certificate, which CheckAsync needs to
 * build OCSP requests and to check OCSP and CRL signatures. CheckAsync queries each OCSP URL when
 * an issuer is known, then each HTTP CRL URL, one after another. Each answer becomes one
 * ReportItem, and failed downloads or unreadable answers become warnings that leave the status
 * unknown.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace TimeStampClient
{
    /// <summary>
    /// Collects OCSP and CRL answers for the TSA certificate.
    /// Downloads are best effort: no answer simply leaves the revocation status unknown.
    /// </summary>
    public static class Revocation
    {
        /// <summary>
        /// Section name for every item built here. The verifier treats any Error under this name as
        /// a revoked certificate.
        /// </summary>
        private const string Section = "Revocation";

        /// <summary>
        /// Returns null when the certificate lacks the extension. Otherwise the outer octet string
        /// from GetExtensionValue is unwrapped into the ASN.1 object inside it.
        /// </summary>
        private static Asn1Object ExtValue(X509Certificate cert, DerObjectIdentifier oid)
        {
            Asn1OctetString raw = cert.GetExtensionValue(oid);
            return raw == null ? null : X509ExtensionUtilities.FromExtensionValue(raw);
        }

        /// <summary>HTTP CRL Distribution Point URLs (empty when the cert has no CDP).</summary>
        public static List<string> GetCrlUrls(X509Certificate cert)
        {
            List<string> urls = new List<string>();
            // A malformed extension ends the scan, but URLs added before the error are still
            // returned.
            try
            {
                Asn1Object asn1 = ExtValue(cert, X509Extensions.CrlDistributionPoints);
                if (asn1 == null)
                    return urls;
                foreach (DistributionPoint dp in CrlDistPoint.GetInstance(asn1).GetDistributionPoints())
                {
                    // Only full-name distribution points carry general names, so relative names
                    // and points without a name are skipped.
                    if (dp.DistributionPointName == null || dp.DistributionPointName.Type != DistributionPointName.FullName)
                        continue;
                    // Every URI name is collected whatever its scheme. CheckAsync later reports
                    // the non-HTTP ones as skipped.
                    foreach (GeneralName gn in GeneralNames.GetInstance(dp.DistributionPointName.Name).GetNames())
                        if (gn.TagNo == GeneralName.UniformResourceIdentifier)
                            urls.Add(DerIA5String.GetInstance(gn.Name).GetString());
                }
            }
            catch
            {
            }
            return urls;
        }

        /// <summary>
        /// Collects the URI locations of the AIA entries whose access method equals method: the
        /// caIssuers OID yields issuer download URLs and the OCSP OID yields responder URLs.
        /// Non-URI locations are skipped, and a missing or malformed extension gives an empty or
        /// partial list.
        /// </summary>
        private static List<string> GetAia(X509Certificate cert, DerObjectIdentifier method)
        {
            List<string> urls = new List<string>();
            try
            {
                Asn1Object asn1 = ExtValue(cert, X509Extensions.AuthorityInfoAccess);
                if (asn1 == null)
                    return urls;
                foreach (AccessDescription ad in AuthorityInformationAccess.GetInstance(asn1).GetAccessDescriptions())
                    if (ad.AccessMethod.Equals(method) && ad.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                        urls.Add(DerIA5String.GetInstance(ad.AccessLocation.Name).GetString());
            }
            catch
            {
            }
            return urls;
        }

        /// <summary>Finds the certificate that issued cert: among the given candidates (check the signature), then through the AIA caIssuers URL.</summary>
        public static async Task<X509Certificate> FindIssuerAsync(X509Certificate cert, IEnumerable<X509Certificate> candidates, CancellationToken ct)
        {
            // A candidate must have cert's issuer name as its subject and a key that verifies
            // cert's signature. A name match with the wrong key falls through to the next
            // candidate, so two CA certificates sharing one name are told apart.
            foreach (X509Certificate c in candidates)
            {
                if (!c.SubjectDN.Equivalent(cert.IssuerDN))
                    continue;
                try
                {
                    // Verify throws when the signature is wrong
                    cert.Verify(c.GetPublicKey());
                    return c;
                }
                catch
                {
                }
            }
            foreach (string url in GetAia(cert, AccessDescription.IdADCAIssuers))
            {
                // Only http and https locations are fetched. A failed download, or a certificate
                // that does not parse or verify, moves on to the next URL.
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    continue;
                byte[] data = await TsaHttpClient.TryGetAsync(url, 15, ct);
                if (data == null)
                    continue;
                try
                {
                    X509Certificate issuer = new X509CertificateParser().ReadCertificate(data);
                    if (issuer != null)
                    {
                        cert.Verify(issuer.GetPublicKey());
                        return issuer;
                    }
                }
                catch
                {
                }
            }
            // Last resort: build the chain through the system certificate store
            try
            {
                // The last stage hands the certificate to the platform chain builder, which can
                // find the issuer in the local certificate stores.
                using (X509Certificate2 x = Oids.LoadCert(cert.GetEncoded()))
                using (X509Chain chain = new X509Chain())
                {
                    // Revocation is not fetched, and all verification flags are set so that Build
                    // still fills in elements for an untrusted or expired chain. Its return value
                    // is ignored; only the element order is used.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                    chain.Build(x);
                    // Element 0 is the certificate itself and element 1 the next one up, so a
                    // one-element chain means no issuer was found. The signature is still checked
                    // before the issuer is returned.
                    if (chain.ChainElements.Count > 1)
                    {
                        X509Certificate issuer = new X509CertificateParser().ReadCertificate(chain.ChainElements[1].Certificate.RawData);
                        cert.Verify(issuer.GetPublicKey());
                        return issuer;
                    }
                }
            }
            catch
            {
            }
            // Null means all three stages failed. CheckAsync then skips OCSP entirely and skips
            // CRL signature checks.
            return null;
        }

        /// <summary>Builds the revocation report lines for the TSA certificate.</summary>
        public static async Task<List<ReportItem>> CheckAsync(X509Certificate cert, X509Certificate issuer, DateTime genTimeUtc, CancellationToken ct)
        {
            List<ReportItem> items = new List<ReportItem>();
            List<string> crlUrls = GetCrlUrls(cert);
            List<string> ocspUrls = GetAia(cert, AccessDescription.IdADOcsp);

            // With neither source there is nothing to query, so one warning is the whole section.
            if (crlUrls.Count == 0 && ocspUrls.Count == 0)
            {
                items.Add(new ReportItem(Section, "Revocation info", "The TSA certificate has no CRL Distribution Point and no OCSP responder", Level.Warn));
                return items;
            }
            if (issuer == null)
                items.Add(new ReportItem(Section, "Issuer certificate", "Not found in the response and not downloadable (AIA); OCSP and CRL signature checks are skipped", Level.Warn));

            // OCSP needs the issuer to build the CertificateID, so without it no responder is
            // asked. CRLs are still fetched and searched; only their signature check is dropped.
            if (issuer != null)
                foreach (string url in ocspUrls)
                    items.Add(await CheckOcspAsync(cert, issuer, url, genTimeUtc, ct));

            // Each URL is awaited in turn, so the report lists the OCSP lines first and then the
            // CRL lines, in the certificate's URL order.
            foreach (string url in crlUrls)
            {
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    items.Add(new ReportItem(Section, "CRL", url + " (not an HTTP URL, skipped)", Level.Info));
                    continue;
                }
                items.Add(await CheckCrlAsync(cert, issuer, url, genTimeUtc, ct));
            }
            return items;
        }

        /// <summary>
        /// Downloads one CRL and reports whether cert's serial number is listed in it. Findings are
        /// appended to verdict as "; ..." suffixes while level only rises: a bad signature sets
        /// Error, and an expired CRL sets Warn only if nothing worse was found. A listed serial
        /// always gives Error, and a CRL that fails to parse gives Warn.
        /// </summary>
        private static async Task<ReportItem> CheckCrlAsync(X509Certificate cert, X509Certificate issuer, string url, DateTime genTimeUtc, CancellationToken ct)
        {
            byte[] data = await TsaHttpClient.TryGetAsync(url, 20, ct);
            if (data == null)
                return new ReportItem(Section, "CRL", url + ": could not be downloaded, revocation status UNKNOWN", Level.Warn);
            try
            {
                X509Crl crl = new X509CrlParser().ReadCrl(data);
                string verdict = string.Empty;
                Level level = Level.Ok;
                // Without an issuer the signature is not checked, and verdict says nothing about
                // it.
                if (issuer != null)
                {
                    try
                    {
                        crl.Verify(issuer.GetPublicKey());
                    }
                    catch
                    {
                        verdict += "; CRL signature is NOT valid";
                        level = Level.Error;
                    }
                }
                DateTime? nextUpdate = crl.NextUpdate;
                if (nextUpdate.HasValue && nextUpdate.Value < DateTime.UtcNow)
                {
                    verdict += "; CRL is expired (nextUpdate " + nextUpdate.Value.ToString("u") + ")";
                    if (level == Level.Ok)
                        level = Level.Warn;
                }
                X509CrlEntry entry = crl.GetRevokedCertificate(cert.SerialNumber);
                if (entry != null)
                {
                    DateTime when = entry.RevocationDate;
                    // A revocation at or before the time stamp's genTime reads BEFORE. For
                    // example, an equal time gives BEFORE and one second later gives after; both
                    // cases are Error.
                    string rel = when <= genTimeUtc ? "BEFORE" : "after";
                    return new ReportItem(Section, "CRL", url + ": REVOKED on " + when.ToString("u") + " (" + rel + " the time stamp was issued)" + verdict, Level.Error);
                }
                // A serial that is not listed keeps any signature or expiry finding. For example,
                // an expired CRL with a valid signature yields Warn.
                return new ReportItem(Section, "CRL", url + ": certificate not revoked (thisUpdate " + crl.ThisUpdate.ToString("u") + ")" + verdict, level);
            }
            catch (Exception ex)
            {
                return new ReportItem(Section, "CRL", url + ": invalid CRL (" + ex.Message + "), revocation status UNKNOWN", Level.Warn);
            }
        }

        /// <summary>
        /// True when the issuer signed the OCSP answer, or a certificate in the answer that the
        /// issuer signed with the OCSP signing purpose (RFC 6960, 4.2.2.2) did.
        /// </summary>
        private static bool SignedByIssuerOrDelegate(BasicOcspResp basic, X509Certificate issuer)
        {
            // The direct issuer signature is tried first. An exception from this call is not
            // caught here and ends up in CheckOcspAsync's catch, which reports a warning.
            if (basic.Verify(issuer.GetPublicKey()))
                return true;
            // An embedded certificate counts only when all three hold: the issuer signed it, its
            // extended key usage lists OCSP signing, and its key verifies the response. Any
            // exception skips that certificate.
            foreach (X509Certificate responder in basic.GetCerts())
            {
                try
                {
                    // Verify throws when the issuer did not sign the responder certificate
                    responder.Verify(issuer.GetPublicKey());
                    IList<DerObjectIdentifier> eku = responder.GetExtendedKeyUsage();
                    if (eku != null && eku.Contains(KeyPurposeID.id_kp_OCSPSigning) && basic.Verify(responder.GetPublicKey()))
                        return true;
                }
                catch
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Asks one responder about cert and maps the answer to a ReportItem. The answer is used
        /// only after the signature check and the certificate ID match. Good is Ok unless the
        /// answer is stale, revoked is Error, and anything else is Warn.
        /// </summary>
        private static async Task<ReportItem> CheckOcspAsync(X509Certificate cert, X509Certificate issuer, string url, DateTime genTimeUtc, CancellationToken ct)
        {
            try
            {
                OcspReqGenerator gen = new OcspReqGenerator();
                // The CertificateID hashes the issuer's name and key with SHA-1 and carries cert's
                // serial number.
                gen.AddRequest(new CertificateID(CertificateID.DigestSha1, issuer, cert.SerialNumber));
                byte[] req = gen.Generate().GetEncoded();

                byte[] data = await TsaHttpClient.TryPostAsync(url, req, "application/ocsp-request", 20, ct);
                if (data == null)
                    return new ReportItem(Section, "OCSP", url + ": no answer, revocation status UNKNOWN", Level.Warn);

                OcspResp resp = new OcspResp(data);
                if (resp.Status != OcspRespStatus.Successful)
                {
                    // Names are indexed by OCSP response status. A blank or out-of-range entry
                    // prints the number instead: status 3 gives tryLater, status 4 gives 4.
                    string[] names = { "successful", "malformedRequest", "internalError", "tryLater", "", "sigRequired", "unauthorized" };
                    string what = (resp.Status >= 0 && resp.Status < names.Length && names[resp.Status] != "") ? names[resp.Status] : resp.Status.ToString();
                    return new ReportItem(Section, "OCSP", url + ": the responder refused the request (" + what + "), revocation status UNKNOWN via OCSP", Level.Warn);
                }
                BasicOcspResp basic = (BasicOcspResp)resp.GetResponseObject();
                if (basic.Responses.Length == 0)
                    return new ReportItem(Section, "OCSP", url + ": empty response", Level.Warn);

                // The answer counts only when it is signed by the issuer or by a responder that the
                // issuer named for OCSP signing, and when it is about this certificate.
                if (!SignedByIssuerOrDelegate(basic, issuer))
                    return new ReportItem(Section, "OCSP", url + ": the response signature is NOT valid, revocation status UNKNOWN", Level.Warn);
                // Only the first single response is read, even when the responder sent more.
                SingleResp sr = basic.Responses[0];
                // Serial and issuer must both match, so a properly signed answer about another
                // certificate is not taken as this certificate's status.
                if (!sr.GetCertID().SerialNumber.Equals(cert.SerialNumber) || !sr.GetCertID().MatchesIssuer(issuer))
                    return new ReportItem(Section, "OCSP", url + ": the response is about another certificate, revocation status UNKNOWN", Level.Warn);
                object status = sr.GetCertStatus(); // null = good
                string detail = " (thisUpdate " + sr.ThisUpdate.ToString("u") + ")";
                // Stale: nextUpdate in the past, or, without nextUpdate, thisUpdate older than 30 days.
                DateTime? nextUpdate = sr.NextUpdate;
                // Example: with no nextUpdate and a thisUpdate 45 days old, the answer is stale
                // and GOOD is reported at Warn. When nextUpdate is present, the age of thisUpdate
                // does not matter.
                bool stale = nextUpdate.HasValue ? nextUpdate.Value < DateTime.UtcNow : sr.ThisUpdate < DateTime.UtcNow.AddDays(-30);
                if (stale)
                    detail += nextUpdate.HasValue
                        ? " [WARNING: the OCSP answer is expired, nextUpdate " + nextUpdate.Value.ToString("u") + "]"
                        : " [WARNING: the OCSP answer is older than 30 days]";
                if (status == null || ReferenceEquals(status, CertificateStatus.Good))
                    return new ReportItem(Section, "OCSP", url + ": GOOD" + detail, stale ? Level.Warn : Level.Ok);
                // Revoked is Error even when the answer is stale. Any other status object, such as
                // unknown, falls through to Warn.
                RevokedStatus rev = status as RevokedStatus;
                if (rev != null)
                    return new ReportItem(Section, "OCSP", url + ": REVOKED on " + rev.RevocationTime.ToString("u") + detail, Level.Error);
                return new ReportItem(Section, "OCSP", url + ": responder does not know this certificate" + detail, Level.Warn);
            }
            catch (Exception ex)
            {
                return new ReportItem(Section, "OCSP", url + ": " + ex.Message + ", revocation status UNKNOWN", Level.Warn);
            }
        }
    }
}
