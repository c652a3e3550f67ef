// Stand-in for Photon's transport: one TCP connection per client, one JSON message per line, typed values.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;

internal class PhotonLink {
	public readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();
	TcpClient tcp;
	StreamWriter writer;
	volatile bool closed;
	bool downSent;

	// Connects on a background thread, sends the greeting, then queues every line that arrives; "_up"/"_down" mark the ends.
	public PhotonLink (string host, int port, JsonObject hello) {
		Thread t = new Thread(() => Run(host, port, hello)) { IsBackground = true, Name = "PhotonLink" };
		t.Start();
	}

	void Run (string host, int port, JsonObject hello) {
		try {
			tcp = new TcpClient();
			if (!tcp.ConnectAsync(host, port).Wait(3000)) throw new IOException("timeout");
			tcp.NoDelay = true;
			NetworkStream stream = tcp.GetStream();
			writer = new StreamWriter(stream) { AutoFlush = true };
			StreamReader reader = new StreamReader(stream);
			if (closed) { Close(); return; }
			inbox.Enqueue(new JsonObject { ["op"] = "_up" });
			Send(hello);
			string line;
			while (!closed && (line = reader.ReadLine()) != null) {
				if (JsonNode.Parse(line) is JsonObject o) inbox.Enqueue(o);
			}
		} catch (Exception) { }
		Down();
	}

	void Down () {
		lock (inbox) { if (downSent) return; downSent = true; }
		inbox.Enqueue(new JsonObject { ["op"] = "_down" });
		Close();
	}

	public void Send (JsonObject msg) {
		StreamWriter w = writer;
		if (w == null || closed) return;
		try { lock (w) w.WriteLine(msg.ToJsonString()); } catch (Exception) { Down(); }
	}

	public void Close () {
		closed = true;
		try { tcp?.Close(); } catch (Exception) { }
	}

	// Values travel as [tag, value...]: i int, f float, b bool, s string, v Vector3, q Quaternion, a object[].
	public static JsonNode Encode (object o) {
		switch (o) {
			case null: return null;
			case int i: return new JsonArray("i", i);
			case byte or short or long: return new JsonArray("i", Convert.ToInt32(o));
			case float f: return new JsonArray("f", f);
			case double d: return new JsonArray("f", (float)d);
			case bool b: return new JsonArray("b", b);
			case Vector3 v: return new JsonArray("v", v.x, v.y, v.z);
			case Quaternion q: return new JsonArray("q", q.x, q.y, q.z, q.w);
			case object[] a: return new JsonArray("a", EncodeAll(a));
			default: return new JsonArray("s", o.ToString());
		}
	}

	public static JsonArray EncodeAll (System.Collections.Generic.IEnumerable<object> values) {
		return new JsonArray((values ?? new object[0]).Select(Encode).ToArray());
	}

	public static object Decode (JsonNode n) {
		if (!(n is JsonArray a)) return null;
		switch ((string)a[0]) {
			case "i": return (int)a[1];
			case "f": return (float)a[1];
			case "b": return (bool)a[1];
			case "v": return new Vector3((float)a[1], (float)a[2], (float)a[3]);
			case "q": return new Quaternion((float)a[1], (float)a[2], (float)a[3], (float)a[4]);
			case "a": return DecodeAll(a[1]);
			default: return (string)a[1];
		}
	}

	public static object[] DecodeAll (JsonNode n) {
		return n is JsonArray a ? a.Select(Decode).ToArray() : new object[0];
	}
}
