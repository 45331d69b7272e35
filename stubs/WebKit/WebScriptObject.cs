// Stand-in for Xamarin.Mac's WebKit script objects and DOM (WebKit is a renderer and macOS a host these machines
// lack). A script object is a JavaScript value of a frame's AngleSharp.Js engine; DOM objects are AngleSharp nodes.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Foundation;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using ObjCRuntime;

namespace WebKit
{
	public class WebScriptObject : NSObject
	{
		static readonly ConditionalWeakTable<NSObject, JsValue> bridges = new ConditionalWeakTable<NSObject, JsValue>();
		static readonly ConditionalWeakTable<JsValue, NSObject> bridged = new ConditionalWeakTable<JsValue, NSObject>();

		readonly Engine engine;
		readonly JsValue value;

		internal WebScriptObject(Engine engine, JsValue value)
		{
			this.engine = engine;
			this.value = value;
		}

		/// <summary>
		/// Null when the script throws.
		/// </summary>
		public NSObject EvaluateWebScript(string script)
		{
			try
			{
				return ToNSObject(engine.Evaluate(script));
			}
			catch (Exception)
			{
				return null;
			}
		}

		public NSObject ValueForKey(NSString key) => ToNSObject(value.AsObject().Get(key.ToString()));

		public void SetValueForKey(NSObject value, NSString key) => this.value.AsObject().Set(key.ToString(), ToJsValue(value));

		public NSObject CallWebScriptMethod(string name, NSObject[] args)
		{
			try
			{
				return ToNSObject(engine.Invoke(value.AsObject().Get(name), value, args.Select(ToJsValue).ToArray()));
			}
			catch (Exception)
			{
				return null;
			}
		}

		public NSObject WebScriptValueAtIndex(int index) => ToNSObject(value.AsObject().Get(index));

		public override string ToString() => value.ToString();

		NSObject ToNSObject(JsValue result)
		{
			if (result.IsUndefined())
				return WebUndefined.Undefined;
			if (result.IsNull())
				return null;
			if (result.IsString())
				return new NSString(result.AsString());
			if (result.IsBoolean())
				return NSNumber.FromBoolean(result.AsBoolean());
			if (result.IsNumber())
				return new NSNumber(result.AsNumber());
			return bridged.TryGetValue(result, out var obj) ? obj : new WebScriptObject(engine, result);
		}

		JsValue ToJsValue(NSObject obj)
		{
			switch (obj)
			{
				case null: return JsValue.Null;
				case WebUndefined _: return JsValue.Undefined;
				case NSString s: return s.ToString();
				case NSNumber n: return n.IsBoolean ? (JsValue)n.BoolValue : n.DoubleValue;
				case WebScriptObject w: return w.value;
				default: return bridges.GetValue(obj, Bridge);
			}
		}

		/// <summary>
		/// A script object whose functions send the object's exported selectors, named as WebKit
		/// names them (each colon an underscore).
		/// </summary>
		JsValue Bridge(NSObject obj)
		{
			var bridge = new JsObject(engine);
			var methods = obj.GetType().GetMethods().Select(m => (method: m, export: m.GetCustomAttributes(typeof(ExportAttribute), true).FirstOrDefault() as ExportAttribute)).Where(m => m.export != null);
			foreach (var (method, export) in methods)
			{
				var selector = export.Selector;
				bridge.Set(selector.Replace(':', '_'), new ClrFunction(engine, selector, (self, args) =>
				{
					var result = Runtime.Send(obj, selector, false, args.Select(ToNSObject).ToArray());
					return result is NSObject nsResult ? ToJsValue(nsResult) : JsValue.FromObject(engine, result);
				}));
			}
			bridged.Add(bridge, obj);
			return bridge;
		}
	}

	public class DomNode : NSObject
	{
		static readonly ConditionalWeakTable<INode, DomNode> nodes = new ConditionalWeakTable<INode, DomNode>();

		internal INode node;
		internal WebFrame frame;

		internal static DomNode Wrap(INode node, WebFrame frame)
		{
			if (node == null)
				return null;
			return nodes.GetValue(node, n =>
			{
				var wrapper = n is IDocument ? new DomDocument() : n is IHtmlElement ? new DomHtmlElement() : new DomNode();
				wrapper.node = n;
				wrapper.frame = frame;
				return wrapper;
			});
		}

		public bool IsContentEditable => frame.WebView.Editable || ((node as IHtmlElement) ?? (node.ParentElement as IHtmlElement))?.IsContentEditable == true;
	}

	public class DomDocument : DomNode
	{
		public DomRange CreateRange() => new DomRange(((IDocument)node).CreateRange(), frame);

		public DomHtmlElement DocumentElement => (DomHtmlElement)Wrap(((IDocument)node).DocumentElement, frame);
	}

	public class DomHtmlElement : DomNode
	{
		public string OuterHTML => ((IElement)node).OuterHtml;

		/// <summary>
		/// TextContent here, so script and style text count and a br gives no line break, unlike
		/// WebKit's innerText, which follows the rendered text.
		/// </summary>
		public string InnerText => node.TextContent;
	}

	public class DomRange : NSObject
	{
		internal readonly IRange range;
		readonly WebFrame frame;

		internal DomRange(IRange range, WebFrame frame)
		{
			this.range = range;
			this.frame = frame;
		}

		public void SelectNodeContents(DomNode node) => range.SelectContent(node.node);

		public DomNode StartContainer => DomNode.Wrap(range.Head, frame);

		public int StartOffset => range.Start;

		public string Text => range.ToString();
	}
}
