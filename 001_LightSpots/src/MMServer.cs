/*
 * Runs a local TCP command server on port 22225 that the game's other windows connect to and poll
 * for game state. Each accepted connection gets an MMSocket whose receive callback, on a
 * thread-pool thread, treats each received chunk as one command, answers at once from cached plane
 * lists and flags those lists for rebuilding. MMServer.Update, on the main thread, then has each
 * socket rebuild the flagged lists and apply any pending plane selection, so a reply carries the
 * lists from the previous rebuild. The accept callback and Update take a lock on the socket list
 * while they use it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using System.Net;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.SceneManagement;
using UnityEngine.VR;

public class MMServer : MonoBehaviour
{
	public static MMServer instance;
	protected TcpListener m_tcpListener;
	private List<MMSocket> sockets;
	/// <summary>
	/// The first instance survives scene loads and owns the listener; any later copy is destroyed
	/// without starting a server.
	/// </summary>
	void Awake()
	{
		if (instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			StartServer();
		}
	}
	
	/// <summary>
	/// Binds to loopback only, so connections can only come from this machine.
	/// </summary>
	public void StartServer()
	{
		sockets = new List<MMSocket>();
		m_tcpListener = new TcpListener(IPAddress.Loopback, 22225);

		m_tcpListener.Start();

		StartListeningForConnections();
	}

	/// <summary>
	/// Each accept is one-shot, so AcceptNewSocket has to start the next one or no further window
	/// is accepted.
	/// </summary>
	void StartListeningForConnections()
	{
		m_tcpListener.BeginAcceptSocket(new AsyncCallback(AcceptNewSocket), m_tcpListener);

		Debug.Log("SERVER ACCEPTING NEW CLIENTS");
	}

	void AcceptNewSocket(IAsyncResult iar)
	{
		MMSocket client = new MMSocket();

		try
		{
			// A failed accept leaves the socket null.
			client.socket = m_tcpListener.EndAcceptSocket(iar);
		}
		catch (SocketException)
		{
			// One accept failed (a window gone during its handshake): the next one is started. A
			// stopped listener throws ObjectDisposedException instead and is left alone.
			StartListeningForConnections();
		}
		catch (Exception)
		{
		}

		if (client.socket != null)
		{
			// The next accept first: a window gone before its greeting must not stop the others.
			StartListeningForConnections();
			client.socket.NoDelay = true;
			client.BeginReceiveData();
			client.Send("CONNECTED");
			// Added last: from here on the main thread (Update, which walks the list while this runs
			// on a pool thread) may close the socket.
			lock (sockets)
			{
				sockets.Add(client);
			}
		}

	}

	/// <summary>
	/// Only the live instance tears down, closing every client and then stopping the listener,
	/// which ends the pending accept.
	/// </summary>
	void OnDestroy()
	{
		if (instance == this)
		{
			for (int i = 0; i < sockets.Count; i++)
			{
				sockets[i].Close();
			}
			if (m_tcpListener != null)
			{
				m_tcpListener.Stop();
				m_tcpListener = null;
			}
			instance = null;
		}
	}
	
	/// <summary>
	/// With no Game, as in another scene, every client is closed and dropped, so windows must
	/// reconnect once a game exists.
	/// </summary>
	void Update()
	{
		lock (sockets)
		{
			if (Game.instance == null)
			{
				for (int i = 0; i < sockets.Count; i++)
				{
					sockets[i].Close();
				}
				sockets.Clear();
				return;
			}
			for (int i = 0; i < sockets.Count; i++)
			{
				sockets[i].Update();
			}
		}
	}

	/// <summary>
	/// ProcessData passes the exact byte count read, so only the received part of the buffer is
	/// decoded.
	/// </summary>
	public static string CompileBytesIntoString(byte[] msg, int len = -1)
	{
		return Encoding.UTF8.GetString(msg, 0, len);
	}

	/// <summary>
	/// Replies are encoded as ASCII, one byte per character.
	/// </summary>
	public static byte[] CompileStringIntoBytes(string msg)
	{
		return Encoding.ASCII.GetBytes(msg);
	}

}








/// <summary>
/// One connected window: its socket, its read buffer, the last built plane list for each window
/// type and the flags that request their rebuild.
/// </summary>
public class MMSocket
{
	/// <summary>
	/// The plane lists start as an empty list message, so replies sent before the first rebuild are
	/// still well formed.
	/// </summary>
	public MMSocket()
	{
		m_readBuffer = new byte[1024];
		planes_adirs="#PLANES*%";
		planes_dbrite="#PLANES*%";
		planes_strip="#PLANES*%";
	}
	/// <summary>
	/// The socket is nulled after closing, so a second call does nothing.
	/// </summary>
	public void Close()
	{
		if (socket != null)
		{
			socket.Close();
			socket = null;
		}
	}
	/// <summary>
	/// Sends asynchronously; the text carries its own # and % markers and no other framing is
	/// added.
	/// </summary>
	public void Send(string msg)
	{
		byte[] sendbuff = MMServer.CompileStringIntoBytes(msg);

		socket.BeginSend(sendbuff, 0, sendbuff.Length, SocketFlags.None, new AsyncCallback(EndSend), msg);

	}

	void EndSend(IAsyncResult iar)
	{
		try
		{
			socket.EndSend(iar);
		}
		catch (Exception)
		{
			// The socket was closed (and set null) while the send was on its way.
		}
	}

	/// <summary>
	/// Reads at most 1024 bytes per call, so a longer command reaches ProcessData in several
	/// pieces.
	/// </summary>
	public void BeginReceiveData()
	{
		socket.BeginReceive(m_readBuffer, 0, m_readBuffer.Length, SocketFlags.None, new AsyncCallback(EndReceiveData), null);
	}
	
	void EndReceiveData(IAsyncResult iar)
	{
		// Every received chunk is handled as one whole command. A zero-byte read (the window has
		// gone) closes the socket; a failed one (the socket was closed) ends the receiving.
		try
		{
			int recv = socket.EndReceive(iar);
			if (recv > 0)
			{
				ProcessData(recv);
				BeginReceiveData();
			}
			else
			{
				Close();
			}
		}
		catch (Exception)
		{
		}
	}
	/// <summary>
	/// Without a game it answers #WAIT%, while loading #LOADING%, and a #SELECT command only stores
	/// the plane name for the main thread. Otherwise a status prefix is built, e.g. no captured
	/// plane, controller 0 and speedup 1 give #STATUS*-;0;1, and each radar tag found sends that
	/// prefix with its own fields and its cached plane list, so one chunk with several tags gets
	/// several replies.
	/// </summary>
	private void SendInfo(String cmd)
	{
		if (Game.instance == null)
		{
			Send("#WAIT%");
			return;
		}
		if (Game.instance.loading)
		{
			Send("#LOADING%");
			return;
		}

		if (cmd.Contains("#SELECT*"))
		{
			Debug.Log("selcmd: "+cmd);
			// For example #SELECT*name% leaves name.
			cmd = cmd.Replace("#SELECT*", string.Empty);
			cmd = cmd.Replace("%", string.Empty);
			select_plane = cmd;
			Send("#SELECT_OK%");
			return;
		}
		
		
		String ret = "#STATUS*";
		if (Game.instance.cmdwin.cap == null)
		{
			ret += "-";
		}
		else
		{
			ret += Game.instance.cmdwin.cap._name;
		}
		ret += ";" + ((int) Settings.instance.controller)+";"+Game.instance.speedup;

		// The airfield goes out as its own message, and all three lists are flagged for
		// rebuilding.
		if (cmd.Contains("#AIRFIELD%"))
		{
			Send("#AIRFIELD*" + Game.instance.airfield.xmlairfield + "%");
			needplanes_adirs = true;
			needplanes_dbrite = true;
			needplanes_strip = true;
		}

		
		if (cmd.Contains("#RADAR_ADIRS*"))
		{
			// The character right after the tag is the push-to-talk flag.
			if (cmd.Contains("#RADAR_ADIRS*1"))
			{
				TowerSpeak.mm_shift = 0.4f;
			}
			needplanes_adirs = true;
			
			String roadstr = String.Empty;
			
			// The plane last captured is kept while it stays at altitude 5 or below and, in a
			// network game, belongs to this controller; otherwise the current capture is used.
			if (Game.instance.cmdwin.cap != null)
			{
				adirs_prevplane = Game.instance.cmdwin.cap;
			}
			if (adirs_prevplane != null)
			{
				if (adirs_prevplane._alt > 5f)
				{
					adirs_prevplane = null;
				}
				else
				if (NetworkGameManager.instance != null && Settings.instance.controller != adirs_prevplane._owner)
				{
					adirs_prevplane = null;
				}
			}
			Airplane plane = adirs_prevplane;
			if (adirs_prevplane == null)
			{
				plane = Game.instance.cmdwin.cap;
			}
			if (plane != null)
			{
				// The route is the name and point count, then x:y per point, e.g. two points give
				// name:2:x1:y1:x2:y2; with no plane it is 00.
				roadstr = plane._name+":"+plane._route.Count;
				for (int i = 0; i < plane._route.Count; i++)
				{
					Vector3 v3 = plane._route[i];
					roadstr += ":"+v3.x+":"+v3.y;
				}
			}
			else
			{
				roadstr = "00";
			}

			// These defaults are sent when there is no plane or no terminal.
			string cur_terminal_str = "-1";
			string cur_route_terminal_str = "-1";
			string cur_action_str = "0";

			if (plane != null && plane._terminal != null)
			{
				cur_route_terminal_str = string.Empty + (plane._terminal.netidx);
			}
			if (plane != null && plane._globalterminal != null)
			{
				cur_terminal_str = string.Empty + (plane._globalterminal.netidx);
			}

			if (plane != null)
			{
				cur_action_str = string.Empty + (int) plane._action;
			}
			// The status closes with % and the cached ADIRS plane list follows as a second message
			// in the same send.
			ret += ";" + AdirsDetect.adirs_roads + ";"+roadstr+";"+cur_terminal_str+";"+cur_route_terminal_str+";"+cur_action_str+"%";
			Send(ret+planes_adirs);
			
		}

		if (cmd.Contains("#RADAR_DBRITE*"))
		{
			if (cmd.Contains("#RADAR_DBRITE*1"))
			{
				TowerSpeak.mm_shift = 0.4f;
			}
			needplanes_dbrite = true;
			String runway_lr_list = String.Empty;
			// Runways are joined with commas, e.g. three entries give a,b,c.
			for (int i = 0; i < Settings.instance.runways.Count; i++)
			{
				runway_lr_list += Settings.instance.runways[i];
				if (i < Settings.instance.runways.Count - 1)
				{
					runway_lr_list += ",";
				}
			}

			ret += ";" + runway_lr_list + "%"+planes_dbrite;
			Send(ret);
		}

		if (cmd.Contains("#RADAR_STRIP*"))
		{
			if (cmd.Contains("#RADAR_STRIP*1"))
			{
				TowerSpeak.mm_shift = 0.4f;
			}
			needplanes_strip = true;
			ret += "%";
			Send(ret+planes_strip);
		}

	}
	

	protected byte[] m_readBuffer;

	private void ProcessData(int numBytesRecv)
	{
		SendInfo(MMServer.CompileBytesIntoString(m_readBuffer, numBytesRecv));

	}

	/// <summary>
	/// Set by SendInfo on the receive thread and cleared by Update on the main thread.
	/// </summary>
	protected bool needplanes_adirs;
	protected bool needplanes_dbrite;
	protected bool needplanes_strip;
	/// <summary>
	/// Built by Update and read by SendInfo for the following replies.
	/// </summary>
	protected string planes_adirs;
	protected string planes_dbrite;
	protected string planes_strip;
	/// <summary>
	/// Plane name from a #SELECT command, applied by Update and then cleared.
	/// </summary>
	protected string select_plane;
	public Socket socket;
	/// <summary>
	/// Plane whose route ADIRS shows; it stays chosen after capture ends while it remains low.
	/// </summary>
	protected Airplane adirs_prevplane;
	public void Update()
	{
		if (Game.instance != null && select_plane != null)
		{
			Game.instance.cmdwin.SetPlane(select_plane);
			select_plane = null;
		}
		// Each flagged list is rebuilt as #PLANES*, then one name;x;y;alt;rot;owner entry ending
		// in * per plane, then %; with no Game the old list is kept.
		if (needplanes_adirs)
		{
			needplanes_adirs = false;
			String str = "#PLANES*";
			if (Game.instance != null)
			{
				int ac = Game.instance.active_airplanes.Count;
				for (int i = 0; i < ac; i++)
				{
					Airplane ap = Game.instance.active_airplanes[i];
					// ADIRS lists planes below altitude 99.5, plus the captured plane at any
					// altitude.
					if (ap._alt >= 99.5f && ap != Game.instance.cmdwin.cap)
					{
						continue;
					}
					str += ap.name + ";" + ap._pos.x + ";" + ap._pos.y + ";" + ap._alt + ";" + ap._rot + ";" +
					       ((int) ap._owner) +
					       "*";
				}
				str += "%";
				planes_adirs = str;
			}
		}
		if (needplanes_dbrite)
		{
			needplanes_dbrite = false;
			String str = "#PLANES*";
			if (Game.instance != null)
			{
				int ac = Game.instance.airplanes.Count;
				for (int i = 0; i < ac; i++)
				{
					Airplane ap = Game.instance.airplanes[i];
					// DBRITE lists active, undeleted planes at altitude 99.5 or above and adds
					// speed in knots and a departure flag of 1 or 0.
					if (ap._deleted || !ap._active || ap._alt < 99.5f)
					{
						continue;
					}
					str += ap.name + ";" + ap._pos.x + ";" + ap._pos.y + ";" + ap._alt + ";" + ap._rot + ";" +
					       ((int) ap._owner) + ";" + ap._type.convertPpfToKnots(ap._lv)+";"+(ap._departure?"1":"0")+
					       "*";
				}
				str += "%";
				planes_dbrite = str;
			}
		}

		if (needplanes_strip)
		{
			needplanes_strip = false;
			String str = "#PLANES*";
			if (Game.instance != null)
			{
				int ac = Game.instance.airplanes.Count;
				for (int i = 0; i < ac; i++)
				{
					Airplane ap = Game.instance.airplanes[i];
					// Strips cover active, undeleted planes that have a shown strip, sending its
					// column texts and whether the cleared mark is visible.
					if (!ap._active || ap._deleted)
					{
						continue;
					}
					if (ap._showstrip == null)
					{
						continue;
					}
					str += ap.name+";"+(ap._showstrip._dep?"1":"0")+";"+((int)ap._owner)+";"+ap._showstrip.col1.text+";"+
							ap._showstrip.col2.text+";"+ap._showstrip.col3.text+";"+ap._showstrip.col4.text+
							";"+ap._showstrip.col5.text+";"+ap._showstrip.col5_b.text+";"+(ap._showstrip.cleared_checkmark.activeSelf?"1":"0")+
							"*";
				}
				str += "%";
				planes_strip = str;
			}
		}

	}
}
