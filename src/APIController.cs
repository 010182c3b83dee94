/*
 * Calls a remote HTTP API and defines the request objects used with it. Each API method creates
 * its own HttpClient. The two GET methods build their address from a new MySession, whose baseurl
 * comes from an environment variable or a fixed fallback. A successful response returns the body
 * as a string; a failed status or an exception inside the try returns the literal "[]", so callers
 * cannot tell a failure from an empty list. The other classes only hold properties, which their
 * constructors copy in; several form chains in which each level adds a few fields.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

public static class APIController
{
    /// <summary>
    /// Builds a GET to New_Android.aspx on the session base URL; the url argument is ignored.
    /// data is URL-escaped, so JSON data containing &amp; or # reaches the server whole.
    /// </summary>
    public async static Task<string> CallAPI_newAndroid(string url,string method,string data)
    {
        // Each call builds a new session, so the server root is read again here and any values set
        // on another MySession instance are not seen.
        MySession ses = new MySession();
        // Returned unchanged when the status is not a success or the request throws.
        string jsonresult = "[]";
        // Only data is escaped; method goes in as written. For example, data {"a":1} becomes
        // %7B%22a%22%3A1%7D. This runs before the try, so a null data throws to the caller instead
        // of returning "[]".
        string callurl = ses.baseurl + "/api/New_Android.aspx?method=" + method + "&data=" + Uri.EscapeDataString(data);
        try
        {
            // The callback accepts the server certificate only when there are no SSL policy
            // errors. On any error it logs the flags and rejects, so GetAsync throws and the catch
            // leaves "[]".
            HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
                {
                    // if the cert is available or accepted, this will be 0
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                        return true;

                    // inform the system of the cert error which has occurred
                    System.Console.WriteLine($"Certificate error: {sslPolicyErrors}");

                    // let the system know not to trust it
                    return false;
                }
            });
            HttpResponseMessage response = await httpClient.GetAsync(callurl);
            // A non-success status leaves the default and throws away any error body.
            if (response.IsSuccessStatusCode)
            {
                jsonresult = await response.Content.ReadAsStringAsync();
            }
        }
        catch (Exception ex)
        {

        }
        return jsonresult;
   
    }

    /// <summary>
    /// Asks the companyinfo method about the company registered for this session's own base URL,
    /// which is used both as the host and inside the data.
    /// </summary>
    public async static  Task<string> LoadCompany()
    {
        MySession ses = new MySession();
        string jsonresult = "[]";
        string callurl = ses.baseurl + "/api/New_Android.aspx?method=companyinfo&data={\"domainname\":\"" + ses.baseurl + "\"}";
        try
        {
            // Same certificate rule as in CallAPI_newAndroid: any SSL policy error rejects the
            // connection and the method returns "[]".
            HttpClient httpClient = new HttpClient(new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (HttpRequestMessage sender, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
                {
                    // if the cert is available or accepted, this will be 0
                    if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                        return true;

                    // inform the system of the cert error which has occurred
                    System.Console.WriteLine($"Certificate error: {sslPolicyErrors}");

                    // let the system know not to trust it
                    return false;
                }
            });
            HttpResponseMessage response = await httpClient.GetAsync(callurl);
            if (response.IsSuccessStatusCode)
            {
                jsonresult = await response.Content.ReadAsStringAsync();
            }
        }
        catch (Exception ex)
        {

        }
        return jsonresult;
    }
    /// <summary>
    /// Unlike the GET methods, url is the full address, and data must already be JSON text.
    /// </summary>
    public async static Task<string> CallAPI_POSTMethod(string url,string data)
    {
        HttpClient httpClient = new HttpClient();
       
        string jsonresult = "[]";
        try
        {
            // string.Format fills a {0} placeholder in url with an empty string. A url holding
            // other braces, such as {x}, makes Format throw, and the catch returns "[]".
            Uri apiUri = new Uri(string.Format(url, string.Empty));

            // Sends the body as UTF-8 with content type application/json.
            StringContent dataposted = new StringContent(data, Encoding.UTF8, "application/json");

            HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(apiUri, dataposted);


            
            // Same result rule as the GET methods: body on success, otherwise "[]".
            if (httpResponseMessage.IsSuccessStatusCode)
            {
             jsonresult = await httpResponseMessage.Content.ReadAsStringAsync();
            }
        } catch (Exception ex)
        {

        }
        return jsonresult;
    }
}
/// <summary>
/// Holds every field of a biometric request in one flat class, nesting the capture data and the
/// card or UID data as objects.
/// </summary>
public class AepsBIOMATRICKYC
{
    public string merchantid { get; set; }
    public string merchantkey { get; set; }
    public string methodname { get; set; }
    public string retailedid { get; set; }
    public string latitude { get; set; }
    public string longitude { get; set; }
    public string primaryKeyId { get; set; }
    public string encodeFPTxnId { get; set; }
    public CaptureResponse captureResponse { get; set; }
    public CardnumberORUID cardnumberORUID { get; set; }
    public string requestRemarks { get; set; }
}
/// <summary>
/// The constructor fills all eleven inherited properties from its arguments in declaration order.
/// </summary>
public class BiometricAuthkyc : AepsBIOMATRICKYC
{
    public BiometricAuthkyc(string merchantid, string merchantkey, string methodname, string retailedid, string latitude, string longitude, string primaryKeyId, string encodeFPTxnId, CaptureResponse captureResponse, CardnumberORUID cardnumberORUID, string requestRemarks)
    {
        this.merchantid = merchantid;
        this.merchantkey = merchantkey;
        this.methodname = methodname;
        this.retailedid = retailedid;
        this.latitude = latitude;
        this.longitude = longitude;
        this.primaryKeyId = primaryKeyId;
        this.encodeFPTxnId = encodeFPTxnId;
        this.captureResponse = captureResponse;
        this.cardnumberORUID = cardnumberORUID;
        this.requestRemarks = requestRemarks;
    }
}
/// <summary>
/// Declares no members, and credopayload adds none.
/// </summary>
public class CaptureResponse
{
}
public class credopayload : CaptureResponse
{
}
/// <summary>
/// indicatorforUID is the only int here; the other two values are strings.
/// </summary>
public class CardnumberORUID
{
    public string adhaarNumber { get; set; }
    public int indicatorforUID { get; set; }
    public string nationalBankIdentificationNumber { get; set; }
}
/// <summary>
/// Fills the three CardnumberORUID properties through a constructor.
/// </summary>
public class hardwaredata : CardnumberORUID
{
    public hardwaredata(string adhaarNumber, int indicatorforUID, string nationalBankIdentificationNumber)
    {
        this.adhaarNumber = adhaarNumber;
        this.indicatorforUID = indicatorforUID;
        this.nationalBankIdentificationNumber = nationalBankIdentificationNumber;
    }
}
/// <summary>
/// Root of a chain of request classes; every derived request carries these three values and passes
/// them up through base(...).
/// </summary>
public class banklistaepskyc
{
    public banklistaepskyc(string merchantid, string merchantkey, string methodname)
    {
        this.merchantid = merchantid;
        this.merchantkey = merchantkey;
        this.methodname = methodname;
    }
    public string merchantid { get; set; }
    public string merchantkey { get; set; }
    public string methodname { get; set; }
}
/// <summary>
/// Adds the retailer id and the coordinates, all kept as strings.
/// </summary>
public class Sendotpkyc : banklistaepskyc
{
    public Sendotpkyc(string merchantid, string merchantkey, string methodname, string retailedid, string latitude, string longitude) : base(merchantid, merchantkey, methodname)
    {
        this.retailedid = retailedid;
        this.latitude = latitude;
        this.longitude = longitude;
    }
    public string retailedid { get; set; }
    public string latitude { get; set; }
    public string longitude { get; set; }
}
/// <summary>
/// Same fields as Sendotpkyc plus returnurl. Note the argument order: returnurl comes before
/// retailedid.
/// </summary>
public class checkforAEPSkyc : Sendotpkyc
{
    public checkforAEPSkyc(string merchantid, string merchantkey, string methodname, string returnurl, string retailedid, string latitude, string longitude) : base(merchantid, merchantkey, methodname, retailedid, latitude, longitude)
    {
        this.returnurl = returnurl;
    }
    public string returnurl { get; set; }
}
/// <summary>
/// Adds primaryKeyId and encodeFPTxnId to the Sendotpkyc fields. AepsBIOMATRICKYC also declares
/// both.
/// </summary>
public class Resendotpkyc : Sendotpkyc
{
    public Resendotpkyc(string merchantid, string merchantkey, string methodname, string retailedid, string latitude, string longitude, string primaryKeyId, string encodeFPTxnId) : base(merchantid, merchantkey, methodname, retailedid, latitude, longitude)
    {
        this.primaryKeyId = primaryKeyId;
        this.encodeFPTxnId = encodeFPTxnId;
    }
    public string primaryKeyId { get; set; }
    public string encodeFPTxnId { get; set; }
}
/// <summary>
/// Deepest level of the chain; carries every Resendotpkyc field plus the otp.
/// </summary>
public class Submitotpkyc : Resendotpkyc
{
    public Submitotpkyc(string merchantid, string merchantkey, string methodname, string retailedid, string latitude, string longitude, string primaryKeyId, string encodeFPTxnId, string otp) : base(merchantid, merchantkey, methodname, retailedid, latitude, longitude, primaryKeyId, encodeFPTxnId)
    {
        this.otp = otp;
    }
    public string otp { get; set; }
}
/// <summary>
/// Stores user, contact and company values given to the constructor, including the password and
/// baseurl, as plain strings.
/// </summary>
public class authaepskyc
{
    public authaepskyc(string userid, string mobileno, string password, string email, string memberid, string name, string baseurl, string companylogo)
    {
        this.userid = userid;
        this.mobileno = mobileno;
        this.password = password;
        this.email = email;
        this.memberid = memberid;
        this.name = name;
        this.baseurl = baseurl;
        this.companylogo = companylogo;
    }
    public string userid { get; set; }
    public string mobileno { get; set; }
    public string password { get; set; }
    public string email { get; set; }
    public string memberid { get; set; }
    public string name { get; set; }
    public string baseurl { get; set; }
    public string companylogo { get; set; }
}
/// <summary>
/// Each new MySession starts with every property null except the two URLs, so values set on
/// one instance are not seen by the next new MySession().
/// </summary>
public class MySession
{
    /// <summary>
    /// Backing fields for the properties below; each stays null until its setter runs.
    /// </summary>
    string _userid;
    string _companyid;
    string _password;
    string _ip;
    string _longlat;
    string _domainname;
    string _starturl;
    string _companylogo;
    string _memberid;
    string _email;
    string _name;
    string _curenturl;
    public string userid
    {
        set { _userid = value; }
        get { return _userid; }
    }
    public string companyid
    {
        set { _companyid = value; }
        get { return _companyid; }
    }
    public string password
    {
        set { _password = value; }
        get { return _password; }
    }
    public string ip
    {
        set { _ip = value; }
        get { return _ip; }
    }
    public string longlat
    {
        set { _longlat = value; }
        get { return _longlat; }
    }
    public string domainname
    {
        set { _domainname = value; }
        get { return _domainname; }
    }
    public string starturl
    {
        set { _starturl = value; }
        get { return _starturl; }
    }
    public string companyLogo
    {
        set { _companylogo = value; }
        get { return _companylogo; }
    }
    public string memberid
    {
        set { _memberid = value; }
        get { return _memberid; }
    }
    public string email
    {
        set { _email = value; }
        get { return _email; }
    }
    public string name
    {
        set { _name = value; }
        get { return _name; }
    }
    public string Curenturl
    {
        set { _curenturl = value; }
        get { return _curenturl; }
    }
    /// <summary>
    /// A per-instance field initializer: PAYSITE_URL is read on every construction, and the
    /// fallback applies when the variable is null. The GET methods in this file append "/api/..."
    /// to this value.
    /// </summary>
    public string baseurl = Environment.GetEnvironmentVariable("PAYSITE_URL") ?? "https://paysite.example";
    /// <summary>
    /// Unlike baseurl, this holds a full endpoint path, not a root. It is chosen the same way, from
    /// AEPS_URL or the fallback.
    /// </summary>
    public string aepsurl = Environment.GetEnvironmentVariable("AEPS_URL") ?? "https://rechargesite.example/api/Aeps_V3.aspx";
}
