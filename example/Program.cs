/*
 * Drives a WebKit from the console. Open starts an STA thread that builds a Form around the
 * WebKit, wires each event to a print callback, runs the message loop and returns once the form is
 * shown. Main then reads lines and marshals each one to that thread with Invoke, where Run
 * dispatches on the first word. End of input or "quit" disposes the control and closes the form on
 * its own thread. The tests reuse Open with their own print callback.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Whiskey.Browser.Core;

namespace Whiskey.Browser.Example
{
    /// <summary>
    /// Hosts a WebKit in a Form: prints a line for each IWebCore event and runs the commands read
    /// from standard input. Usage: Whiskey.Browser.Example.exe start-url [home-url]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The start URL is required; with no arguments args[0] throws. The home URL is
            // optional and null when absent.
            var form = Open(args[0], args.Length > 1 ? args[1] : null, Console.WriteLine);
            // The WebKit is the only control Open adds, so it sits at index 0.
            var webKit = (WebKit)form.Controls[0];
            string line;
            // Invoke blocks until Run finishes on the form's thread. Commands therefore run one at
            // a time, in the order they are read, on the thread that owns the control.
            while ((line = Console.ReadLine()) != null && line != "quit")
                form.Invoke(new Action(() => Run(webKit, line)));
            form.Invoke(new Action(() =>
            {
                webKit.CommandDispose();
                form.Close();
            }));
        }

        /// <summary>
        /// Shows a Form with a WebKit filling it on its own message loop, and gives it back once shown.
        /// </summary>
        public static Form Open(string startLoad, string homeUrl, Action<string> print)
        {
            // Assigned on the new thread before Application.Run. Shown fires only after that, so
            // the value is set by the time WaitOne returns.
            Form form = null;
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                var webKit = new WebKit { StartLoad = startLoad, HomeUrl = homeUrl, Dock = DockStyle.Fill };
                webKit.OnStart += (s, e) => print("start " + e.Url);
                webKit.OnStateChange += (s, e) => print("state " + e.Url);
                webKit.OnCompleted += (s, e) => print("completed " + e.Url + " " + e.Title);
                // A page with no icon reports "favicon none" instead of a size.
                webKit.OnFaviconLoad += (s, e) => print(e.Icon == null ? "favicon none" : "favicon " + e.Icon.Width + "x" + e.Icon.Height);
                webKit.OnCreatedWindow += (s, e) => print("window " + e.TargetUrl);
                webKit.OnClose += (s, e) => print("close");
                form = new Form();
                form.Controls.Add(webKit);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // Windows Forms controls need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits for Shown, so the returned form has a handle and the caller's Invoke calls
            // work at once.
            shown.WaitOne();
            return form;
        }

        private static void Run(WebKit webKit, string line)
        {
            // The line is split only once: "script a b" gives "script" and "a b". A bare word
            // gives an empty rest.
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1] : string.Empty;
            // Unknown words fall through and do nothing.
            switch (words[0])
            {
                case "load":
                    webKit.LoadURL(rest);
                    break;
                case "home":
                    webKit.CommandHome();
                    break;
                case "back":
                    webKit.CommandBack();
                    break;
                case "forward":
                    webKit.CommandForward();
                    break;
                case "refresh":
                    webKit.CommandRefresh();
                    break;
                case "script":
                    webKit.RunScirpt(rest);
                    break;
                case "cookie":
                    // The rest needs three space-separated words: url, name and value. With fewer,
                    // the indexing throws.
                    string[] cookie = rest.Split(' ');
                    webKit.SetCookie(cookie[0], cookie[1], cookie[2]);
                    break;
                case "page":
                    Console.WriteLine(webKit.PageTitle + " " + webKit.PageUrl);
                    break;
            }
        }
    }
}
