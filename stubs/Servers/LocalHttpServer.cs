// Stands in for the transport of the outside servers the program talks to (licence, Pixabay, asset
// store, video hosts): a small HTTP server on http://127.0.0.1:<free port>/ that tests and the player
// start. Subclasses answer the requests; nothing here leaves this machine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace UnityStandIn.Servers
{
  public abstract class LocalHttpServer : IDisposable
  {
    HttpListener _listener;
    Thread _acceptThread;

    /// <summary>"http://127.0.0.1:&lt;port&gt;/" once started, null before.</summary>
    public string BaseUrl { get; private set; }
    public int Port { get; private set; }
    public bool IsRunning => _listener != null && _listener.IsListening;
    /// <summary>"METHOD /path?query" of every request received, in arrival order.</summary>
    public ConcurrentQueue<string> Received { get; } = new ConcurrentQueue<string>();
    /// <summary>A host name to listen on beside 127.0.0.1 (set before Start), e.g. this machine's own.</summary>
    protected string HostName { get; set; }

    /// <summary>Answers one request; runs on a background thread. The response is closed afterwards;
    /// an exception answers 500.</summary>
    protected abstract void Handle(HttpListenerContext context);

    public virtual LocalHttpServer Start()
    {
      if (IsRunning) return this;
      for (var attempt = 0; ; attempt++)
      {
        var port = FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        if (HostName != null) listener.Prefixes.Add($"http://{HostName}:{port}/");
        try { listener.Start(); }
        catch (HttpListenerException) when (attempt < 10) { listener.Close(); continue; }
        _listener = listener;
        Port = port;
        BaseUrl = $"http://127.0.0.1:{port}/";
        break;
      }
      _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = GetType().Name };
      _acceptThread.Start(_listener);
      return this;
    }

    public virtual void Stop()
    {
      var listener = _listener;
      _listener = null;
      if (listener == null) return;
      try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
      _acceptThread?.Join(2000);
      _acceptThread = null;
    }

    public void Dispose() => Stop();

    static int FreePort()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      var port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    void AcceptLoop(object state)
    {
      var listener = (HttpListener)state;
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try { context = listener.GetContext(); }
        catch (Exception) { return; } // stopped
        Task.Run(() => Dispatch(context));
      }
    }

    void Dispatch(HttpListenerContext context)
    {
      Received.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
      try { Handle(context); }
      catch (Exception e)
      {
        try { AnswerText(context, e.GetType().Name + ": " + e.Message, "text/plain", 500); } catch { }
      }
      finally
      {
        try { context.Response.Close(); } catch { }
      }
    }

    // ---- helpers for subclasses ----

    /// <summary>The request path without the leading and trailing '/', e.g. "license/check".</summary>
    protected static string PathOf(HttpListenerRequest request) => request.Url.AbsolutePath.Trim('/');

    protected static byte[] ReadBytes(HttpListenerRequest request)
    {
      if (!request.HasEntityBody) return Array.Empty<byte>();
      using (var memory = new MemoryStream())
      {
        request.InputStream.CopyTo(memory);
        return memory.ToArray();
      }
    }

    protected static string ReadText(HttpListenerRequest request) =>
      Encoding.UTF8.GetString(ReadBytes(request));

    /// <summary>One part of a multipart/form-data body.</summary>
    public sealed class FormPart
    {
      public string Name, FileName;
      public byte[] Data;
      public string Text => Encoding.UTF8.GetString(Data);
    }

    /// <summary>The parts of a multipart/form-data body (empty for any other body). Reads the body.</summary>
    protected static List<FormPart> ReadMultipart(HttpListenerRequest request) =>
      ParseMultipart(request.ContentType, ReadBytes(request));

    /// <summary>The parts of a multipart/form-data body already read (empty for any other type).</summary>
    protected static List<FormPart> ParseMultipart(string contentType, byte[] body)
    {
      var parts = new List<FormPart>();
      var match = Regex.Match(contentType ?? "", "^multipart/form-data;.*boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
      if (!match.Success) return parts;
      var latin = Encoding.Latin1; // byte-for-byte, so binary parts survive
      var text = latin.GetString(body);
      var delimiter = "--" + match.Groups[1].Value;
      foreach (var chunk in text.Split(delimiter))
      {
        var headerEnd = chunk.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        if (headerEnd < 0) continue; // preamble or the closing "--"
        var headers = chunk.Substring(0, headerEnd);
        var content = chunk.Substring(headerEnd + 4);
        if (content.EndsWith("\r\n", StringComparison.Ordinal)) content = content.Substring(0, content.Length - 2);
        string Header(string pattern) { var m = Regex.Match(headers, pattern, RegexOptions.IgnoreCase); return m.Success ? m.Groups[1].Value : null; }
        parts.Add(new FormPart
        {
          Name = Header("\\bname=\"?([^\";\r\n]*)"),
          FileName = Header("filename=\"?([^\";\r\n]*)"),
          Data = latin.GetBytes(content),
        });
      }
      return parts;
    }

    /// <summary>Query fields merged with the body's fields (body wins): an
    /// application/x-www-form-urlencoded body, or the parts without a file name of a multipart body.
    /// Reads the body.</summary>
    protected static NameValueCollection ReadForm(HttpListenerRequest request)
    {
      var fields = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
      var contentType = request.ContentType ?? "";
      if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
      {
        var body = System.Web.HttpUtility.ParseQueryString(ReadText(request));
        foreach (string name in body) fields[name] = body[name];
      }
      else if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
      {
        foreach (var part in ReadMultipart(request))
          if (part.Name != null && part.FileName == null) fields[part.Name] = part.Text;
      }
      return fields;
    }

    protected static void AnswerBytes(HttpListenerContext context, byte[] data,
      string contentType = "application/octet-stream", int status = 200)
    {
      var response = context.Response;
      response.StatusCode = status;
      response.ContentType = contentType;
      response.ContentLength64 = data.Length;
      response.OutputStream.Write(data, 0, data.Length);
    }

    protected static void AnswerText(HttpListenerContext context, string text,
      string contentType = "text/plain; charset=utf-8", int status = 200) =>
      AnswerBytes(context, Encoding.UTF8.GetBytes(text ?? ""), contentType, status);

    /// <summary>Serialises <paramref name="value"/> (e.g. an anonymous object) with System.Text.Json.</summary>
    protected static void AnswerJson(HttpListenerContext context, object value, int status = 200) =>
      AnswerText(context, System.Text.Json.JsonSerializer.Serialize(value), "application/json; charset=utf-8", status);

    protected static void AnswerStatus(HttpListenerContext context, int status)
    {
      context.Response.StatusCode = status;
      context.Response.ContentLength64 = 0;
    }
  }
}
