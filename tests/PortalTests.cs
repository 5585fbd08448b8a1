/*
 * Runs the calculator web part end to end by starting a portal server script on a loopback port
 * and talking to it over HTTP. Through xUnit's class fixture, the tests share one Portal, which
 * starts the script, polls the page until it answers and kills the process on dispose. Tests
 * either fetch the page and check the part's markup, or replay an ASP.NET AJAX partial postback
 * and check the returned delta.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace AjaxWebPart.Tests
{
    /// Serves the stand-in portal page with the part on a loopback port for the tests.
    public class Portal : IDisposable
    {
        const string Url = "http://127.0.0.1:8190/";

        Process server;

        public Portal()
        {
            // The start script stands beside this file's folder, in stubs/portal.
            ProcessStartInfo info = new ProcessStartInfo("bash", "\"" + Path.Combine(Folder(), "..", "stubs", "portal", "start") + "\" 8190");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            this.server = Process.Start(info);
            // Reading the redirected streams asynchronously keeps the child from stalling once a
            // pipe buffer fills.
            this.server.BeginOutputReadLine();
            this.server.BeginErrorReadLine();
            // Each failed fetch waits one second; failures at tries 0 to 179 are caught, so the
            // 181st WebException escapes the filter and fails the fixture after about three
            // minutes.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    this.Get();
                    return;
                }
                catch (WebException) when (tries < 180)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// CallerFilePath is filled in at compile time, so the start script is found relative to
        /// the source tree rather than the build output.
        /// </summary>
        static string Folder([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(file);
        }

        public string Get()
        {
            return new WebClient().DownloadString(Url);
        }

        /// Posts the page back the way the ASP.NET AJAX script does when Calculate is clicked.
        public string Calculate(string first, string second)
        {
            NameValueCollection fields = new NameValueCollection();
            // Hidden fields such as the view state come from a fresh GET, so each postback carries
            // the state of a newly served page; the pattern needs name, id and value in that
            // order.
            foreach (Match hidden in Regex.Matches(this.Get(), "name=\"(__\\w+)\" id=\"__\\w+\" value=\"([^\"]*)\""))
            {
                fields[hidden.Groups[1].Value] = hidden.Groups[2].Value;
            }
            fields["Calculator$TextBox1"] = first;
            fields["Calculator$TextBox2"] = second;
            fields["Calculator$ctl03"] = "Calculate";
            // Names the update panel and the triggering button, joined by '|'; with __ASYNCPOST
            // and the X-MicrosoftAjax header, the reply is a partial-render delta instead of a
            // full page.
            fields["ScriptManager"] = "Calculator$_UpdatePanel|Calculator$ctl03";
            fields["__ASYNCPOST"] = "true";
            WebClient client = new WebClient();
            client.Headers.Add("X-MicrosoftAjax", "Delta=true");
            return Encoding.UTF8.GetString(client.UploadValues(Url, fields));
        }

        public void Dispose()
        {
            // SIGTERM lets the start script stop both of its servers.
            Process.Start("kill", this.server.Id.ToString()).WaitForExit();
            this.server.WaitForExit();
        }
    }

    public class PortalTests : IClassFixture<Portal>
    {
        Portal portal;

        public PortalTests(Portal portal)
        {
            this.portal = portal;
        }

        [Fact]
        public void PageShowsThePart()
        {
            string page = this.portal.Get();
            Assert.Matches("<div id=\"Calculator__UpdatePanel\">\\s*<span>Enter 1st Number: </span><input type=\"text\" name=\"Calculator\\$TextBox1\"", page);
            Assert.Contains("<span>Enter 2nd Number: </span><input type=\"text\" name=\"Calculator$TextBox2\"", page);
            Assert.Contains("<input type=\"submit\" name=\"Calculator$ctl03\" value=\"Calculate\" />", page);
            Assert.Contains("<div id=\"Calculator__UpdateProgress\" style=\"display:none;\">", page);
            Assert.Contains("<div><img alt=\"Loading...\" src=\"/_layouts/images/loader.gif\"/>Loading...</div>", page);
            Assert.Contains("\"associatedUpdatePanelId\":\"Calculator__UpdatePanel\"", page);
        }

        [Fact]
        public void CalculateAddsInAPartialPostback()
        {
            // 12 plus 30 gives 42 inside the update panel segment; 2147483647 plus 1 gives
            // 2147483648, past the int range; an empty first number gives an error entry with
            // status 500.
            Assert.Matches("\\|updatePanel\\|Calculator__UpdatePanel\\|[^|]*&nbsp;&nbsp;<span>42</span>", this.portal.Calculate("12", "30"));
            Assert.Contains("<span>2147483648</span>", this.portal.Calculate("2147483647", "1"));
            Assert.Contains("|error|500|", this.portal.Calculate("", "30"));
        }

        [Fact]
        public void FormFixupsAreApplied()
        {
            string page = this.portal.Get();
            Assert.Contains("onsubmit=\"_spFormOnSubmitWrapper();", page);
            string script = "_spOriginalFormAction = document.forms[0].action; _spSuppressFormOnSubmitWrapper=true;";
            // Single fails if the fixup script appears zero times or more than once.
            Assert.Single(Regex.Matches(page, Regex.Escape(script)));
        }
    }
}
