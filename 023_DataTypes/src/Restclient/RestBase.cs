/*
 * Holds one process-wide bearer token and demo flag in static fields and stamps outgoing requests
 * with it. SetAccessToken stores both values and Reset clears the token. SetRequestHeaders (for
 * HttpClient headers) and Set_HTTP_Header (for HttpWebRequest) add the same three headers:
 * authorization, a request id from one shared counter, and an agent string built from the running
 * executable's version info.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Http.Headers;
using System.Diagnostics;

public class RestBase
{

    /// <summary>
    /// Starts null; after Reset it is empty. IsAuthorized treats both as unauthorized, and
    /// GetAccessToken turns null into "".
    /// </summary>
    internal static string accessToken;

    ///////////////////////////////////////////////////////////////////////
    /// Set RESTful Service parameters
    /// </summary>
    /// <param name="token">Access token</param>
    /// 
    public static bool SetAccessToken(string token, bool bDemo)
    {
        accessToken = token;
        bDemoMode = bDemo;
        return true;
    }
    public static bool IsAuthorized()
    {
        if (accessToken == null)
        {
            return false;
        }
        return (accessToken.Length > 0);
    }


    /////////////////////////////////////////////////////////////////////
    /// Get the access token value
    /// </summary>
    /// <returns></returns>
    /// 
    public static string GetAccessToken()
    {
        if (accessToken == null)
        {
            return "";
        }
        return accessToken;
    }
    /// <summary>
    /// Sets the HTTP headers.
    /// </summary>
    /// <param name="headers">The headers.</param>
    public static void SetRequestHeaders(HttpRequestHeaders headers)
    {
        String accessToken = GetAccessToken();


        headers.Authorization = new AuthenticationHeaderValue("BEARER", accessToken);
        // Both header methods share this counter, so the first request gets id 1 and each later
        // request from either method gets the next number.
        x_req_id++;
        headers.Add("x-request-id", x_req_id.ToString());
        var product_version = Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion ?? "";
        int i = product_version.LastIndexOf('.');
        if (i > 0) product_version = product_version.Substring(0, i);
        headers.Add("SAXO-Agent", "BraraVex/" + product_version + " (" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + ")");
    }
    static long x_req_id = 0;


    /// <summary>
    /// Set HTTP request header
    /// </summary>
    /// <param name="req"></param>
    internal static void Set_HTTP_Header(ref HttpWebRequest req)
    {
        String accessToken = GetAccessToken();

        req.Headers.Add("Authorization", "Bearer " + accessToken);
        x_req_id++;
        req.Headers.Add("x-request-id", x_req_id.ToString());
        var product_version = Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion ?? "";
        int i = product_version.LastIndexOf('.');
        if (i > 0) product_version = product_version.Substring(0, i);
        req.Headers.Add("SAXO-Agent", "BraraVex/" + product_version + " (" + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + ")");
    }


    /// <summary>
    /// Resetst the RestBase.
    /// </summary>
    public static void Reset()
    {
        accessToken = "";
    }

    /// <summary>
    /// Stays true until SetAccessToken supplies a value.
    /// </summary>
    internal static bool bDemoMode = true;

}
