/*
 * A TCP client for the game server in which every message is a 4-byte header (payload length, then
 * message id, each a little-endian UInt16) followed by a FlatBuffers payload. TryConnect or
 * TrySoftReconnect opens the socket. After that, Update is meant to run each frame: it drains all
 * readable bytes without blocking, then sends the messages queued by SendMessage. Incoming frames
 * are rebuilt across reads through headerStream and payloadStream, then passed to
 * handleFramedMessage. Sending also ticks ConnectionQuality, and that tracker in turn receives
 * timing replies through OnConnectionQualityUpdate.
 */
using System;
using System.IO;

using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using FlatBuffers;

using log4net;

using Zeus.Simulation;
using Zeus.Messaging;

using Assets.Scripts.Simulator.Network;

public class ServerConnection : ServerMessageHandler 
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(ServerConnection));
    /// <summary>
    /// Zero-length payload, used for messages made of a header only.
    /// </summary>
    private static readonly byte[] EMPTY = new byte[0];

	// Buffer state
	readonly byte[] buffer = new byte[4080];

	// Header state
	readonly MemoryStream headerStream = new MemoryStream(4);

	// Payload state
	protected MemoryStream payloadStream;
	/// <summary>
	/// Id from the last complete header, kept until its payload has fully arrived.
	/// </summary>
	protected ushort currentMessageID;

	/// <summary>
	/// Filled by SendMessage and drained by TrySend once per Update.
	/// </summary>
	readonly protected List<PendingMessage> pendingMessages = new List<PendingMessage>();

    Socket clientSocket;

    /// <summary>
    /// hostName, port and addressFamily are stored only after a successful TryConnect, so
    /// TrySoftReconnect can reopen the same endpoint.
    /// </summary>
    string hostName;
    int port;
    AddressFamily addressFamily;

    public ServerConnectionQuality ConnectionQuality { get; private set; }

    public ServerConnection() : base()
    {
        // Timing replies from the server flow into the quality tracker through this event.
        ConnectionQuality = new ServerConnectionQuality(this);
        OnConnectionQualityUpdate += ConnectionQuality.NotifyUpdateFromNetwork;
    }

    public event Action<string> OnDisconnected;
    public event Action OnJoinedGame;
    public event Action OnRejoinedGame;

    /// <summary>
    /// Queues instead of writing to the socket, so the message goes out on the next Update while
    /// connected.
    /// </summary>
    protected override void SendMessage(PendingMessage message)
    {
		pendingMessages.Add(message);
    }

	/// <summary>
	/// Reads before sending. If the read finds the peer gone, OnDisconnected fires and sending is
	/// skipped for this frame. Any exception is logged rather than passed on.
	/// </summary>
	public virtual void Update()
	{
		try
		{
			if( clientSocket != null && clientSocket.Connected )
			{
				// check if disconnected
				bool disconnected = TryRead();

				if ( disconnected )
				{
					if ( OnDisconnected != null )
					{
						OnDisconnected( "Disconnected because reasons unknown. Possibly a local wifi loss." );
					}

					return; // no point trying to send
				}

				// else try send
				TrySend();
			}
		}
		catch (System.Exception e)
		{
			logger.Error("Failed to update network Connection", e);
		}
	}

	/// <summary>
	/// Resetting the framing state means a later connection starts at a fresh header instead of
	/// resuming a half-read frame.
	/// </summary>
	public void Disconnect()
	{
		if( clientSocket != null && clientSocket.Connected )
			clientSocket.Disconnect( false );

		clientSocket = null;
		lock ( pendingMessages )
			pendingMessages.Clear();

		payloadStream = null;
		headerStream.Position = 0;
	}

	/// <summary>
	/// Reopens the stored endpoint, discarding any partial frame. On success it raises
	/// OnRejoinedGame instead of OnJoinedGame; on failure it raises OnDisconnected with the
	/// exception message.
	/// </summary>
	public void TrySoftReconnect()
	{
		logger.Info( "Try Soft Reconnect" );

		if ( clientSocket != null )
		{
			try
			{
				// Shutdown throws ObjectDisposedException if the socket was already closed, for
				// example by TryRead after a lost connection; that case is ignored.
				clientSocket.Shutdown( SocketShutdown.Both );
			}
			catch ( ObjectDisposedException )
			{
			}
			clientSocket.Close();
		}

		payloadStream = null;
		headerStream.Position = 0;

		clientSocket = new Socket( addressFamily, SocketType.Stream, ProtocolType.Tcp );

		try
		{
			logger.Info( "Trying to connect to: " + hostName + ":" + port );
			clientSocket.Connect( hostName, port );
		}
		catch ( Exception e )
		{
			logger.Error( "failed to connect", e );

			if ( OnDisconnected != null )
			{
				OnDisconnected( e.Message );
			}

			return;
		}

		logger.Info( "Attemped rejoin..." );
		if ( OnRejoinedGame != null )
		{
			logger.Info( "Will Rejoin" );
			OnRejoinedGame();
		}
		else
		{
			logger.Info( "... but no subscribers to OnRejoinedGame" );
		}
	}

	public virtual void TryConnect( string hostname, int port )
	{
		logger.Debug( "Try connect" );

		if ( clientSocket != null )
		{
			clientSocket.Close();
		}

		if ( hostname.Contains( "localhost" ) )
		{
			hostname = "127.0.0.1";
		}

		payloadStream = null;
		headerStream.Position = 0;

		try
		{
			IPAddress ip;
			if ( !IPAddress.TryParse( hostname, out ip ) )
			{
				ip = Dns.GetHostAddresses( hostname )[0];
			}
			addressFamily = ip.AddressFamily;

			clientSocket = new Socket( addressFamily, SocketType.Stream, ProtocolType.Tcp );

			logger.Debug( "Trying to connect to: " + hostname + ":" + port );
			clientSocket.Connect( hostname, port );
		}
		catch ( Exception e )
		{
			logger.Error( "failed to connect to " + hostname + ":" + port, e );

			if ( OnDisconnected != null )
			{
				OnDisconnected( e.Message );
			}

			return;
		}

		this.hostName = hostname;
		this.port = port;

		// Reached only after Connect returns without throwing.
		JoinGameSuccess();
	}

	/// <summary>
	/// Sends every queued message directly, then empties the queue; the quality tracker is ticked
	/// only on this path.
	/// </summary>
	protected void TrySend()
	{
		foreach ( var val in pendingMessages )
		{
			TrySend( val.messageID, val.buffer );
		}

		pendingMessages.Clear();

		ConnectionQuality.Update();
	}

	/// <summary>
	/// Poll with a zero timeout keeps this non-blocking, and the loop continues while data is
	/// waiting. It returns true only when Receive reports zero bytes, meaning the peer closed, or
	/// throws; the socket is closed in both cases.
	/// </summary>
	protected bool TryRead()
	{
		while ( clientSocket != null )
		{
			bool poll = clientSocket.Poll( 0, SelectMode.SelectRead );

			if ( !poll )
				return false;
						
			int bytesRead;

            try
            {
                bytesRead = clientSocket.Receive( buffer );

                if ( bytesRead <= 0 )
                {
                    clientSocket.Shutdown(SocketShutdown.Both);
                    clientSocket.Close();
                    return true;
                }
            }
            catch( Exception e )
            {
                logger.Warn( "Socket Exception while reading", e );
                clientSocket.Close ();
                return true;
            }

            // Capacity equals bytesRead here. The inner loop switches between header and payload
            // until this chunk is used up, and frames may span several chunks because both streams
            // persist between calls.
            MemoryStream bufferStream = new MemoryStream(buffer, 0, bytesRead);

			while ( bufferStream.Position < bufferStream.Capacity )
			{
				if (payloadStream == null)
				{
					TryReadHeader(bufferStream);
				}

				if (payloadStream != null)
				{
					TryReadPayload(bufferStream);
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Copies bytes until four header bytes are collected. If the chunk ends first, the partial
	/// header waits for the next read. Example: bytes 0A 00 05 00 give payload size 10 and id 5.
	/// </summary>
	protected void TryReadHeader(MemoryStream bufferStream)
	{
		while ((bufferStream.Position < bufferStream.Capacity) && (headerStream.Position < headerStream.Capacity))
		{
			byte b = (byte)bufferStream.ReadByte();
			headerStream.WriteByte(b);
		}

		if (headerStream.Position < 4)
		{
			return;
		}

		headerStream.Position = 0;
		BinaryReader reader = new BinaryReader(headerStream);

		ushort messageSize = reader.ReadUInt16();
		// A size of 0 gives a zero-capacity stream, which TryReadPayload treats as complete at
		// once.
		payloadStream = new MemoryStream(messageSize);

		currentMessageID = reader.ReadUInt16();

		headerStream.Position = 0;
	}

	/// <summary>
	/// Copies the smaller of what is left in the chunk and what the payload still needs. Example: 6
	/// bytes left but 10 needed copies 6 and waits. The copy reads straight from buffer, which
	/// works because bufferStream wraps buffer from offset 0.
	/// </summary>
	protected virtual void TryReadPayload(MemoryStream bufferStream)
	{
		int bytesToRead = (int)Math.Min(bufferStream.Capacity - bufferStream.Position, payloadStream.Capacity - payloadStream.Position);

		payloadStream.Write(buffer, (int)bufferStream.Position, bytesToRead);

		bufferStream.Position += bytesToRead;

		if (payloadStream.Length == payloadStream.Capacity)
		{
			payloadStream.Position = 0;
			// The stream was created with exactly messageSize bytes of capacity, so its buffer is
			// exactly the payload.
			byte[] message = payloadStream.GetBuffer();
			logger.DebugFormat(">>>> {0} ({1}bytes): {2}", currentMessageID, message.Length, BitConverter.ToString(message));

			handleFramedMessage(currentMessageID, new ByteBuffer(message));

			// Clearing this makes TryRead parse a header next.
			payloadStream = null;
		}
	}

	/// <summary>
	/// Writes the frame immediately, skipping the queue. The length is cast to UInt16, so a payload
	/// must be at most 65,535 bytes for the header to match it. Failures, including having no
	/// socket, are only logged.
	/// </summary>
	protected virtual void TrySend(int messageID, byte[] flatBufferMessage)
	{
		try
		{
			var flatBuffer = flatBufferMessage;

			var tbuffer = new byte[flatBuffer.Length + 4];

			var payloadStream = new MemoryStream(tbuffer);
			var binWriter = new BinaryWriter(payloadStream);

			binWriter.Write((UInt16)flatBuffer.Length);
			binWriter.Write((UInt16)messageID);
			binWriter.Write(flatBuffer);

			logger.DebugFormat($"<<<<{messageID}({flatBufferMessage.Length}b)" + BitConverter.ToString( flatBuffer ) );

			clientSocket.Send(tbuffer);
		}
		catch (Exception e)
		{
			logger.ErrorFormat("Failed to send message with id {0} to peer", messageID, e);
		}
	}

	public override void InformPreloadComplete()
	{
		TrySend((int)eClientToServerMessageId.PreloadComplete, EMPTY);
	}

	protected void JoinGameSuccess()
	{
		if ( OnJoinedGame != null )
		{
			OnJoinedGame();
		}
	}

    /// <summary>
    /// Sends a header-only frame whose id is the event code.
    /// </summary>
    public void SendEmptyEvent(byte eventCode)
    {
        TrySend(eventCode, EMPTY);
    }

    /// <summary>
    /// Builds and finishes the FlatBuffer; SizedByteArray returns only the used bytes, which are
    /// then sent at once. The pause and resume requests follow the same pattern.
    /// </summary>
    public void SendTutorialElixirMultiplier(float playerElixirMultiplier, float botElixirMultiplier)
    {
        var builder = new FlatBufferBuilder(1);

        Offset<TutorialElixirMultiplier> offset = TutorialElixirMultiplier.CreateTutorialElixirMultiplier(builder, playerElixirMultiplier, botElixirMultiplier);
        TutorialElixirMultiplier.FinishTutorialElixirMultiplierBuffer(builder, offset);

        var buffer = builder.SizedByteArray();
        TrySend((int)eClientToServerMessageId.TutorialElixirMultiplier, buffer);
    }

    public void SendPauseRequest(Faction faction, int delay)
    {
        var builder = new FlatBufferBuilder(1);

        Offset<PauseGameRequest> offset = PauseGameRequest.CreatePauseGameRequest(builder, delay, faction);
        PauseGameRequest.FinishPauseGameRequestBuffer(builder, offset);

        var buffer = builder.SizedByteArray();
        TrySend((int)eClientToServerMessageId.PauseGameRequest, buffer);
    }

    public void SendResumeRequest(Faction faction, int delay)
    {
        var builder = new FlatBufferBuilder(1);

        Offset<ResumeGameRequest> offset = ResumeGameRequest.CreateResumeGameRequest(builder, delay, faction);
        ResumeGameRequest.FinishResumeGameRequestBuffer(builder, offset);

        var buffer = builder.SizedByteArray();
        TrySend((int)eClientToServerMessageId.ResumeGameRequest, buffer);
    }
}
