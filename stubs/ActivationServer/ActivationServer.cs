// Stand-in for the licence activation server, which can't be had here. It is not that server: it
// reads each SOAP request on 127.0.0.1 and refuses every activation with a SOAP fault.
//
//     mono ActivationServer.exe [prefix]      (default http://127.0.0.1:8731/)
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

public static class ActivationServer
{
	const string Namespace = "http://www.xheo.com/licensing/activation";

	public static void Main(string[] args)
	{
		string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/";
		Start(prefix);
		Console.WriteLine("Activation stand-in listening on " + prefix);
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>
	/// Serves the prefix on a background thread until the returned listener is closed.
	/// </summary>
	public static HttpListener Start(string prefix)
	{
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		new Thread(delegate()
		{
			while (listener.IsListening)
			{
				try
				{
					Answer(listener.GetContext());
				}
				catch (HttpListenerException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static void Answer(HttpListenerContext context)
	{
		string code = "soap:Client", message;
		try
		{
			XmlDocument request = new XmlDocument();
			request.Load(context.Request.InputStream);
			XmlNamespaceManager names = new XmlNamespaceManager(request.NameTable);
			names.AddNamespace("a", Namespace);
			XmlNode activate = request.SelectSingleNode("//a:Activate", names);
			if (activate == null)
				message = "Server did not recognize the request: only Activate is served.";
			else
			{
				code = "soap:Server";
				message = string.Format("Activation refused for profile '{0}' with keys '{1}' and a licence of {2} characters (culture '{3}'): this stand-in activation server grants no licences.",
					Text(activate, "a:profileHash", names), Text(activate, "a:keys", names), Text(activate, "a:licenseXml", names).Length,
					Text(request, "//a:LicenseCultureSoapHeader/a:CultureName", names));
			}
		}
		catch (XmlException e)
		{
			message = "The request is not a SOAP message: " + e.Message;
		}
		Console.WriteLine(message);

		XmlDocument fault = new XmlDocument();
		XmlElement envelope = fault.CreateElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
		XmlElement body = fault.CreateElement("soap", "Body", envelope.NamespaceURI);
		XmlElement faultElement = fault.CreateElement("soap", "Fault", envelope.NamespaceURI);
		faultElement.AppendChild(fault.CreateElement("faultcode")).InnerText = code;
		faultElement.AppendChild(fault.CreateElement("faultstring")).InnerText = message;
		// A fault about the body carries a detail element; without one it reads as a header fault.
		faultElement.AppendChild(fault.CreateElement("detail"));
		fault.AppendChild(envelope).AppendChild(body).AppendChild(faultElement);

		byte[] answer = Encoding.UTF8.GetBytes(fault.OuterXml);
		context.Response.StatusCode = 500;
		context.Response.ContentType = "text/xml; charset=utf-8";
		context.Response.ContentLength64 = answer.Length;
		context.Response.OutputStream.Write(answer, 0, answer.Length);
		context.Response.Close();
	}

	static string Text(XmlNode node, string path, XmlNamespaceManager names)
	{
		XmlNode found = node.SelectSingleNode(path, names);
		return found == null ? "" : found.InnerText;
	}
}
