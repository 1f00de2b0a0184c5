// Stand-in for the test executor, the program that plays test cases against the simulation
// execution environment; the real executor is not part of this repository.
// It connects to the server, prints every 2048-byte frame it receives (topic id at byte 0, source
// id at 4, content length at 8, content from 12) and, when no frame has come for half a second
// (the server is waiting for the executor), sends one frame of the given topic in the same layout.
// It ends when the server closes the connection.
using System;
using System.Net.Sockets;

string host = args.Length > 0 ? args[0] : "127.0.0.1";
int port = args.Length > 1 ? int.Parse(args[1]) : 8819;
int topicId = args.Length > 2 ? int.Parse(args[2]) : 2;

using TcpClient client = new TcpClient(host, port);
NetworkStream stream = client.GetStream();
Console.WriteLine("已连接 {0}:{1}", host, port);
byte[] frame = new byte[2048];
while (true)
{
    if (!client.Client.Poll(500000, SelectMode.SelectRead))
    {
        byte[] reply = new byte[2048];
        BitConverter.GetBytes(topicId).CopyTo(reply, 0);
        stream.Write(reply, 0, reply.Length);
        Console.WriteLine("发送消息,主题:{0}", topicId);
        continue;
    }
    int got = 0;
    while (got < frame.Length)
    {
        int n = stream.Read(frame, got, frame.Length - got);
        if (n == 0)
        {
            Console.WriteLine("服务端已关闭连接");
            return;
        }
        got += n;
    }
    int length = Math.Min(BitConverter.ToInt32(frame, 8), frame.Length - 12);
    Console.WriteLine("接收到消息,主题:{0} 源:{1} 消息长度:{2} 内容:{3}", BitConverter.ToInt32(frame, 0),
        BitConverter.ToInt32(frame, 4), length, Convert.ToHexString(frame, 12, length));
}
