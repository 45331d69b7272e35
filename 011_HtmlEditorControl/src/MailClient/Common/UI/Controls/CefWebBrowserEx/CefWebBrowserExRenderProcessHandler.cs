/*
 * Answers the browser control's process messages inside the renderer. An evaluate message is run
 * in the main frame's context and answered under the same name, one converted value per script. A
 * register message stores the function and defines it in every known frame. OnContextCreated
 * installs the native callback and all stored functions in each new context, so pages loaded later
 * get them as well. Page values cross to the browser process through ToCefValue.
 */
using System.Collections.Generic;
using System.Linq;
using MailClient.Utils.Text;
using Xilium.CefGlue;

namespace MailClient.Common.UI.Controls.CefWebBrowserEx
{
	/// <summary>
	/// The renderer side of CefWebBrowserEx, one per browser: it evaluates scripts, defines the
	/// registered page functions in every page context and tells the control when a main-frame
	/// document is ready for script.
	/// </summary>
	public class CefWebBrowserExRenderProcessHandler : CefRenderProcessHandler
	{
		/// <summary>
		/// The global name of the native function that each defined page function calls.
		/// </summary>
		private const string NativeCallback = "__cefFunctionCallback";

		/// <summary>
		/// Maps a function name to its property names. The list is kept so contexts created later
		/// get every function.
		/// </summary>
		private readonly Dictionary<string, string[]> functions = new Dictionary<string, string[]>();
		/// <summary>
		/// The frames seen in OnContextCreated, each added once; registering a function defines it
		/// in all of them.
		/// </summary>
		private readonly List<CefFrame> frames = new List<CefFrame>();

		protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
		{
			var args = message.Arguments;
			if (message.Name.StartsWith(CefWebBrowserEx.EvaluateMessage))
			{
				var context = browser.GetMainFrame().V8Context;
				// The answer reuses the request's name, so the control finds its callback by the
				// id in that name.
				var answer = CefProcessMessage.Create(message.Name);
				for (int i = 0; i < args.Count; i++)
				{
					CefV8Value result;
					CefV8Exception exception;
					// Each script is evaluated on its own, and its value goes to the same index,
					// so a failing script does not shift the others.
					context.TryEval(args.GetString(i), out result, out exception);
					answer.Arguments.SetValue(i, ToCefValue(result));
				}
				browser.SendProcessMessage(CefProcessId.Browser, answer);
				return true;
			}
			if (message.Name == CefWebBrowserEx.RegisterFunctionMessage)
			{
				var name = args.GetString(0);
				// Registering a name again replaces its property list. A message with only the
				// name gives an empty list.
				functions[name] = Enumerable.Range(1, args.Count - 1).Select(args.GetString).ToArray();
				foreach (var frame in frames)
					Define(frame, name);
				return true;
			}
			return false;
		}

		protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
		{
			if (!frames.Contains(frame))
				frames.Add(frame);
			// Each context has its own global object, so the native callback, bound to this
			// browser, is installed in every new context.
			context.GetGlobal().SetValue(NativeCallback, CefV8Value.CreateFunction(NativeCallback, new FunctionCallbackHandler(browser)), CefV8PropertyAttribute.None);
			foreach (var name in functions.Keys)
				Define(frame, name);
			// Only the main frame reports readiness.
			if (frame.IsMain)
				browser.SendProcessMessage(CefProcessId.Browser, CefProcessMessage.Create(CefWebBrowserEx.DocumentReadyMessage));
		}

		/// <summary>
		/// The page function gathers the element's properties, rectangle and href and hands them
		/// to the native callback.
		/// </summary>
		private void Define(CefFrame frame, string name)
		{
			// Each property adds one argument; for example, "id" and "src" give name, el.id,
			// el.src, then the rectangle and href. The trailing comma lets the rectangle follow.
			var properties = string.Concat(functions[name].Select(p => "el ? el['" + JsUtils.JavaScriptStringEncode(p) + "'] : null, "));
			frame.ExecuteJavaScript(
				"window['" + JsUtils.JavaScriptStringEncode(name) + "'] = function(el) { " +
				"var r = el && el.getBoundingClientRect ? el.getBoundingClientRect() : null; " +
				"return " + NativeCallback + "('" + JsUtils.JavaScriptStringEncode(name) + "', " + properties +
				"r ? { left: r.left, top: r.top, right: r.right, bottom: r.bottom } : null, el ? el.href : null); };", null, 0);
		}

		/// <summary>
		/// An array becomes a list, an object a dictionary; undefined, null and a script error
		/// become null.
		/// </summary>
		internal static CefValue ToCefValue(CefV8Value value)
		{
			var result = CefValue.Create();
			if (value == null || value.IsNull || value.IsUndefined)
				result.SetNull();
			else if (value.IsBool)
				result.SetBool(value.GetBoolValue());
			else if (value.IsInt)
				result.SetInt(value.GetIntValue());
			else if (value.IsDouble)
				result.SetDouble(value.GetDoubleValue());
			else if (value.IsString)
				result.SetString(value.GetStringValue());
			else if (value.IsArray)
			{
				var list = CefListValue.Create();
				var keys = value.GetKeys();
				// Array elements go to list indices 0, 1, 2 and so on, in key order.
				for (int i = 0; i < keys.Length; i++)
					list.SetValue(i, ToCefValue(value.GetValue(keys[i])));
				result.SetList(list);
			}
			else
			{
				// Any other value, such as an object, becomes a dictionary of its keys, converted
				// recursively.
				var dictionary = CefDictionaryValue.Create();
				foreach (var key in value.GetKeys())
					dictionary.SetValue(key, ToCefValue(value.GetValue(key)));
				result.SetDictionary(dictionary);
			}
			return result;
		}

		private class FunctionCallbackHandler : CefV8Handler
		{
			private readonly CefBrowser browser;

			public FunctionCallbackHandler(CefBrowser browser)
			{
				this.browser = browser;
			}

			protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
			{
				var message = CefProcessMessage.Create(CefWebBrowserEx.FunctionCallbackMessage);
				for (int i = 0; i < arguments.Length; i++)
					message.Arguments.SetValue(i, ToCefValue(arguments[i]));
				// The arguments arrive in the page function's order: name, properties, rectangle,
				// href.
				browser.SendProcessMessage(CefProcessId.Browser, message);
				returnValue = null;
				exception = null;
				return true;
			}
		}
	}
}
