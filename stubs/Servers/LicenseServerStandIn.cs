// Stands in for the licence server that FastVSL.License.LicenseManager talks to (the real one is not
// available). It ALWAYS REFUSES: no key is ever found, so no request is ever answered OK.
// Wire format: POST <BaseUrl>license/{check-activation|check|activate|deactivate} with the form field
// "key"; answer 200 JSON {"code":"<LicenseResponseStatus name>","schemeId":"","licenseKey":"<key>",
// "message":"...","expiresDate":""}. Point the program at it with FASTVSL_LICENSE_SERVER=<BaseUrl>.
using System.Net;

namespace UnityStandIn.Servers
{
  public sealed class LicenseServerStandIn : LocalHttpServer
  {
    /// <summary>The environment variable LicenseManager reads the server address from.</summary>
    public const string AddressSetting = "FASTVSL_LICENSE_SERVER";

    protected override void Handle(HttpListenerContext context)
    {
      var request = context.Request;
      var action = PathOf(request);
      if (action != "license/check-activation" && action != "license/check" &&
          action != "license/activate" && action != "license/deactivate")
      {
        AnswerStatus(context, 404);
        return;
      }
      if (request.HttpMethod != "POST")
      {
        AnswerStatus(context, 405);
        return;
      }

      var key = ReadForm(request)["key"] ?? "";
      // Every action is refused; the controller treats both codes as "no licence": the stored key is
      // cleared and the key window offered again (deactivation included).
      var empty = key.Trim().Length == 0;
      AnswerJson(context, new
      {
        code = empty ? "LICENSE_EMPTY" : "LICENSE_NOT_FOUND",
        schemeId = "",
        licenseKey = key,
        message = empty ? "The license key is empty." : "The license key was not found.",
        expiresDate = "",
      });
    }
  }
}
