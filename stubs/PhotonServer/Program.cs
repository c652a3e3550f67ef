// Stand-in for the Photon server (master, game and chat): a plain relay on loopback that runs no game code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

class Client {
	public StreamWriter writer;
	public string nick = "";
	public Room room;
	public int actor;
	public string chatUser;
	public HashSet<string> channels = new HashSet<string>();

	public void Send (JsonObject msg) {
		try { writer.WriteLine(msg.ToJsonString()); } catch (Exception) { }
	}
}

class Room {
	public string name;
	public int max;
	public bool open = true;
	public int nextActor = 1;
	public List<Client> members = new List<Client>();
}

static class Program {
	static readonly object gate = new object();
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<Client> chatters = new List<Client>();
	static int roomCount;

	static void Main (string[] args) {
		int port = args.Length > 0 ? int.Parse(args[0]) : 5055;
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.WriteLine("PhotonServer relay listening on " + listener.LocalEndpoint);
		while (true) {
			TcpClient tcp = listener.AcceptTcpClient();
			new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
		}
	}

	static void Serve (TcpClient tcp) {
		tcp.NoDelay = true;
		Client c = new Client();
		try {
			NetworkStream stream = tcp.GetStream();
			c.writer = new StreamWriter(stream) { AutoFlush = true };
			StreamReader reader = new StreamReader(stream);
			string line;
			while ((line = reader.ReadLine()) != null) {
				if (JsonNode.Parse(line) is JsonObject msg) lock (gate) Handle(c, msg);
			}
		} catch (Exception) { }
		lock (gate) {
			Leave(c, false);
			chatters.Remove(c);
		}
		tcp.Close();
	}

	static void Handle (Client c, JsonObject msg) {
		string op = (string)msg["op"];
		switch (op) {
			case "hello":
				c.nick = (string)msg["nick"] ?? "";
				c.Send(new JsonObject { ["op"] = "master" });
				return;
			case "lobby":
				c.Send(new JsonObject { ["op"] = "lobby" });
				return;
			case "random":
				Room free = rooms.FirstOrDefault(r => r.open && (r.max == 0 || r.members.Count < r.max));
				if (free != null) Join(c, free);
				else c.Send(new JsonObject { ["op"] = "randomfail" });
				return;
			case "create":
				// Unlike the Photon server, which refuses a name already in use, a duplicate name
				// makes a second room; a missing name becomes room1, room2 and so on.
				Room room = new Room { name = (string)msg["name"] ?? "room" + (++roomCount), max = (int)msg["max"] };
				rooms.Add(room);
				Console.WriteLine("room " + room.name + " created (max " + room.max + ")");
				Join(c, room);
				return;
			case "leave":
				Leave(c, true);
				return;
			case "chat":
				c.chatUser = (string)msg["user"];
				chatters.Add(c);
				c.Send(new JsonObject { ["op"] = "chatok" });
				return;
			case "sub":
			case "unsub":
				foreach (JsonNode ch in msg["ch"].AsArray()) {
					if (op == "sub") c.channels.Add((string)ch);
					else c.channels.Remove((string)ch);
				}
				c.Send(new JsonObject { ["op"] = op + "ok", ["ch"] = msg["ch"].DeepClone() });
				return;
			case "pub":
				string channel = (string)msg["ch"];
				JsonObject chatMsg = new JsonObject { ["op"] = "msg", ["ch"] = channel, ["from"] = c.chatUser, ["msg"] = msg["msg"]?.DeepClone() };
				foreach (Client other in chatters.Where(o => o.channels.Contains(channel))) other.Send(chatMsg);
				return;
		}
		if (c.room == null) return;
		// Everything else in a room is relayed with the sender's actor ID: to the others, or to all when asked.
		if (op == "open") c.room.open = (bool)msg["open"];
		if (op == "nick") c.nick = (string)msg["nick"];
		bool toAll = msg["all"] != null && (bool)msg["all"];
		msg.Remove("all");
		msg["a"] = c.actor;
		foreach (Client other in c.room.members.ToList()) {
			if (other != c || toAll) other.Send(msg);
		}
	}

	static void Join (Client c, Room room) {
		c.room = room;
		c.actor = room.nextActor++;
		room.members.Add(c);
		JsonArray players = new JsonArray(room.members.Select(m => (JsonNode)new JsonArray(m.actor, m.nick)).ToArray());
		c.Send(new JsonObject { ["op"] = "joined", ["room"] = room.name, ["max"] = room.max, ["open"] = room.open, ["me"] = c.actor, ["players"] = players });
		JsonObject enter = new JsonObject { ["op"] = "enter", ["a"] = c.actor, ["nick"] = c.nick };
		foreach (Client other in room.members.Where(m => m != c)) other.Send(enter);
		Console.WriteLine("actor " + c.actor + " joined " + room.name + " (" + room.members.Count + "/" + room.max + ")");
	}

	// Tells the others (their clients destroy the leaver's objects); an empty room is dropped.
	static void Leave (Client c, bool answer) {
		Room room = c.room;
		if (room != null) {
			room.members.Remove(c);
			c.room = null;
			foreach (Client other in room.members) other.Send(new JsonObject { ["op"] = "gone", ["a"] = c.actor });
			if (room.members.Count == 0) rooms.Remove(room);
			Console.WriteLine("actor " + c.actor + " left " + room.name);
		}
		if (answer) c.Send(new JsonObject { ["op"] = "left" });
	}
}
