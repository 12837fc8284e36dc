/*
 * Runs PostLoader, ContentUpdater and LJFlatServer against LJStub, which serves saved pages from
 * stubs/site and accepts login only for testuser with password secret. ListLog keeps log output in
 * memory so tests can assert on it. The constructor gives each test its own stub and points
 * Config's proxy at it; Dispose undoes both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using Core;
using Core.LJElements;
using Core.Log;
using Xunit;

namespace LJWatcher.Tests
{
    public class ListLog : ILog
    {
        public readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Each change locks Lines so writers on several threads cannot corrupt the list.
        /// </summary>
        public void Write(string text) { lock (Lines) Lines.Add(text); }
        public void WriteLine(string text) { Write(text); }
        public void Clear() { lock (Lines) Lines.Clear(); }
    }

    public class LoaderTests : IDisposable
    {
        const string PostUrl = "http://testuser.livejournal.com/1234.html";
        readonly LJStub.LJStub _stub;

        public LoaderTests()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the binaries folder until a parent holds the stubs folder.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            // Port 0 lets the system pick a free port, which Port reports after Start and which
            // becomes the proxy port for every request.
            _stub = new LJStub.LJStub(0, Path.Combine(dir, "stubs", "site"), "testuser", "secret");
            _stub.Start();
            Config.Instance.UseProxy = true;
            Config.Instance.ProxyAddress = "127.0.0.1";
            Config.Instance.ProxyPort = _stub.Port;
        }

        public void Dispose()
        {
            Config.Instance.UseProxy = false;
            _stub.Stop();
        }

        [Fact]
        public void LoadsThePostWithItsCommentTree()
        {
            // The stub answers this URL from stubs/site/testuser.livejournal.com/1234.html.
            Post post = new PostLoader(PostUrl, new ListLog(), new CookieCollection()).LoadedPost;

            Assert.Equal("Проверка: комментарии", post.Subj);
            Assert.Equal("testuser", post.Info.UserInformation.UserName);
            Assert.Equal("http://l-userpic.livejournal.com/100/1", post.Info.UserInformation.UserpicLink);
            Assert.Contains("Текст поста", post.MainMessage);
            Assert.Equal("", post.Community.UserName);
            Assert.Null(post.Parent);
            // Top-level ids are 101, 104 and 105; 102 replies to 101, 103 to 102, and 105 has one
            // reply by testuser.
            Assert.Equal(new[] { 101, 104, 105 }, Array.ConvertAll(post.Comments, c => c.Id));

            Comment first = post.Comments[0];
            Comment deep = first.Comments[0].Comments[0];
            Assert.Equal(102, first.Comments[0].Id);
            Assert.Equal(103, deep.Id);
            Assert.Equal(102, deep.ParentId);
            Assert.Equal("alice", deep.Info.UserInformation.UserName);
            Assert.Equal("Ответ на ответ", deep.MainMessage);
            Assert.Equal("2026-12-01 10:10", deep.Info.Date);
            Assert.Equal(PostUrl + "?thread=103#t103", deep.Url);

            Comment deleted = post.Comments[1];
            Assert.Equal("Удаленный комментарий", deleted.Subj);
            Assert.Empty(deleted.Comments);
            Assert.Equal("testuser", post.Comments[2].Comments[0].Info.UserInformation.UserName);
            // Nothing is marked read after a fresh load, so all six comments count as new.
            Assert.Equal(6, post.NewCommentsCount);
        }

        [Fact]
        public void UpdateReturnsLoadedPostsByDocumentIndex()
        {
            ListLog log = new ListLog();
            UpdateThreadParams prm = new UpdateThreadParams();
            prm.Add(new Post { Url = "http://testuser.livejournal.com/9999.html" }, 1);
            prm.Add(new Post { Url = PostUrl }, 3);
            prm.log = log;
            prm.Cookies = new CookieCollection();
            prm.BackWorker = new BackgroundWorker();
            ContentUpdater updater = new ContentUpdater(prm);

            updater.StartUpdate();

            // The 9999 post has no page in the stub, so its 404 fails the update, leaves its slot
            // null and writes one log line; results keep the order of Add and carry the index
            // given there.
            Assert.False(updater.Success);
            Assert.Null(updater.Result[0]);
            Assert.Equal(3, updater.Result[1].index);
            Assert.Equal(6, updater.Result[1].post.AllCommentsCount);
            Assert.Single(log.Lines);
            Assert.Contains("404", log.Lines[0]);

            // more posts than WaitHandle.WaitAll takes at once
            prm = new UpdateThreadParams();
            for (int i = 0; i < 65; i++)
                prm.Add(new Post { Url = PostUrl }, i);
            prm.log = log;
            prm.Cookies = new CookieCollection();
            prm.BackWorker = new BackgroundWorker();
            updater = new ContentUpdater(prm);
            updater.StartUpdate();
            // The log lines become the failure message if any load fails.
            Assert.True(updater.Success, string.Join("\n", log.Lines));
            Assert.Equal(64, updater.Result[64].index);
        }

        [Fact]
        public void LoginGivesTheSessionCookieOnlyForTheRightPassword()
        {
            // GetBaseCookie does the challenge and response login, and the stub sets ljsession for
            // .livejournal.com only for the right password.
            CookieCollection cookies = new LJFlatServer().GetBaseCookie("testuser", "secret");
            Assert.NotNull(cookies["ljsession"]);
            Assert.Equal(".livejournal.com", cookies["ljsession"].Domain);

            Assert.Null(new LJFlatServer().GetBaseCookie("testuser", "wrong")["ljsession"]);

            LJFlatServer server = new LJFlatServer();
            server.Cookies = cookies;
            // A later GetChallenge on a server given these cookies is expected to keep the session
            // cookie.
            server.GetChallenge();
            Assert.NotNull(server.Cookies["ljsession"]);
        }
    }
}
