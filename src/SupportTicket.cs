/*
 * Sends a fixed email through the Mailgun HTTP API with RestSharp. It authenticates with HTTP
 * basic auth, fills the domain URL segment and form fields for sender, recipient, subject and
 * text, then posts synchronously to the messages resource.
 */
using RestSharp.Authenticators;
using RestSharp;
using System;
using UnityEngine;

public class SupportTicket : MonoBehaviour
{
    /// <summary>
    /// The mail API's address.
    /// </summary>
    public string baseUrl = "https://api.mailgun.net/v3";

    public void SendSupportTicket()
    {
        var client = new RestClient();
        // The public baseUrl field is parsed into a Uri on every send, so an invalid value set in
        // the Inspector throws here.
        client.BaseUrl = new Uri(baseUrl);
        // With basic auth, the user name is the literal "api" and the key is the password, sent
        // with every request.
        client.Authenticator =
            new HttpBasicAuthenticator("api",
                                       "YOUR_MAILGUN_API_KEY");
        RestRequest request = new RestRequest();
        request.AddParameter("domain",
                             "YOUR_MAILGUN_DOMAIN",
                             ParameterType.UrlSegment);
        request.Resource = "YOUR_MAILGUN_DOMAIN/messages";
        request.AddParameter("from",
                             "Excited User <mailgun@YOUR_MAILGUN_DOMAIN>");
        request.AddParameter("to", "support@mail.example");
        request.AddParameter("subject", "Hello");
        request.AddParameter("text", "Testing some Mailgun awesomness!");
        // Mailgun takes the message fields as form parameters of a POST.
        request.Method = Method.POST;
        // Execute blocks the calling thread until the request completes, and the returned response
        // is discarded.
        client.Execute(request);
    }
}
