using System;
using System.IO;
using System.Net;
using System.Text;
using ALVORIA.TI.TAPI2CallOut.Controller;

namespace ALVORIA.TI.TAPI2CallOut
{
  /// <summary>
  /// Uploads the test log over FTP. Server, port, user and password come from the program's
  /// settings file (ftpServer, ftpPort, ftpUser, ftpPassword).
  /// </summary>
  public class FTPClient
  {
    private readonly string baseUri;
    private readonly NetworkCredential credentials;
    private readonly string connectionGroup = Guid.NewGuid().ToString();

    public FTPClient()
    {
      UIController settings = UIController.Instance;
      baseUri = "ftp://" + settings.ReadAppSetting("ftpServer", "") + ":" + settings.ReadAppSetting("ftpPort", "21") + "/";
      credentials = new NetworkCredential(settings.ReadAppSetting("ftpUser", ""), settings.ReadAppSetting("ftpPassword", ""));
    }

    private FtpWebRequest CreateRequest(string fileName, string method)
    {
      FtpWebRequest request = (FtpWebRequest)WebRequest.Create(baseUri + fileName);
      request.Method = method;
      request.Credentials = credentials;
      request.ConnectionGroupName = connectionGroup;
      request.KeepAlive = true;
      request.Timeout = 10000;
      return request;
    }

    /// <summary>Logs in; throws when the server cannot be reached or refuses the user.</summary>
    public void Login()
    {
      CreateRequest("", WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse().Close();
    }

    /// <summary>Stores the text as the named file, appending to it when append is set.</summary>
    public void UploadContent(string content, string fileName, bool append)
    {
      FtpWebRequest request = CreateRequest(fileName, append ? WebRequestMethods.Ftp.AppendFile : WebRequestMethods.Ftp.UploadFile);
      byte[] data = Encoding.UTF8.GetBytes(content);
      using (Stream stream = request.GetRequestStream())
        stream.Write(data, 0, data.Length);
      request.GetResponse().Close();
    }

    public void CloseConnection()
    {
      ServicePointManager.FindServicePoint(new Uri(baseUri)).CloseConnectionGroup(connectionGroup);
    }
  }
}
