/*
 * Static helpers: one removes the selected post from a Document after a Yes/No confirmation
 * dialog, and the other builds a WebProxy from the Config singleton's proxy settings.
 */
using System;
using System.Windows.Forms;
using Core.LJElements;
using System.Net;

namespace Core
{
  public static class MainFunctions
  {
    public static void RemoveSelectedPost(Document doc)
    {
      // A SelectedIndex of -1 means nothing is selected, and then no dialog is shown.
      if (doc.SelectedIndex != -1)
        {
          DialogResult result = MessageBox.Show("Вы уверены, что хотите удалить пост из списка?", "Вы уверены?",MessageBoxButtons.YesNo,MessageBoxIcon.Question);
          if (result == DialogResult.Yes)
          {
            doc.RemovePost(doc.SelectedIndex);
          }
        }
    }
    
    /// <summary>
    /// Returns proxy instance
    /// </summary>
    public static WebProxy GetProxy()
    {
      // Stays null when UseProxy is off, and a null HttpWebRequest.Proxy sends requests without a
      // proxy.
      WebProxy myProxy = null;
      Config myConfig = Config.Instance;
      if (myConfig.UseProxy)
        {
          string proxyad = myConfig.ProxyAddress;
          int proxyport = myConfig.ProxyPort;
          if (!proxyad.StartsWith("http://"))
            {
              proxyad = "http://" + proxyad;
            }
          if (proxyad.EndsWith("/"))
            {
              proxyad = proxyad.Substring(0,proxyad.Length - 1);
            }
          myProxy = new WebProxy(string.Format("{0}:{1}/",proxyad,proxyport));
        }
      return myProxy;
    }
  }
}
