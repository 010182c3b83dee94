// Stand-in for the payments portal's server, on ASP.NET's own web server: the app's
// GET /api/New_Android.aspx (companyinfo, login, login_via_otp, encript) and POST /api/Aeps_V3.aspx
// (AEPS, GETBANK, SENDOTP, RESENDOTP, SUBMITOTP), answered from the company, members and banks of its
// data file, read at each request. Usage: PayServer [URL [DATAFILE]], by default
// http://127.0.0.1:5080 and the data.json beside it.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

public static class PayServer
{
    static readonly ConcurrentDictionary<string, (string PrimaryKeyId, string EncodeFPTxnId)> kycOtps = new();

    public static void Main(string[] args)
    {
        var app = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080",
            args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data.json"));
        Console.WriteLine("PayServer on " + app.Urls.First());
        app.WaitForShutdown();
    }

    public static WebApplication Start(string url, string dataFile)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add(url);
        app.MapGet("/api/New_Android.aspx", (HttpRequest request, string method, string data) =>
            Reply(NewAndroid(method, JsonNode.Parse(data), Data(dataFile), BaseUrl(request))));
        app.MapPost("/api/Aeps_V3.aspx", async (HttpRequest request) =>
            Reply(Aeps(JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()), Data(dataFile), BaseUrl(request))));
        app.Start();
        return app;
    }

    static JsonNode Data(string dataFile) => JsonNode.Parse(File.ReadAllText(dataFile));

    static string BaseUrl(HttpRequest request) => request.Scheme + "://" + request.Host;

    static IResult Reply(JsonObject answer) => Results.Text(answer.ToJsonString(), "application/json");

    static JsonObject Status(string status, string message) => new() { ["status"] = status, ["message"] = message };

    static JsonObject NewAndroid(string method, JsonNode sent, JsonNode data, string baseUrl)
    {
        var company = data["company"];
        var member = data["members"].AsArray().FirstOrDefault(m =>
            (string)m["mobile"] == (string)sent["u"] && (string)m["password"] == (string)sent["p"]);
        switch (method)
        {
            case "companyinfo" when (string)sent["domainname"] == baseUrl:
                return new JsonObject
                {
                    ["status"] = "1",
                    ["data"] = new JsonArray(new JsonObject
                    {
                        ["CompanyLogo"] = baseUrl + company["CompanyLogo"],
                        ["cid"] = (string)company["cid"],
                        ["redirecturl"] = baseUrl + company["redirecturl"]
                    })
                };
            case "login" when member != null && (string)member["otp"] != "":
                return Status("2", "OTP sent to your mobile number");
            case "login" when member != null:
            case "login_via_otp" when member != null && (string)sent["otp"] == (string)member["otp"]:
                return new JsonObject
                {
                    ["status"] = "1",
                    ["data"] = new JsonArray(new JsonObject
                    {
                        ["memberid"] = (string)member["memberid"],
                        ["email"] = (string)member["email"],
                        ["firstname"] = (string)member["firstname"],
                        ["lastname"] = (string)member["lastname"]
                    })
                };
            case "login_via_otp" when member != null:
                return Status("0", "Invalid OTP");
            case "login" or "login_via_otp":
                return Status("0", "Invalid mobile number or password");
            case "encript" when member != null && (string)sent["companyid"] == (string)company["cid"]:
                return new JsonObject { ["status"] = "1", ["data"] = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)) };
            default:
                return Status("0", "Request not valid");
        }
    }

    static JsonObject Txn(JsonNode data) => new() { ["statuscode"] = "TXN", ["data"] = data };

    static JsonObject Aeps(JsonNode sent, JsonNode data, string baseUrl)
    {
        var method = (string)sent["methodname"];
        var id = (string)sent["retailedid"];
        var member = data["members"].AsArray().FirstOrDefault(m => (string)m["memberid"] == id);
        if (method == "GETBANK")
            return Txn(new JsonObject { ["status"] = true, ["data"] = data["banks"].DeepClone() });
        if (member == null)
            return new JsonObject { ["statuscode"] = "ERR", ["data"] = method == "AEPS" ? "Member not found" : new JsonObject { ["message"] = "Member not found" } };
        var known = kycOtps.TryGetValue(id, out var otp) && (string)sent["primaryKeyId"] == otp.PrimaryKeyId && (string)sent["encodeFPTxnId"] == otp.EncodeFPTxnId;
        switch (method)
        {
            case "AEPS":
                var kyc = (string)member["kyc"];
                return Txn(new JsonObject
                {
                    ["status"] = kyc,
                    ["statusmessage"] = kyc switch { "0" => "AEPS onboarding not done", "1" => "KYC completed", _ => "KYC pending" },
                    ["Redirect_Url"] = kyc == "0" ? baseUrl + "/AEPS/Onboarding.aspx?memberid=" + id : ""
                });
            case "SENDOTP":
            case "RESENDOTP" when known:
                otp = (RandomNumberGenerator.GetInt32(100000, 1000000).ToString(), Convert.ToHexString(RandomNumberGenerator.GetBytes(8)));
                kycOtps[id] = otp;
                return Txn(new JsonObject { ["status"] = true, ["data"] = new JsonObject { ["primaryKeyId"] = otp.PrimaryKeyId, ["encodeFPTxnId"] = otp.EncodeFPTxnId } });
            case "RESENDOTP" or "SUBMITOTP" when !known:
                return Txn(new JsonObject { ["status"] = false, ["message"] = "Transaction not found" });
            case "SUBMITOTP" when (string)sent["otp"] == (string)member["kycotp"]:
                kycOtps.TryRemove(id, out _);
                return Txn(new JsonObject { ["status"] = true, ["message"] = "OTP verified", ["data"] = new JsonObject { ["primaryKeyId"] = otp.PrimaryKeyId, ["encodeFPTxnId"] = otp.EncodeFPTxnId } });
            case "SUBMITOTP":
                return Txn(new JsonObject { ["status"] = false, ["message"] = "Invalid OTP" });
            default:
                return new JsonObject { ["statuscode"] = "ERR", ["data"] = new JsonObject { ["message"] = "Method not valid" } };
        }
    }
}
