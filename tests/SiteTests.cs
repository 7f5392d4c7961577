/*
 * Integration tests that drive a locally running copy of the site over HTTP and check its pages,
 * its SQLite database through the sqlite3 command-line tool, and the licence files under
 * src/Storage/Subscriptions. Every test builds its names with Unique, so runs can share one
 * database. CreateType posts a licence type with Monthly and Yearly packs, then finds the new ID
 * in the option list of the Subscription/Create page. Option pulls such IDs out by the visible
 * option text.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class SiteTests
{
    static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    static readonly string Storage = Path.Combine(AppContext.BaseDirectory, "../../../../src/Storage/Subscriptions");
    /// <summary>
    /// Eight hex characters from a new GUID.
    /// </summary>
    static string Unique => Guid.NewGuid().ToString("N").Substring(0, 8);

    /// <summary>
    /// Runs one query with the sqlite3 tool against the site's database file and returns its raw
    /// output, one row per line.
    /// </summary>
    static string Db(string sql) => Process.Start(new ProcessStartInfo("sqlite3", $"\"{AppContext.BaseDirectory}../../../../src/App_Data/Licensing.db\" \"{sql}\"") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd();

    static string Get(string path) => Client.GetStringAsync(path).Result;

    static string Post(string path, string form) =>
        Client.PostAsync(path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Returns the numeric value of the option whose text is exactly name, or an empty string if
    /// none matches.
    /// </summary>
    static string Option(string html, string name) => Regex.Match(html, $"value=\"(\\d+)\">{name}<").Groups[1].Value;

    static string CreateType(string name)
    {
        Post("LicenseType/Create", $"Name={name}&Type=Desktop&Code=C1&SubscriptionPack[0].Name=Monthly&SubscriptionPack[1].Name=Yearly");
        return Option(Get("Subscription/Create"), name);
    }

    [Fact]
    public void SignUpThenSignInReachesDashboard()
    {
        string name = "Byron" + Unique;
        Post("SignIn/SignUp", $"Firstname=Ada&Name={name}&Email={name}@test.org&Password=secret");
        Assert.Contains("Welcome Ada " + name, Post("SignIn/SignIn", $"Email={name}@test.org&Password=secret"));
        Assert.Contains("Error password", Post("SignIn/SignIn", $"Email={name}@test.org&Password=wrong"));
        Post("SignIn/SignUp", $"Firstname=Ada&Name={name}&Email=2{name}@test.org&Password=secret");
        // Both admins share the name and password, so two rows come back; different stored strings
        // show that each sign-up got its own salt.
        string[] stored = Db($"SELECT Password FROM tblAdmin WHERE Name='{name}'").Split('\n');
        Assert.NotEqual(stored[0], stored[1]);
        Assert.Contains("User not exist", Post("SignIn/SignIn", $"Email=no{name}@test.org&Password=secret"));
    }

    [Fact]
    public void SignUpAndForgottenPasswordPagesOpen()
    {
        Assert.Contains("action=\"/SignIn/SignUp\"", Get("SignIn/SignUp"));
        Assert.Contains("Forgot password", Get("SignIn/Forgotpassword"));
    }

    [Fact]
    public void LicenseTypeOffersItsPacks()
    {
        string packs = Post("Subscription/SelectSubscriptionPack", "LicenseTypeID=" + CreateType("Type" + Unique));
        Assert.NotEmpty(Option(packs, "Monthly"));
        Assert.NotEmpty(Option(packs, "Yearly"));
    }

    [Fact]
    public void LicencesForNewThenExistingCompany()
    {
        string company = "Company" + Unique, type = CreateType("Type" + company);
        // ExpirationDate is left empty, and the row match below looks for 9999 in the company's
        // row.
        string licence = $"LicenseTypeID={type}&Licence[0].SubscriptionPackID={Option(Post("Subscription/SelectSubscriptionPack", "LicenseTypeID=" + type), "Yearly")}&Licence[0].SubscriptionDate=2026-01-01&Licence[0].ExpirationDate=&Licence[0].NumberUsers=3";
        string first = Post("Subscription/Create", licence + $"&Licence[0].CompanyID=0&Licence[0].tblCompany.Name={company}&Licence[0].tblCompany.Email={company}@test.org&Licence[0].tblCompany.Password=p");
        // Captures the 29-character key (five groups of five plus four dashes) and the licence ID
        // from the Show link.
        Match row = Regex.Match(first, $"<td>{company}</td>.*9999.*<td>([\\w-]{{29}})</td><td><a href=\"/Subscription/Show/(\\d+)\"");
        string key = row.Groups[1].Value;
        // The stored company password must differ from the posted text; sqlite3 output ends with a
        // newline.
        Assert.NotEqual("p\n", Db($"SELECT Password FROM tblCompany WHERE Name='{company}'"));
        Assert.Contains(key, Get("Subscription/Show/" + row.Groups[2].Value));
        Assert.Contains(key, Get("Subscription/Index"));
        // Exactly one decrypted file must mention the company, and its encrypted twin, the same
        // name without "Decrypt", must not.
        string decrypted = Directory.GetFiles(Storage, "*Decrypt.txt").Single(f => File.ReadAllText(f).Contains(company));
        Assert.DoesNotContain(company, File.ReadAllText(decrypted.Replace("Decrypt.txt", ".txt")));

        // The second licence picks the now existing company by its option value from
        // SelectCompany.
        string second = Post("Subscription/Create", licence + "&Licence[0].CompanyID=" + Option(Post("Subscription/SelectCompany", ""), company));
        MatchCollection keys = Regex.Matches(second, $"<td>{company}</td>.*<td>([\\w-]{{29}})</td>");
        Assert.Equal(2, keys.Count);
        // Both licences of the company must carry different keys.
        Assert.NotEqual(keys[0].Groups[1].Value, keys[1].Groups[1].Value);
    }

    [Fact]
    public void CreateWithoutTypeOrPackIsRefused()
    {
        // Posting without a type, and then with a type but no pack, must each return the alert
        // text.
        Assert.Contains("veillez choisir une licence ')", Post("Subscription/Create", "LicenseTypeID=0"));
        Assert.Contains("veillez choisir une licence et un pack", Post("Subscription/Create", $"LicenseTypeID={CreateType("Type" + Unique)}&Licence[0].SubscriptionPackID=0"));
    }
}
