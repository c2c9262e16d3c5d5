/*
 * Loads and checks the product license, keeping the outcome in the shared LicenseState so that
 * loading runs only while the result is NotYet, Fail, Expired or ExpiredCloud. The
 * garberex.net/settings section chooses the source. An authkey is decrypted as a server, domain or
 * combination license, while a license file yields a cloud license. Server licenses are checked
 * against the local host name and, unless they are evaluations, confirmed with a remote service.
 * Domain and combination licenses are then matched against the request host on every call whose
 * result is Ok or Evaluated, and each failure is raised as an exception built by GARTEFENUtil.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using System.Web.Configuration;
using System.Text.RegularExpressions;

namespace GarbeRex.NET
{
    /// <summary>
    /// Stateless helper: everything it learns is written to the static LicenseState, and any
    /// rejection is signalled by throwing rather than by a return value.
    /// </summary>
    internal static class LicenseAuthentication
    {
        /// <summary>
        /// Runs in two phases. The first loads and verifies a license only when no good result is
        /// cached. The second repeats the host check for domain and combination licenses on every
        /// call, because that check depends on the host of the current request. Server and cloud
        /// licenses have no second-phase step.
        /// </summary>
        public static void Authenticate(HttpContext context)
        {
            // Once Result is Ok or Evaluated this block is skipped, so the settings, decryption
            // and remote call happen only until a load succeeds.
            if (LicenseState.Result == LicenseResultType.NotYet ||
                LicenseState.Result == LicenseResultType.Fail ||
                LicenseState.Result == LicenseResultType.Expired ||
                LicenseState.Result == LicenseResultType.ExpiredCloud)
            {
                // Throws unless exactly one of authkey or licenseFile is configured, so the
                // branches below see a valid target.
                LicenseState.Target = GetLicenseTarget(context);
                if (LicenseState.Target == LicenseTargetType.AuthKey)
                {
                    string authkey = GetAuthKey(context);

                    string decryptedSource = null;
                    // The decryptors are tried in a fixed order (server, then domain, then
                    // combination), and the first one that succeeds decides the license kind. The
                    // decrypted text is handed only to the matching importer.
                    if (LicenseTool.TryToDecrypt4Server(authkey, out decryptedSource))
                    {
                        LicenseState.Kind = LicenseKind.Server;
                        // The importer throws on bad input, so the cast and verification below
                        // only ever see a translated license.
                        LicenseState.License = ImportServerLicenseFrom(decryptedSource); // must be successed
                        // Sets Result to Evaluated or Ok, or throws for a wrong host, a wrong PID
                        // prefix or flag, or an expired evaluation.
                        VerifyAtLocalServer((ServerLicense)LicenseState.License);        // must be successed
                        // Only commercial server licenses are confirmed remotely, and that call
                        // can replace the Ok set by the local check.
                        if (!LicenseState.License.IsEvaluation)
                        {
                            VerifyAtRemoteServer(context, (ServerLicense)LicenseState.License);
                        }
                    }
                    else if (LicenseTool.TryToDecrypt4Domain(authkey, out decryptedSource))
                    {
                        LicenseState.Kind = LicenseKind.Domain;
                        LicenseState.License = ImportDomainLicenseFrom(decryptedSource); // must be successed
                        // The result is set from the evaluation flag alone. Expiry and host checks
                        // for this kind happen in the second phase below, on this same call.
                        LicenseState.Result = LicenseState.License.IsEvaluation ? LicenseResultType.Evaluated : LicenseResultType.Ok;
                    }
                    else if (LicenseTool.TryToDecrypt4Combination(authkey, out decryptedSource))
                    {
                        LicenseState.Kind = LicenseKind.Combination;
                        LicenseState.License = ImportCombinationLicenseFrom(decryptedSource); // must be successed
                        LicenseState.Result = LicenseState.License.IsEvaluation ? LicenseResultType.Evaluated : LicenseResultType.Ok;
                    }
                    else
                    {
                        // Reached when none of the three decryptors accepts the authkey.
                        throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.Authenticate] Decrypting the authkey was failed.");
                    }
                }
                else if (LicenseState.Target == LicenseTargetType.File)
                {
                    // Cloud licenses are read from a file, and VerifyCloud sets Result or throws.
                    LicenseState.Kind = LicenseKind.Cloud;
                    string filepath = GetLicenseFilePath(context);
                    LicenseState.License = ImportCloudLicenseFrom(filepath); // must be successed
                    VerifyCloud((CloudLicense)LicenseState.License);        // must be successed
                }
            }

            // This also runs directly after a successful load, so a domain or combination license
            // is host-checked on the first call as well as on later ones.
            if (LicenseState.Result == LicenseResultType.Ok || LicenseState.Result == LicenseResultType.Evaluated)
            {
                if (LicenseState.Kind == LicenseKind.Domain)
                {
                    VerifyDomain(context, (DomainLicense)LicenseState.License);
                }
                else if (LicenseState.Kind == LicenseKind.Combination)
                {
                    VerifyCombination(context, (CombinationLicense)LicenseState.License);
                }
            }
        }

        /// <summary>
        /// Returns AuthKey when only authkey is non-blank and File when only licenseFile is
        /// non-blank. For example, authkey "abc" with an empty licenseFile gives AuthKey. Both set,
        /// or both blank or whitespace, throws.
        /// </summary>
        private static LicenseTargetType GetLicenseTarget(HttpContext context)
        {
            // The section object is cast to Hashtable. A missing section, or one of another type,
            // gives null and fails here.
            Hashtable ht = context.GetSection("garberex.net/settings") as Hashtable;
            if (ht == null)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.GetLicenseTarget] <garberex.net><settings .../> not found.");
            }

            string authkey = ht["authkey"] as string;
            string licenseFile = ht["licenseFile"] as string;

            if (!string.IsNullOrWhiteSpace(authkey) && string.IsNullOrWhiteSpace(licenseFile))
            {
                return LicenseTargetType.AuthKey;
            }
            else if (string.IsNullOrWhiteSpace(authkey) && !string.IsNullOrWhiteSpace(licenseFile))
            {
                return LicenseTargetType.File;
            }
            else if (!string.IsNullOrWhiteSpace(authkey) && !string.IsNullOrWhiteSpace(licenseFile))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.GetLicenseTarget] Please, specify only one of <garberex.net><settings authkey .../> or <garberex.net><settings licenseFile .../>.");
            }

            // Reached only when both settings are blank, null or whitespace.
            throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.GetLicenseTarget] <garberex.net><settings authkey .../> or <garberex.net><settings licenseFile .../> not found.");
        }

        /// <summary>
        /// Reads the section again without null checks, so it relies on GetLicenseTarget having
        /// already confirmed the section and a non-blank authkey.
        /// </summary>
        private static String GetAuthKey(HttpContext context)
        {
            Hashtable ht = context.GetSection("garberex.net/settings") as Hashtable;
            return ht["authkey"] as string;
        }
        /// <summary>
        /// Paths starting with "/" or "~/" are treated as application-relative and mapped to a
        /// physical path. For example, "~/App_Data/x.lic" becomes a path under the site root, while
        /// any other value, such as an absolute disk path, is returned unchanged.
        /// </summary>
        private static String GetLicenseFilePath(HttpContext context)
        {
            Hashtable ht = context.GetSection("garberex.net/settings") as Hashtable;
            string path = ht["licenseFile"] as string;
            if (path.StartsWith("/") || path.StartsWith("~/"))
            {
                return HostingEnvironment.MapPath(path);
            }
            return path;
        }

        private static ServerLicense ImportServerLicenseFrom(string source)
        {
            ServerLicense license = null;
            try
            {
                // The "as" cast yields null if the translator returns some other type. Any
                // exception from translation is wrapped as a Fail load exception, keeping the
                // inner exception.
                license = new ServerLicenseTranslator().Translate(source) as ServerLicense;
            }
            catch (Exception ex)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportServerLicenseFrom] Translating authkey to a license object has failed.", ex);
            }
            return license;
        }

        /// <summary>
        /// The order of checks matters: the PID and SN must exist before the PID prefix is read.
        /// The prefix then fixes the kind ("DNSK" commercial, "ENSK" evaluation), and the
        /// IsEvaluation flag must agree with it. For example, "ENSK…" with IsEvaluation false
        /// fails. Both kinds must match the local host name ignoring case, and only evaluations
        /// expire.
        /// </summary>
        private static void VerifyAtLocalServer(ServerLicense license)
        {
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.PID))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] The PID(Product ID) does not exist.");
            }
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.SN))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] The SN(Serial Number) doese not exist.");
            }
            // not for ASP.NET - fail
            if (!license.PID.StartsWith("DNSK") && !license.PID.StartsWith("ENSK"))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] Your license(" + license.PID + ") is not acceptable for this product. Please make sure your license.");
            }
            // a commertial license is an evaluation - fail
            if (license.PID.StartsWith("DNSK") && license.IsEvaluation)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] Your main license flag({0}) is not acceptable for this product. Please make sure your license.", license.MainLicense));
            }
            // an evaluation license is NOT an evaluation - fail
            if (license.PID.StartsWith("ENSK") && !license.IsEvaluation)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] Your main license flag({0}) is not acceptable for this product. Please make sure your license.", license.MainLicense));
            }

            if (license.IsEvaluation) // an evaluation license is an evaluation
            {
                // evaluation license is bound version. fail if current host is not matched
                if (!license.HostName.Equals(GARTEFENUtil.HostName, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] Your evaluation license cannot be used at current host(" + GARTEFENUtil.HostName + " != " + license.HostName + ").");
                }
                /* host is matched */
                if (DateTime.Now >= license.Expired.Value.AddDays(1))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Expired, "[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] Evaluation period of the product has expired.");
                }
                // An evaluation that passes both the host and date checks is marked Evaluated, and
                // Authenticate then skips the remote check.
                LicenseState.Result = LicenseResultType.Evaluated;
            }
            else // a commertical license is NOT an evaluation
            {
                // Commercial server licenses have no expiry check here, only the host name match.
                if (license.HostName.Equals(GARTEFENUtil.HostName, StringComparison.InvariantCultureIgnoreCase))  // pass if the hostname is valid
                {
                    LicenseState.Result = LicenseResultType.Ok;
                }
                else // othewise fail
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtLocalServer] Your commertial license cannot be used at current host(" + GARTEFENUtil.HostName + " != " + license.HostName + ").");
                }
            }
        }
        
        /// <summary>
        /// Posts the encrypted license data and reads an encrypted reply. Only a parsed code of 600
        /// sets Ok, while any other parsed code throws. Every remaining outcome ends with Result
        /// set to Ok: a status other than 200, a reply without a parsable code, a WebException, or
        /// any other exception.
        /// </summary>
        private static void VerifyAtRemoteServer(HttpContext context, ServerLicense license)
        {
            // request authentication
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try
            {
                string requestUrl = "http://auth.license-server.example/uploadpro.ashx";

                // The plain parameter string is encrypted as a whole, and the ciphertext is
                // URL-encoded so it travels as the single form field "data".
                string src = "pid=" + license.PID + "&sn=" + license.SN + "=" 
                    + "&cname=" + license.HostName + "&ip=" + GARTEFENUtil.LocalIPAddress
                    + "&ver=" + GARTEFENUtil.ProductVersion + "&url=" + context.Request.Headers["Host"];
                src = "pcode=306&data=" + HttpUtility.UrlEncode(LicenseTool.Encrypt4Server(src));

                // ContentLength must be the UTF-8 byte count of the body, not its character count.
                byte[] passData = System.Text.Encoding.UTF8.GetBytes(src);
                
                request = WebRequest.Create(requestUrl) as HttpWebRequest;
                // The timeout is 3000 milliseconds, so a slow or unreachable service ends in a
                // WebException after about 3 seconds, which is handled below.
                request.Timeout = 3000;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = passData.Length;

                // The body must be written and the stream closed before GetResponse is called.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(passData, 0, passData.Length);
                }

                // HttpWebRequest throws WebException for error statuses, so those reach the
                // WebException handler rather than the status test below.
                response = (HttpWebResponse)request.GetResponse();

                GARTEFENUtil.LogLine(String.Format("Server authentication http status code = {0}", response.StatusCode));

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = null;
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        responseStr = reader.ReadToEnd();
                    }

                    // The reply body is decrypted before parsing, and the decrypted text is
                    // logged.
                    string decrypted = LicenseTool.Decrypt4Server(responseStr); 
                    GARTEFENUtil.LogLine("Server authentication response data = " + decrypted);

                    // Expects four fields separated by '|', the third of the form "code=NNN". For
                    // example, "ABC | 123456 | code = 600 | XYZ" puts "600" in group 3, and
                    // surrounding spaces and letter case are ignored.
                    Regex regexp = new Regex(@"^\s*(\w+)\s*\|\s*([0-9]{6,8})\s*\|\s*code\s*=\s*([0-9]{3})\s*\|\s*(\w+)\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    Match match2 = regexp.Match(decrypted);
                    int resCode = 0;
                    GARTEFENUtil.LogLine("Server authentication response code = " + match2.Groups[3].Value);
                    // If the regex does not match, group 3 is empty, TryParse fails, and the else
                    // branch sets Ok.
                    if (Int32.TryParse(match2.Groups[3].Value, out resCode))
                    {
                        switch (resCode)
                        {
                            case 600: // SUCCESS
                                LicenseState.Result = LicenseResultType.Ok;
                                break;
                            case 601: // FAIL with invalid PID
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Server authentication has failed. Please make sure the PID(" + license.PID + ") and try again.");
                            case 602: // FAIL with invalid SN
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Server authentication has failed. Please make sure the SN(" + license.SN + ") and try again.");
                            case 603: // FAIL with invalid PID, it is expired
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Server authentication has failed. Your PID(" + license.PID + ") is expired.");
                            case 604: // FAIL with not matching the product name 
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Your license can not use current product. Please change the product with proper version(" + license.Version + "), or purchase MT license.");
                            case 605: // FAIL with not matching the url 
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Your license is already used at another server(" + license.HostName + ", " + GARTEFENUtil.LocalIPAddress + "). If you want to check an available server of the license, please visit our site and modify your information(installation) of the license.");
                            case 606: // FAIL with invalid parameter
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Your authentication response got 606.");
                            case 607: // FAIL with receive error
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Your authentication response got 607.");
                            default:
                                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.VerifyAtRemoteServer] Your authentication response got unknown code({0}).", resCode));
                        }
                    }
                    else
                    {
                        LicenseState.Result = LicenseResultType.Ok;
                        return;
                    }
                
                }
                else
                {
                    LicenseState.Result = LicenseResultType.Ok;
                    return;
                }
            }
            catch (GarbeRexAuthenticateException)
            {
                // Exceptions of this type pass through unchanged. This catch must come before the
                // broader catches, which would otherwise turn them into an Ok result.
                throw;
            }
            catch (WebException)
            {
                // Network failures, timeouts and error statuses leave the license accepted.
                LicenseState.Result = LicenseResultType.Ok;
                return;
            }
            catch (Exception)
            {
                LicenseState.Result = LicenseResultType.Ok;
                return;
            }
            finally
            {
                // The response is released on every path. The request object holds nothing that
                // needs releasing here.
                GARTEFENUtil.ReleaseDisposableObject(response);
            }
        }

        // ------------------------------------------------- start CLOUD ----------------------------------------------------
        private static CloudLicense ImportCloudLicenseFrom(string licenseFilePath)
        {
            // Reads the license file into a byte array and loads a cloud license from the whole
            // buffer.
            CloudLicenseSerializer ls = new CloudLicenseSerializer();
            byte[] bytes = ls.DeserializeFromFile(licenseFilePath);
            return LicenseTool.LoadCloudLicense(bytes, 0, bytes.Length);
        }
        
        /// <summary>
        /// The PID prefix selects the kind: "DNCD" is commercial and "ENCD" is evaluation. Both
        /// kinds require SaltPrefix to equal SaltSuffix and the current time to be within the
        /// expiry day. An expired commercial license reports ExpiredCloud and an expired evaluation
        /// reports Expired. No host check is made for cloud licenses.
        /// </summary>
        private static void VerifyCloud(CloudLicense license)
        {
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.PID))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyCloud] The PID(Product ID) does not exist.");
            }
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.SN))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyCloud] The SN(Serial Number) doese not exist.");
            }
            // not for ASP.NET - fail
            if (!license.PID.StartsWith("DNCD") && !license.PID.StartsWith("ENCD"))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyCloud] Your license(" + license.PID + ") is not acceptable for this product. Please make sure your license.");
            }
            // for a commertial Cloud
            if (license.PID.StartsWith("DNCD"))
            {
                // The two salts read from the file must be equal, otherwise the license is treated
                // as altered.
                if (!license.SaltPrefix.Equals(license.SaltSuffix))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyCloud] Your commertial license may be modified. (The Salts are not same to each other.)");
                }
                // Unlike commercial server licenses, commercial cloud licenses expire, with the
                // same whole-day rule: a license expiring on day D fails from midnight of day D+1.
                if (DateTime.Now >= license.ExpiredDate.Value.AddDays(1))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.ExpiredCloud, "[DEXTNET.LicenseAuthentication.VerifyCloud] Your commertial license has expired (" + license.ExpiredDate.Value.ToString("yyyy-MM-dd") + ").");
                }
                LicenseState.Result = LicenseResultType.Ok;
            }
            // for an evaluation Cloud
            else if (license.PID.StartsWith("ENCD"))
            {
                if (!license.SaltPrefix.Equals(license.SaltSuffix))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.VerifyCloud] Your evaluation license may be modified. (The Salts are not same to each other.)");
                }
                if (DateTime.Now >= license.ExpiredDate.Value.AddDays(1))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Expired, "[DEXTNET.LicenseAuthentication.VerifyCloud] Your evaluation license has expired.");
                }
                LicenseState.Result = LicenseResultType.Evaluated;
            }
        }
        // ------------------------------------------------ end CLOUD ---------------------------------------------------
        
        private static DomainLicense ImportDomainLicenseFrom(string source)
        {
            // Translates the decrypted text, then applies the same PID, SN and prefix-versus-flag
            // rules as server licenses, with "DNDK" for commercial and "ENDK" for evaluation.
            // Expiry and host are not checked here but in VerifyDomain.
            DomainLicense license = null;
            try
            {
                license = new DomainLicenseTranslator().Translate(source) as DomainLicense;
            }
            catch (Exception ex)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportDomainLicenseFrom] Translating authkey to a license object has failed.", ex);
            }

            // validation
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.PID))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportDomainLicenseFrom] The PID(Product ID) does not exist.");
            }
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.SN))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportDomainLicenseFrom] The SN(Serial Number) doese not exist.");
            }
            // not for ASP.NET - fail
            if (!license.PID.StartsWith("DNDK") && !license.PID.StartsWith("ENDK"))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportDomainLicenseFrom] Your license(" + license.PID + ") is not acceptable for this product. Please make sure your license.");
            }
            // a commertial license is an evaluation - fail
            if (license.PID.StartsWith("DNDK") && license.IsEvaluation)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.ImportDomainLicenseFrom] Your main license flag({0}) is not acceptable for this product. Please make sure your license.", license.MainLicense));
            }
            // an evaluation license is NOT an evaluation - fail
            if (license.PID.StartsWith("ENDK") && !license.IsEvaluation)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.ImportDomainLicenseFrom] Your main license flag({0}) is not acceptable for this product. Please make sure your license.", license.MainLicense));
            }
            return license;
        }

        /// <summary>
        /// Checks expiry first, and only for evaluations. Localhost requests are then accepted.
        /// Otherwise the upper-cased request host must match one of the first ServiceCount entries
        /// in Services, and if none matches, a not-allowed exception is thrown without changing
        /// Result.
        /// </summary>
        private static void VerifyDomain(HttpContext context, DomainLicense license)
        {
            // checek expiration when it is a evaluation
            if (license.IsEvaluation)
            {
                if (DateTime.Now >= license.Expired.Value.AddDays(1))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Expired, "[DEXTNET.LicenseAuthentication.VerifyDomain] Evaluation period of the product has expired.");
                }
            }
            // pass no host name (localhost is not applied)
            string hostname = context.Request.Url.Host.ToUpper();
            if (hostname.Equals("LOCALHOST") || hostname.Equals("127.0.0.1"))
            {
                return;
            }
            // verify domain name/ip
            string domain = null;
            int offset = -1;
            // Taking the smaller of the list size and ServiceCount keeps indexing in range. For
            // example, 5 entries with a ServiceCount of 3 checks only the first 3, and a
            // ServiceCount of 0 checks none and throws.
            int count = Math.Min(license.Services.Count, license.ServiceCount);
            // A MainLicense of 2 selects suffix matching; any other value uses exact equality.
            bool useWildCard = license.MainLicense == 2; // 1: single domain, 2: wildcard

            for (int i = 0; i < count; i++)
            {
                domain = license.Services[i].ToUpper();
                if (useWildCard) // domain name
                {
                    if (domain.StartsWith("*."))
                    {
                        // "*.ABC.XY" becomes "ABC.XY", so a wildcard entry matches the bare domain
                        // as well as its subdomains.
                        domain = domain.Substring(2);
                    }
                    offset = hostname.IndexOf(domain);
                    if (offset == 0 && hostname.Length == domain.Length)
                    {
                        return;
                    }
                    else if (offset > 0 && hostname[offset - 1] == '.' && hostname.Length == offset + domain.Length)
                    {
                        return;
                    }
                }
                else // ip
                {
                    // Without wildcard mode, each entry must equal the host exactly after
                    // upper-casing, whether it holds an IP address or a name.
                    if (domain.Equals(hostname))
                    {
                        return;
                    }
                }
            }

            // This uses the not-allowed exception factory rather than the load exception, and
            // Result keeps its earlier value, so the next call checks again.
            throw GARTEFENUtil.CreateLicenseNotAllowedException("[DEXTNET.LicenseAuthentication.VerifyDomain] The service(" + hostname + ") is not available domain(IP).");
        }
        private static CombinationLicense ImportCombinationLicenseFrom(string source)
        {
            // Translates the decrypted text, then validates it. The kind is chosen by PID
            // characters at positions 0, 2 and 3 only: D?CN is commercial and must not be an
            // evaluation, E?CP is evaluation and must be one, and any other PID fails.
            CombinationLicense license = null;
            try
            {
                license = new CombinationLicenseTranslator().Translate(source) as CombinationLicense;
            }
            catch (Exception ex)
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportCombinationLicenseFrom] Translating authkey to a license object has failed.", ex);
            }


            // validation
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.PID))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportCombinationLicenseFrom] The PID(Product ID) does not exist.");
            }
            // It does not exist - fail
            if (string.IsNullOrWhiteSpace(license.SN))
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportCombinationLicenseFrom] The SN(Serial Number) doese not exist.");
            }

            // a commertial license is an evaluation - fail
            if (license.PID[0] == 'D' && license.PID[2] == 'C' && license.PID[3] == 'N') // DNCN
            {
                if (license.IsEvaluation)
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.ImportCombinationLicenseFrom] Your main license flag({0}) is not acceptable for this product. Please make sure your license.", license.MainLicense));
                }
            }
            else if (license.PID[0] == 'E' && license.PID[2] == 'C' && license.PID[3] == 'P') // ENCP
            {
                if (!license.IsEvaluation)
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, String.Format("[DEXTNET.LicenseAuthentication.ImportCombinationLicenseFrom] Your main license flag({0}) is not acceptable for this product. Please make sure your license.", license.MainLicense));
                }
            }
            else // unkonwn - fail
            {
                throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Fail, "[DEXTNET.LicenseAuthentication.ImportCombinationLicenseFrom] Your license(" + license.PID + ") is not acceptable for this product. Please make sure your license.");
            }
            return license;
        }

        /// <summary>
        /// Same rules as VerifyDomain: expiry for evaluations only, a localhost bypass, then exact
        /// or dot-suffix matching against the first ServiceCount services.
        /// </summary>
        private static void VerifyCombination(HttpContext context, CombinationLicense license)
        {
            // checek expiration when it is a evaluation
            if (license.IsEvaluation)
            {
                // Whole-day expiry: an evaluation expiring on day D fails from midnight of day
                // D+1.
                if (DateTime.Now >= license.Expired.Value.AddDays(1))
                {
                    throw GARTEFENUtil.CreateLicenseLoadException(LicenseResultType.Expired, "[DEXTNET.LicenseAuthentication.VerifyCombination] Evaluation period of the product has expired.");
                }
            }
            // pass no host name (localhost is not applied)
            string hostname = context.Request.Url.Host.ToUpper();
            if (hostname.Equals("LOCALHOST") || hostname.Equals("127.0.0.1"))
            {
                return;
            }
            // verify domain name/ip
            string domain = null;
            int offset = -1;
            // Limits the loop to the smaller of the list size and ServiceCount, so indexing stays
            // in range.
            int count = Math.Min(license.Services.Count, license.ServiceCount);
            bool useWildCard = license.MainLicense == 2; // 1: single domain, 2: wildcard

            for (int i = 0; i < count; i++)
            {
                domain = license.Services[i].ToUpper();
                if (useWildCard) // domain name
                {
                    if (domain.StartsWith("*."))
                    {
                        domain = domain.Substring(2);
                    }
                    offset = hostname.IndexOf(domain);
                    // The same matching as VerifyDomain: an exact match, or the entry found after
                    // a '.' and ending exactly at the end of the host.
                    if (offset == 0 && hostname.Length == domain.Length)
                    {
                        return;
                    }
                    else if (offset > 0 && hostname[offset - 1] == '.' && hostname.Length == offset + domain.Length)
                    {
                        return;
                    }
                }
                else // ip
                {
                    if (domain.Equals(hostname))
                    {
                        return;
                    }
                }
            }

            // Raised when no listed service matches the request host; Result is left unchanged.
            throw GARTEFENUtil.CreateLicenseNotAllowedException("[DEXTNET.LicenseAuthentication.VerifyCombination] The service(" + hostname + ") is not available domain(IP).");
        }

    }
}
