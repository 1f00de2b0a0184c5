/*
 * Runs a singleton TCP server on port 8819 that plays stored test cases against a connected
 * executor. Start launches an accept thread and a one-second keepalive timer. Each accepted client
 * gets the next case from caseManager and a receive thread that steps through that case's
 * messages. Messages with IsRecvMsg set are encoded and sent from here, and the rest are read from
 * the socket. The threads share _clientSock, _curCaseParser and the run flags. Each sent frame is
 * a 12-byte little-endian header (topic, source, content length) followed by the content. Frames
 * may carry an injected error or be followed by a random inspection message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Windows.Forms;


namespace simiExecutEnviroment
{
    class TcpServer
    {
        /// <summary>
        /// Every send passes this count, so frames go out at a fixed length with the zeroed
        /// remainder as padding; each Receive reads at most this many bytes.
        /// </summary>
        private const int MSG_LEN = 2048;
        private static TcpServer _instance;

        private Thread _serverConThread;
        private Thread _serverCmdThread;

        private bool _serConRunFlag;
        private bool _serCmdRunFlag;

        private Socket _serverSock;
        private Socket _clientSock;
        private System.Threading.Timer _ClientTestTimer;

        private ArrayList _inspectTopicId;
        private int _curCaseIndex;
        private caseParser _curCaseParser;
        /// <summary>
        /// Guards the lazy creation in GetInstance so two threads cannot each build an instance.
        /// </summary>
        private static Mutex _mtxIns = new Mutex(false);

        public ArrayList InspectTopicIds
        {
            get { return _inspectTopicId; }
            set { _inspectTopicId = value; }
        }

        public static TcpServer GetInstance()
        {
            _mtxIns.WaitOne();
            if (_instance == null)
            {
                _instance = new TcpServer();
            }
            _mtxIns.ReleaseMutex();
            return _instance;
        }

        private TcpServer()
        {
            // Creating a socket here lets Stop close it even before Start; ServerConnectThread
            // replaces it.
            _serverSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <summary>
        /// A Send with a count of 0 puts no payload on the wire; any exception from it is only
        /// written to the console.
        /// </summary>
        private void ClientAliveTest(object obj)
        {
            try
            {
                if (_clientSock != null && _clientSock.Connected)
                    _clientSock.Send(new byte[100], 0, SocketFlags.None);                
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message);
            }            
        }

        public bool Start()
        {
            bool ret = false;
            try
            {
                // Cases restart from the first one on every Start.
                _curCaseIndex = 0;
                _serverConThread = new Thread(ServerConnectThread);
                _serConRunFlag = true;
                _serverConThread.Start();
                _ClientTestTimer = new System.Threading.Timer(ClientAliveTest);
                // First tick immediately, then every 1000 ms.
                _ClientTestTimer.Change(0, 1000);
                ret = true;
            }
            catch (System.Exception)
            {
            }

            return ret;
        }

        public void Stop()
        {
            // Flags are cleared first; closing the listening socket then makes a blocked Accept
            // throw, and the accept loop exits on the cleared flag.
            _serCmdRunFlag = false;
            _serConRunFlag = false;
            _serverSock.Close();
            if (_ClientTestTimer != null)
            {
                _ClientTestTimer.Dispose();
            }
            if (_serverConThread != null)
            {
                // Each thread gets 500 ms to finish before it is aborted.
                if (!_serverConThread.Join(500))
                {
                    _serverConThread.Abort();
                }
            }

            if (_serverCmdThread != null)
            {
                if (!_serverCmdThread.Join(500))
                {
                    _serverCmdThread.Abort();
                }
            }
           
            // Nulling the threads lets a later Stop skip the joins.
            _serverConThread = null;
            _serverCmdThread = null;
            
        }

        private void ServerConnectThread()
        {
            // The previous socket is closed and a fresh one created, because a closed socket
            // cannot be rebound.
            _serverSock.Close();
            _serverSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Binds to the first address Dns.Resolve returns for the wildcard address string, on
            // fixed port 8819.
            IPAddress mIpAddress = Dns.Resolve(IPAddress.Any.ToString()).AddressList[0];
            IPEndPoint serverEndPoint = new IPEndPoint(mIpAddress, 8819);
            _serverSock.Bind(serverEndPoint);

            // Clients are accepted one after another; each new one replaces _clientSock,
            // _curCaseParser and _serverCmdThread, fields that any receive thread still running
            // reads too.
            while (_serConRunFlag)
            {
                try
                {
                    _serverSock.Listen(50);
                    _clientSock = _serverSock.Accept();
                    // GetCase(int) falls back to case 0 when the index is out of range. With two
                    // cases, clients get 0, 1, 0, 0 and so on.
                    _curCaseParser = caseManager.GetCase(_curCaseIndex);
                    Form1.GetInstance().WriteLog(
                        "执行器已连接..... ..端口:" + ((IPEndPoint)(_clientSock.RemoteEndPoint)).Port +
                        ".....执行用例:" + _curCaseParser.GetName(), true);
                    ++_curCaseIndex;
                    _serverCmdThread = new Thread(ServerReceiveThread);
                    _serCmdRunFlag = true;
                    _serverCmdThread.Start();
                }
                catch (System.Exception)
                {
                }
            }

            _serverSock.Close();
        }

        /// <summary>
        /// Runs the step loop on the caller's thread; _clientSock and _curCaseParser must already
        /// be set.
        /// </summary>
        public void test()
        {
            this._serCmdRunFlag = true;
            ServerReceiveThread();
        }

        /// <summary>
        /// The step counter i is passed to GetNextMsg; errorIndex -1 means no message is corrupted.
        /// </summary>
        private void ServerReceiveThread()
        {
            byte[] data = new byte[8192];
            int i = 0;
            DateTime tm;
            bool backgroundFlag = false;             
            int errorIndex=-1;

            // Error injection needs the form option and at least one message with IsRecvMsg, which
            // guarantees the picking loop below can find one.
            if (Form1.GetInstance().GetSimiMsgFieldError() && _curCaseParser.GetAllMsgs().Cast<Message>().Any(m => m.IsRecvMsg))
            {
                Random random = new Random();
                // Picks any message of the case until it is one this program sends; a case that
                // sends nothing has none to pick.
                errorIndex = random.Next(_curCaseParser.GetAllMsgs().Count);
                while (!(_curCaseParser.GetAllMsgs()[errorIndex] as Message).IsRecvMsg)
                {
                    errorIndex = random.Next(_curCaseParser.GetAllMsgs().Count);
                }
            }

            while (_serCmdRunFlag)
            {
                // While the client is not connected, the loop polls every 100 ms until the flag is
                // cleared.
                if (!_clientSock.Connected)
                {
                    Thread.Sleep(100);
                    continue;
                }
                int lenData = 10;

                try
                {
                    // tm marks the start of the step for the 15 ms pacing below.
                    tm = DateTime.Now;
                    //判断消息收发顺序，如果前一个消息是接收，则发送当前消息，否则监测套接字是否有数据
                    Message msg = _curCaseParser.GetNextMsg(i);
                    // The end of the case closes the client socket and ends this thread.
                    if (msg == null)
                    {
                        _serCmdRunFlag = false;
                        _clientSock.Close();
                        return;
                    }
                    // Once a background message has been seen, every later send in this case first
                    // checks for a stray incoming message.
                    if (msg.IsBackgroundMsg)
                    {
                        backgroundFlag = true;
                    }

                    if (msg.IsRecvMsg == false)
                    {
                        
                        // A blocking read; only the first 4 bytes are decoded, as the topic id. A
                        // return of 0 logs nothing, and the step still advances.
                        lenData = _clientSock.Receive(data, MSG_LEN, SocketFlags.None);
                        if (lenData > 0)
                        {
                            int topicId = Coding.GetInt32(data, 0);
                            Form1.GetInstance().WriteLog(String.Format("接收到消息,主题:{0} ", topicId),true);
                        }
                    }
                    else
                    {
                        //如果是单点测试，且有后台周期消息，信息有可能出现前后颠倒，这时需要判断是单点消息还是后台周期消息
                        if (backgroundFlag)
                        {
                            int prevTimeout = _clientSock.ReceiveTimeout;				//记录当前超时时间
                            // A 2 ms wait catches a background periodic message that arrived out
                            // of order before this send; a timeout means there was none.
                            _clientSock.ReceiveTimeout = 2;							//修改超时时间为2毫秒
                                                                                    //超时时间内无消息到来，执行本次单点测试消息的发送
                                                                                    //若有消息到来，表示是后台持续性消息，执行发送
                            try
                            {
                                lenData = _clientSock.Receive(data, MSG_LEN, SocketFlags.None);
                            }
                            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                            {
                                lenData = 0;
                            }
                            _clientSock.ReceiveTimeout = prevTimeout;        //重放原先超时时间
                            if (lenData > 0)
                            {
                                int topicId = Coding.GetInt32(data, 0);
                                Form1.GetInstance().WriteLog(String.Format("接收到背景周期消息,主题:{0} ", topicId), true);
                            }
                        }
                        //发送消息内容，对配置指定错误消息，则对本次消息字段配置的域反码发送
                        Array.Clear(data, 0, data.Length);
                        //发送期望有错的消息
                        for (int j = 0; j < 4; j++)
                        {
                            // Topic 0x0102 is written as 02 01 00 00 in bytes 0 to 3.
                            data[j] = (byte)((msg.TopicId >> j * 8) & 0xff);
                        }
                        for (int j = 4; j < 8; j++)
                        {
                            // Source id goes in bytes 4 to 7.
                            data[j] = (byte)((msg.SrcId >> (j - 4) * 8) & 0xff);
                        }
                        // errorIndex was drawn as a position in GetAllMsgs and is compared here
                        // with the step counter, so at most one step per run is corrupted.
                        byte[] content = Coding.GetMsgContent(msg, errorIndex == i);
                        for (int j = 8; j < 12; j++)
                        {
                            // Content length goes in bytes 8 to 11, and the content follows from
                            // byte 12.
                            data[j] = (byte)((content.Length >> (j - 8) * 8) & 0xff);
                        }
                        for (int j = 0; j < content.Length; j++)
                        {
                            data[j + 12] = content[j];
                        }
                        Form1.GetInstance().WriteLog(String.Format("时间:{0}, 发送消息:{1},主题:{2} 源:{3} 消息长度:{4}", DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond, msg.MsgName, msg.TopicId, msg.SrcId, content.Length));
                        // The log compares the meaningful length (content plus 12) with the fixed
                        // count actually sent.
                        int len = _clientSock.Send(data, MSG_LEN, SocketFlags.None);
                        tm = DateTime.Now;
                        Form1.GetInstance().WriteLog(String.Format("....要求发送字节数：{0}, 实际发送字节数：{1}",
                            content.Length + 12, len),true);
                        // The whole frame buffer, padding included, is dumped to a file named
                        // after the message and step.
                        WriteMsgContentLog(msg.MsgName, i, data);
                        lenData = 0;
                    }
                    ++i;
                    // When checkBox1 is ticked, one random inspection message follows each step,
                    // whether the step sent or received.
                    if ((Form1.GetInstance().Controls["checkBox1"] as CheckBox).Checked)
                    {
                        SendInspectMsgByRandom();
                    }

                    // Holds each step to at least 15 ms after the last send or receive.
                    while (DateTime.Now.Subtract(tm).Ticks / TimeSpan.TicksPerMillisecond < 15)
                    {
                        Thread.Sleep(1);
                    }
                }
                catch (SocketException ex)
                {
                    // A socket error ends this run without closing the client socket.
                    Form1.GetInstance().WriteLog(String.Format("与执行器出现异常,将退出本次执行,信息:{0}, \n{1}", ex.Message, ex.StackTrace), true);
                    _serCmdRunFlag = false;
                    continue;
                }
                catch (System.Exception ex)
                {
                    // Other errors are logged and the loop continues; if one is thrown before ++i,
                    // the same step is tried again.
                    Form1.GetInstance().WriteLog(String.Format("出现异常,信息:{0}, {1}", ex.Message, ex.StackTrace), true);
                    continue;
                }
            }

        }

        /// <summary>
        /// Sends one frame for a topic picked at random from InspectTopicIds, whose entries must be
        /// boxed ints. The frame uses the first ICD message with that topic and has no error.
        /// </summary>
        private void SendInspectMsgByRandom()
        {
            if (_inspectTopicId == null || _inspectTopicId.Count == 0)
            {
                return;
            }
            Random random = new Random();
            int topicId = (int)_inspectTopicId[random.Next(_inspectTopicId.Count)];
            IEnumerable<Message> msgs = from Message m in IcdParser.GetMessages()
                                         where m.TopicId == topicId
                                         select m;
            if (msgs.Count() == 0)
            {
                return;
            }
            // The ICD message is wrapped in a new Message before encoding.
            Message msg = new Message(msgs.First());
            byte[] data = new byte[8192];
            for (int j = 0; j < 4; j++)
            {
                data[j] = (byte)((msg.TopicId >> j * 8) & 0xff);
            }
            for (int j = 4; j < 8; j++)
            {
                data[j] = (byte)((msg.SrcId >> (j - 4) * 8) & 0xff);
            }
            // This call also makes the inspection message m_prevMsg, so the next case message with
            // a different name encodes with no previous field.
            byte[] content = Coding.GetMsgContent(msg, false);
            for (int j = 8; j < 12; j++)
            {
                data[j] = (byte)((content.Length >> (j - 8) * 8) & 0xff);
            }
            for (int j = 0; j < content.Length; j++)
            {
                data[j + 12] = content[j];
            }
            Form1.GetInstance().WriteLog(String.Format("发送监控消息,主题:{0} 源:{1} 消息长度:{2}",
                msg.TopicId, msg.SrcId, content.Length));
            int len = _clientSock.Send(data, MSG_LEN, SocketFlags.None);
            Form1.GetInstance().WriteLog(String.Format("....要求发送字节数：{0}, 实际发送字节数：{1}",
                content.Length + 12, len),true);
        }

        private void WriteMsgContentLog(string msgName, int msgIdx, byte[] content)
        {
            //将消息内容写入日志
            try
            {
                // Slashes become '+' so the message name cannot add directory levels. The file
                // lands in the current directory and is overwritten on each run.
                string fileName = msgName.Replace('\\', '+').Replace('/', '+') + "__" + msgIdx.ToString();

                using (FileStream fs = new FileStream(fileName, FileMode.Create))
                {
                    BinaryWriter bw = new BinaryWriter(fs);
                    foreach (byte b in content)
                    {
                        bw.Write(b);
                    }
                    fs.Flush();
                    bw.Close();
                    fs.Close();
                }
            }
            catch (System.Exception exp)
            {
                // A failed dump only prints to the console and never stops the run.
                Console.Out.WriteLine(exp.Message + "：" + exp.StackTrace);
            }
        }

    }
}
