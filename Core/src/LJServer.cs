/*
 * Base class for server clients that log in by challenge-response and post requests to an endpoint
 * the subclass defines. GetBaseCookie fetches a challenge, hashes the password with it and posts a
 * login form to obtain cookies. SendRequest posts a body to ServerUri with the shared Cookies
 * collection and merges returned cookies back into it. Subclasses supply GetChallenge, ServerUri
 * and ContentType.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using System.Web;

namespace Core
{
    public abstract class LJServer
    {
        public abstract string GetChallenge();

        public abstract string ServerUri { get; }
        public abstract string ContentType { get; }

        /// <summary>
        /// Shared by every SendRequest call: sent with each request and extended with each
        /// response's cookies.
        /// </summary>
        private CookieCollection _cookies=new CookieCollection();

        public LJServer()
        {
        }

        public CookieCollection Cookies
        {
            get
            {
                return _cookies;
            }
            set
            {
                _cookies=value;
            }
        }

        public CookieCollection GetBaseCookie(string login,string password)
        {
            string challenge=GetChallenge();
            string response=GetAuthResponse(password,challenge);
            // Every value is URL-encoded, so the body is ASCII and its character count equals its
            // UTF-8 byte count, which the length and the write below rely on.
            string textRequest=string.Format("chal={0}&response={1}&user={2}",HttpUtility.UrlEncode(challenge),HttpUtility.UrlEncode(response),HttpUtility.UrlEncode(login));
            byte[] byteRequest=Encoding.UTF8.GetBytes(textRequest);

            HttpWebRequest Request=(HttpWebRequest)WebRequest.Create("http://www.livejournal.com/login.bml");

            Request.Method="POST";
            // Redirects are not followed, so the cookies read below are the ones set by the login
            // response itself.
            Request.AllowAutoRedirect=false;
            Request.ContentType="application/x-www-form-urlencoded";
            Request.ContentLength=textRequest.Length;
            Request.UserAgent="LJWatcher";
            Request.CookieContainer=new CookieContainer();

            Request.Proxy=MainFunctions.GetProxy();
            Stream request_stream=Request.GetRequestStream();
            request_stream.Write(byteRequest,0,textRequest.Length);
            request_stream.Close();

            HttpWebResponse Response=(HttpWebResponse)Request.GetResponse();
            Stream response_stream=Response.GetResponseStream();
            StreamReader response_reader=new StreamReader(response_stream,Encoding.UTF8);
            response_reader.ReadToEnd();
            response_reader.Close();
            Response.Close();
            // The cookies are copied into a new collection and returned; this method does not
            // store them in Cookies.
            CookieCollection cookies=new CookieCollection();
            for(int i=0;i<Response.Cookies.Count;i++)
                cookies.Add(Response.Cookies[i]);
            return cookies;
        }

        protected string ComputeMD5(string text)
        {
            // Each byte becomes two lowercase hex digits, padded so 10 gives "0a" rather than "a",
            // yielding 32 characters in all.
            MD5CryptoServiceProvider md5=new MD5CryptoServiceProvider();
            byte[] hash=md5.ComputeHash(Encoding.UTF8.GetBytes(text));

            StringBuilder res=new StringBuilder();
            foreach(byte b in hash)
                res.Append(Convert.ToString(b,16).PadLeft(2,'0'));

            return res.ToString();
        }

        protected string GetAuthResponse(string password,string challenge)
        {
            // The response is the hex MD5 of the challenge followed by the hex MD5 of the
            // password, so the plain password is never sent.
            string password_hash=ComputeMD5(password);
            return ComputeMD5(challenge+password_hash);
        }

        protected string SendRequest(string textRequest)
        {
            byte[] byteRequest=Encoding.UTF8.GetBytes(textRequest);

            HttpWebRequest Request=(HttpWebRequest)WebRequest.Create(ServerUri);

            Request.Credentials=CredentialCache.DefaultCredentials;
            Request.Method="POST";
            Request.ContentLength=byteRequest.Length;
            Request.ContentType=ContentType;
            Request.UserAgent="LJWatcher";

            Request.CookieContainer=new CookieContainer();
            Request.CookieContainer.Add(_cookies);
            Request.Proxy=MainFunctions.GetProxy();

            // The auth header is added only when Cookies holds a session cookie.
            if(_cookies["ljsession"]!=null)
                Request.Headers.Add("X-LJ-Auth","cookie");

            Stream request_stream=Request.GetRequestStream();
            request_stream.Write(byteRequest,0,byteRequest.Length);
            request_stream.Close();

            HttpWebResponse Response=(HttpWebResponse)Request.GetResponse();
            Stream response_stream=Response.GetResponseStream();
            StreamReader response_reader=new StreamReader(response_stream,Encoding.UTF8);
            string answer=response_reader.ReadToEnd();
            // Merging the returned cookies lets later calls carry any cookies the server sets or
            // changes.
            _cookies.Add(Response.Cookies);
            response_reader.Close();
            Response.Close();

            return answer;
        }
    }
}
