/*
 * Carries raw bytes between a connected socket and a protocol parser on two background threads.
 * Init stores the socket and handler and must come before Bind, which starts the threads only if
 * the socket is already connected. The read thread passes each received chunk to the
 * ProtocolParser built with this instance as its listener. The write thread drains the queue
 * filled by Write, then sleeps on an auto-reset event until Write or Clean signals it. Both loops
 * stop when their flags are cleared, and the end of the read loop closes the socket again and
 * reports the disconnection to the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using System.Net.Sockets;

namespace ObriRex {
    abstract public class PenCommRaw : PacketListener
{
        
    private Socket mSocket;
    private Thread	tRead ;				//受信スレッド
    private Thread	tWrite;				//送信スレッド
    private Boolean	isRunRead;				//受信スレッドが実行中かどうかを示すフラグ
    private Boolean	isRunWrite;				//送信スレッドが実行中かどうかを示すフラグ
    private AutoResetEvent	lockHandleWrite ;		//シグナルを受信するまで、スレッドの実行を停止するのに使用
    protected PenEvent cb;			//リスナ					
    private ProtocolParser parser ;		//パーサへの参照
    /// <summary>
    /// Reused on every read; only the first size bytes returned by Read are passed to the parser.
    /// </summary>
    byte[] readBuffer =new byte[1024];	//受信用バッファ
    /// <summary>
    /// Shared by Write and the write thread; every access locks on the queue itself.
    /// </summary>
    Queue<byte[]> writeQueue	= new Queue<byte[]>();	//送信データ用バッファ
    protected RawWorkResponseHandler mHandler;

    public abstract void onCreatePacket(Packet packet);

    /**
     * PenCommインスタンスを初期化します。
     */
    public PenCommRaw() {
        parser	= new ProtocolParser(this);
    }

    public Boolean isAlive {
        // isRunRead is set inside the read thread, so this stays false briefly after Bind until
        // that thread runs.
        get { return isRunRead && isRunWrite && mSocket.Connected; }
    }
	
    //初期化
    public void Init(Socket soc, RawWorkResponseHandler handler) {
        mHandler = handler;
        mSocket = soc;
        cb = handler.onGetListener();
        // Created unsignalled, so the write thread blocks after its first drain until Write or
        // Clean calls Set.
        lockHandleWrite	= new AutoResetEvent(false);
    }

    public Boolean Bind() {
        // If the socket is not connected, no thread starts and isRunWrite stays false, so Write
        // drops all data.
        if (mSocket.Connected)
        {
            Console.WriteLine("[PenCommRaw] connected");
            StartThread();
            return true;
        }
        return false;
    }
    
    public Boolean UnBind() {
        isRunRead	= false ;
        isRunWrite = false ;
        Clean();
        Console.WriteLine("[PenCommRaw] disconnected ");
        return true;
    }

    void StartThread() {
    
        tRead = new Thread(new ThreadStart(ReadRun));
        tRead.Name = "tRead by Bind()";
        tRead.IsBackground	= true;
        tRead.Start();

        tWrite = new Thread(new ThreadStart(WriteRun));
        tWrite.Name = "tWrite by Bind()";
        tWrite.IsBackground	= true;
        isRunWrite = true;
        tWrite.Start();
    
    }

    public void Clean() {
        Console.WriteLine("[PenCommRaw] Clean");
        isRunRead	= false;
        isRunWrite	= false;
        // Wakes a write thread blocked in WaitOne so it sees the cleared flag and exits.
        lock (lockHandleWrite) { lockHandleWrite.Set(); }
        try {
            mSocket.Close();
        } catch (Exception e) {
            Console.WriteLine("[PenCommRaw] Clean error" + e);
        }
    }
    /// <summary>
    /// Like Clean but without setting the write event, so a writer waiting in WaitOne is not woken
    /// by this call.
    /// </summary>
    public void CleanNoNotify() {
        isRunRead = false;
        isRunWrite = false;
        try {
            mSocket.Close();
        } catch (Exception e) {
            Console.WriteLine("[PenCommRaw] Clean error" + e);
        }
    }
    public Boolean Reclean() {
        try {
            mSocket.Close();
        } catch (SocketException e) {
            Console.WriteLine("[PenCommRaw] ReClean error " + e);
            return false;
        }
        return true;
    }
    public void Write(byte[] mbyte) {

        // isRunWrite becomes true before the write thread starts, so writes issued right
        // after Bind are queued.
        if (!isRunWrite) {
            Console.WriteLine("[PenCommRaw] Write Thread is not alive.");
            return;
        }
		
        lock (writeQueue) { writeQueue.Enqueue(mbyte); }
        lock (lockHandleWrite) { lockHandleWrite.Set(); }
    }
    void WriteRun() {
        Console.WriteLine("[PenCommRaw] Write Thread is Start");
		
        Stream stream = null;
        try {
            stream = new NetworkStream(mSocket);
        } catch(Exception e) {
            Console.WriteLine(e.StackTrace);
            Clean();
            return;
        }

        isRunWrite = true;
		
        while (stream.CanWrite && isRunWrite) {
            // Drains the whole queue before waiting, so several Writes covered by one signal are
            // all sent.
            while (true)
            {
                byte[] b;
                lock (writeQueue) { if (writeQueue.Count == 0) break; b = writeQueue.Dequeue(); }
                if ((b!=null) && (b.Length > 0))
                {
                    try {
                        stream.Write(b, 0, b.Length);
                        stream.Flush();
                    } catch (Exception e) {
                        Console.WriteLine(e.StackTrace);
                        // Leaves the rest of the queue unsent until the next signal.
                        break;
                    }
                }
            }

            // AutoResetEvent resets after releasing one waiter, so each Set wakes this loop once.
            lockHandleWrite.WaitOne();
        }
		
        Console.WriteLine("[PenCommRaw] Write Thread is Terminated");
    }
    void ReadRun() {
        Console.WriteLine("[PenCommRaw] Read Thread is Started");

        isRunRead = true;
        Stream stream = null;
        try {
            stream = new NetworkStream(mSocket);
        } catch(Exception e) {
            Console.WriteLine(e.StackTrace);
            Clean();
            return;
        }
        
        while (stream.CanRead && isRunRead) {
			
            try {
                int size = stream.Read(readBuffer, 0, readBuffer.Length);
                // A zero-byte read means the peer closed the connection.
                if (size == 0) {
                    Clean();
                    break;
                }
                parser.Put(readBuffer, size);
            } catch (Exception e) {
                Console.WriteLine(e.StackTrace);
                Clean();
                break;
            }
        }
        Console.WriteLine("[PenCommRaw] Read Thread is Terminated");
        // Runs on every exit from the read loop, including a Clean from another thread, so the
        // handler learns of the disconnection here.
        onCatchDisconnection();
    }
    void finalizeOneMoreTime()
    {
        try
        {
            mSocket.Close();
        }
        catch (System.Exception)
        { }
    }

    private void onCatchDisconnection()
    {
        // Exceptions from this second close are swallowed, so onDisconnect is still called.
        finalizeOneMoreTime();
        mHandler.onDisconnect();
    }
}
}
