using System;
using System.IO;
using System.Linq;
using Xilium.CefGlue;
using Xunit;

namespace Tests
{
	public class CefBrowserTests
	{
		static CefTestClient Open(string html, CefBrowserSettings settings = null)
		{
			CefTestApp.Initialize();
			var client = new CefTestClient();
			Ui.Run(() => CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, settings ?? new CefBrowserSettings(), (string)null));
			Ui.WaitFor(() => client.Browser != null, "created");
			if (html != null)
				LoadString(client, html, "http://test/page.html");
			return client;
		}

		static void LoadString(CefTestClient client, string html, string url)
		{
			var ends = client.Events.Count(e => e.StartsWith("end "));
			Ui.Run(() => client.Browser.GetMainFrame().LoadString(html, url));
			Ui.WaitFor(() => client.Events.Count(e => e.StartsWith("end ")) > ends, "load end");
		}

		[Fact]
		public void CreateBrowserAppliesSettingsAndLoadsTheStartUrl()
		{
			CefTestApp.Initialize();
			var client = new CefTestClient();
			Ui.Run(() => CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), client, new CefBrowserSettings { DefaultFontSize = 20, StandardFontFamily = "Arial" }, new Uri("about:blank")));
			Ui.WaitFor(() => client.Saw("end about:blank 200"), "load end");
			Assert.Equal(new[] { "created", "browse about:blank False", "start about:blank", "end about:blank 200" }, client.Events.ToArray());
			var preferences = client.Browser.GetHost().GetWebView().Preferences;
			Assert.Equal(20, preferences.DefaultFontSize);
			Assert.Equal("Arial", preferences.StandardFontFamily);
		}
	}
}
