/*
 * Tests the WebKit end to end. Each test instance starts an HttpListener on a free loopback port,
 * and a background thread answers requests from the pages table. The WebKit is opened through
 * Program.Open with events.Add as its print callback, so every event line lands in a blocking
 * queue. Tests act on the control's thread through Do and wait for lines with Expect. The server
 * records each request path with its Cookie header, and tests count or search those records.
 * Dispose closes the form, then the listener, which ends the serving thread.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Whiskey.Browser.Core;
using Whiskey.Browser.Example;
using Xunit;

namespace Whiskey.Browser.Core.Tests
{
    /// <summary>
    /// Each test hosts a WebKit in a Form on its own message loop, as the example does, and loads
    /// pages from an HttpListener on 127.0.0.1.
    /// </summary>
    public sealed class WebKitTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        /// <summary>
        /// Maps a path without its leading slash to the writer of its response. The test thread
        /// fills it and the server thread reads it, so it must be concurrent.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<HttpListenerResponse>> pages = new ConcurrentDictionary<string, Action<HttpListenerResponse>>();
        /// <summary>
        /// Each entry is "&lt;path&gt; &lt;Cookie header&gt;", such as "/a cask=oak", or "/a " with
        /// a trailing space when no cookie was sent. Tests match on prefixes like "/b ".
        /// </summary>
        private readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
        /// <summary>
        /// Event lines printed on the form's thread, taken in order on the test thread by Expect.
        /// </summary>
        private readonly BlockingCollection<string> events = new BlockingCollection<string>();
        private readonly string root;
        private Form form;

        public WebKitTests()
        {
            // Port 0 lets the system pick a free port. The probe stops at once so HttpListener can
            // bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            root = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            server.Prefixes.Add(root);
            server.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Page("a", "<html><head><title>Page A</title></head></html>");
            Page("b", "<title>Page B</title>");
        }

        private WebKit WebKit
        {
            get { return (WebKit)form.Controls[0]; }
        }

        public void Dispose()
        {
            // A test that failed before Open leaves the form null.
            if (form != null)
                form.Invoke(new Action(form.Close));
            server.Close();
        }

        [Fact]
        public void StartLoadLoadsTheFirstPageWhenShown()
        {
            Open(root + "a");
            Expect("start " + root + "a");
            Expect("completed " + root + "a Page A");
        }

        [Fact]
        public void LoadUrlReportsTheUrlAndTitle()
        {
            Open("about:blank");
            // The completed line names the page twice: "about:blank" appears as both the URL and
            // the title.
            Expect("completed about:blank about:blank");
            Do(() => WebKit.LoadURL(root + "b"));
            Expect("start " + root + "b");
            Expect("state " + root + "b");
            Expect("completed " + root + "b Page B");
            // Both properties are read on the form's thread in a single Invoke.
            Assert.Equal("Page B " + root + "b", Do(() => WebKit.PageTitle + " " + WebKit.PageUrl));
        }

        [Fact]
        public void CommandsMoveInTheHistoryAndRefresh()
        {
            Open(root + "a");
            Expect("completed " + root + "a Page A");
            Do(() => WebKit.LoadURL(root + "b"));
            Expect("completed " + root + "b Page B");
            Do(WebKit.CommandBack);
            Expect("completed " + root + "a Page A");
            Do(WebKit.CommandForward);
            Expect("completed " + root + "b Page B");
            Do(WebKit.CommandRefresh);
            Expect("completed " + root + "b Page B");
            // Loaded, then again by CommandForward and by CommandRefresh.
            Assert.Equal(3, requests.Count(r => r.StartsWith("/b ")));
        }

        [Fact]
        public void CommandHomeLoadsHomeUrlOrBlank()
        {
            Open(root + "a", root + "b");
            Expect("completed " + root + "a Page A");
            Do(WebKit.CommandHome);
            Expect("completed " + root + "b Page B");
            // Once the home URL is cleared, CommandHome falls back to about:blank.
            Do(() => WebKit.HomeUrl = null);
            Do(WebKit.CommandHome);
            Expect("completed about:blank about:blank");
        }

        [Fact]
        public void FaviconComesFromTheLinkOrTheHostOrIsNull()
        {
            Icon("link.png", 16);
            Icon("favicon.ico", 32);
            Page("linked", "<link rel=\"icon\" href=\"" + root + "link.png\">");
            Page("broken", "<link rel=\"icon\" href=\"" + root + "missing.png\">");
            Open(root + "linked");
            Expect("favicon 16x16");
            Do(() => WebKit.LoadURL(root + "a"));
            Expect("favicon 32x32");
            Do(() => WebKit.LoadURL(root + "broken"));
            Expect("favicon none");
            // Each icon's connection is let go: a third icon from one host still comes.
            Do(() => WebKit.LoadURL(root + "linked"));
            Expect("favicon 16x16");
        }

        [Fact]
        public void SetCookieIsSentWithTheNextLoad()
        {
            Open(root + "a");
            Expect("completed " + root + "a Page A");
            // The cookie is set for the server's root, and the refresh then fetches /a with it.
            Do(() => WebKit.SetCookie(root, "cask", "oak"));
            Do(WebKit.CommandRefresh);
            Expect("completed " + root + "a Page A");
            Assert.Contains("/a cask=oak", requests);
        }

        [Fact]
        public void RunScirptOpensAndClosesWindows()
        {
            Open(root + "a");
            Expect("completed " + root + "a Page A");
            Do(() => WebKit.RunScirpt("window.open('b')"));
            Expect("window " + root + "b");
            Do(() => WebKit.RunScirpt("window.close()"));
            Expect("close");
        }

        [Fact]
        public void F5LoadsThePageAgain()
        {
            Open(root + "a");
            Expect("completed " + root + "a Page A");
            Do(() =>
            {
                // This message carries Keys.F5 and goes through PreProcessMessage, the path a real
                // key press takes, so the WebKit's key handling sees it.
                var keyDown = Message.Create(WebKit.Handle, 0x100, (IntPtr)Keys.F5, IntPtr.Zero);
                WebKit.PreProcessMessage(ref keyDown);
            });
            Expect("completed " + root + "a Page A");
            // The first load plus the reload made by F5.
            Assert.Equal(2, requests.Count(r => r.StartsWith("/a ")));
        }

        [Fact]
        public void DownloadIsSaved()
        {
            // A fresh name keeps files from earlier runs from making the test pass, and the file
            // is deleted at the end.
            string name = Guid.NewGuid() + ".txt";
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", name);
            Serve("file", Encoding.UTF8.GetBytes("dram"), "attachment; filename=\"" + name + "\"");
            Open(root + "file");
            // Polls up to 100 times at 100 ms, about 10 s. The save prints no event line, so there
            // is nothing to wait on.
            for (int wait = 0; wait < 100 && !File.Exists(saved); wait++)
                Thread.Sleep(100);
            // If the file never appeared, ReadAllText throws and the test fails.
            Assert.Equal("dram", File.ReadAllText(saved));
            File.Delete(saved);
        }

        private void Open(string startLoad, string homeUrl = null)
        {
            // The form's thread adds event lines to the queue from here on.
            form = Program.Open(startLoad, homeUrl, events.Add);
        }

        private T Do<T>(Func<T> action)
        {
            // Runs on the form's thread, blocks until done, and unboxes the returned object.
            return (T)form.Invoke(action);
        }

        private void Do(Action action)
        {
            form.Invoke(action);
        }

        // Waits for the event line, passing over the others.
        private void Expect(string line)
        {
            string next;
            // Each wait lasts up to 10 s. Lines before the wanted one are consumed, so a later
            // Expect sees only lines printed after it.
            do
                Assert.True(events.TryTake(out next, 10000), "no event: " + line);
            while (next != line);
        }

        private void Page(string path, string html)
        {
            Serve(path, Encoding.UTF8.GetBytes(html), null);
        }

        private void Icon(string path, int size)
        {
            var png = new MemoryStream();
            // A blank size-by-size PNG; the favicon test checks only its dimensions.
            new Bitmap(size, size).Save(png, ImageFormat.Png);
            Serve(path, png.ToArray(), null);
        }

        private void Serve(string path, byte[] body, string disposition)
        {
            // Replaces any earlier handler for the same path. Setting ContentLength64 before
            // writing sends the body with a fixed length rather than chunked.
            pages[path] = response =>
            {
                if (disposition != null)
                    response.AddHeader("Content-Disposition", disposition);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            };
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    var context = server.GetContext();
                    // "/a" becomes "a", the key that Page and Icon use.
                    string path = context.Request.Url.AbsolutePath.TrimStart('/');
                    // Recorded before the lookup, so requests that end in 404 are counted too.
                    requests.Enqueue(context.Request.Url.AbsolutePath + " " + context.Request.Headers["Cookie"]);
                    Action<HttpListenerResponse> page;
                    if (pages.TryGetValue(path, out page))
                        page(context.Response);
                    else
                        context.Response.StatusCode = 404;
                    // Closing sends the response and frees the listener for the next GetContext.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener is closed: the test is over.
            }
        }
    }
}
