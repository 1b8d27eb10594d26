/*
 * Holds a TCP link to a server on the loopback interface and collects its replies as text in recv.
 * StartConnect tries to connect; on success EndConnect marks the link CONNECTED and starts a
 * receive loop that appends each decoded chunk to recv. Send clears recv before writing, so recv
 * holds only text received after the last request. A clientlive countdown quits the application
 * when no data arrives for a while.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;

public class MMClient : MonoBehaviour {

	public enum CONNECT_STATE
	{
		NOT_CONNECTED,
		CONNECTING,
		CONNECTED,
	}

	public CONNECT_STATE connectState;

	System.Net.Sockets.Socket m_clientSocket;
	byte[] m_readBuffer;
	public string recv;
	public float clientlive;
	IAsyncResult result;

	void Start () {
		this.connectState = CONNECT_STATE.NOT_CONNECTED;
		// Each read takes at most 128 KiB; longer replies arrive over several reads and are joined
		// in recv.
		this.m_readBuffer = new byte[131072];
	}

	public void StartConnect ()
	{	
		// Grants five seconds on the watchdog for this attempt.
		this.clientlive = 5;
		m_clientSocket = new System.Net.Sockets.Socket(
			System.Net.Sockets.AddressFamily.InterNetwork,
			System.Net.Sockets.SocketType.Stream,
			System.Net.Sockets.ProtocolType.Tcp);
		try {
			result = this.m_clientSocket.BeginConnect( IPAddress.Loopback, 22225, new AsyncCallback(EndConnect), null);
			
			// Blocks the calling frame for up to two seconds; on timeout the socket is closed and
			// the state stays NOT_CONNECTED, so MMBase tries again.
			bool success = result.AsyncWaitHandle.WaitOne( TimeSpan.FromSeconds( 2 ) );
			
			if ( !success ){
				m_clientSocket.Close();
				connectState = CONNECT_STATE.NOT_CONNECTED;
				Debug.LogWarning(string.Format("Client unable to connect. Failed"));
				return;
			}	
		}
		catch (Exception ex) {
			Debug.LogError(string.Format("Client exception on beginconnect: {0}", ex.Message));
		}
	}

	void Update () 
	{
		// Unscaled time keeps the watchdog running at the same rate whatever Time.timeScale is.
		this.clientlive -= Time.unscaledDeltaTime;
		if (this.clientlive < 0) {
			Application.Quit ();
		}
		if (this.connectState == CONNECT_STATE.CONNECTING && this.result != null) {
				if (this.result.IsCompleted) {
				this.m_clientSocket.Close();
				this.connectState = CONNECT_STATE.NOT_CONNECTED;
				Debug.LogWarning(string.Format("Client socket closed!"));
				this.result = null;
				}
		}
	}

	void EndConnect(IAsyncResult iar) {
		try {
			m_clientSocket.EndConnect(iar);
		}
		catch (Exception) {
			// A failed connect leaves NOT_CONNECTED, so the next attempt follows.
			return;
		}
		m_clientSocket.NoDelay = true;
		connectState = CONNECT_STATE.CONNECTED;
		BeginReceiveData ();
		Debug.Log ("Client connected");
	}

	public void Disconnect() {
		if (m_clientSocket != null) {
			m_clientSocket.Close();
			this.m_clientSocket = null;
		}
	}

	void OnDestroy() {
		Disconnect ();
		Application.Quit ();
	}

	void BeginReceiveData() {
		m_clientSocket.BeginReceive(m_readBuffer, 0, m_readBuffer.Length, SocketFlags.None, new AsyncCallback(EndReceiveData), null);
	}

	void EndReceiveData(IAsyncResult iar) {
		if (m_clientSocket == null)
						return;

		// A zero-byte read (the game has gone) or a failed one (Disconnect closed the socket
		// before it was set null) ends the loop too.
		try {
			int numBytesReceived = m_clientSocket.EndReceive(iar);
			ProcessData(numBytesReceived);
			if (numBytesReceived > 0)
				BeginReceiveData ();
		}
		catch (Exception) {
		}
	}

	void ProcessData(int numBytesRecv)
	{
		string str = MMServer.CompileBytesIntoString(m_readBuffer,numBytesRecv);
		if (numBytesRecv > 0) {
			// Each non-empty read raises the watchdog to at least two seconds, without lowering a
			// larger value such as the 10 that MMBase sets.
			if (this.clientlive < 2)
				this.clientlive = 2;
			this.recv += str;
		}
	}

	public void Send(string send) {
		this.recv = string.Empty;
		byte[] bytes = MMServer.CompileStringIntoBytes(send);;
		m_clientSocket.BeginSend(bytes, 0, bytes.Length, SocketFlags.None, new AsyncCallback(EndSend), m_clientSocket);
	}

	void EndSend(IAsyncResult iar)
	{
		this.m_clientSocket.EndSend (iar);
	}
}
