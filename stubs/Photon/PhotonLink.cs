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

	// Connects on a background thread, sends the greeting, then queues every line that arrives; "_down" marks the end.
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
			Send(hello);
			string line;
			while (!closed && (line = reader.ReadLine()) != null) {
				if (JsonNode.Parse(line) is JsonObject o) inbox.Enqueue(o);
			}
		} catch (Exception) { }
		inbox.Enqueue(new JsonObject { ["op"] = "_down" });
		Close();
	}

	public void Send (JsonObject msg) {
		StreamWriter w = writer;
		if (w == null || closed) return;
		// A failed write closes the connection; the reader then marks the end.
		try { lock (w) w.WriteLine(msg.ToJsonString()); } catch (Exception) { Close(); }
	}

	public void Close () {
		closed = true;
		try { tcp?.Close(); } catch (Exception) { }
	}

	// Values travel as [tag, value...]: i int, f float, b bool, s string, v Vector3, q Quaternion, a object[]; other types are refused.
	public static JsonNode Encode (object o) {
		switch (o) {
			case null: return null;
			case int i: return new JsonArray("i", i);
			case float f: return new JsonArray("f", f);
			case bool b: return new JsonArray("b", b);
			case string s: return new JsonArray("s", s);
			case Vector3 v: return new JsonArray("v", v.x, v.y, v.z);
			case Quaternion q: return new JsonArray("q", q.x, q.y, q.z, q.w);
			case object[] a: return new JsonArray("a", EncodeAll(a));
			default: throw new NotSupportedException("Photon stand-in: cannot send a " + o.GetType().Name);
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
