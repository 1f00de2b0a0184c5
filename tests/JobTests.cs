/*
 * Drives the singleton window and the TCP server through the same calls the window makes, then
 * acts as the executor over port 8819 by sending and reading 2048-byte frames. Every test goes
 * through one shared window and one shared server, so the tests run one at a time. Stop returns
 * the server, both check boxes and the topic ID text box to their defaults for the next test. Each
 * frame keeps its topic ID in bytes 0–3, its source ID in bytes 4–7, its content length in bytes
 * 8–11, and its content from byte 12.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace simiExecutEnviroment
{
    /// <summary>
    /// Each test joins the parts as the main window does; the server is a singleton on port 8819,
    /// so the tests run one at a time and stop it at the end.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// A relative path, resolved against the test run's working directory.
        /// </summary>
        const string Icd = "samples/icd.xml";

        static CheckBox Box(string name)
        {
            // Finds the check box by the Name the designer gave it. The as cast yields null if the
            // name is wrong.
            return Form1.GetInstance().Controls[name] as CheckBox;
        }

        /// <summary>
        /// Starts the window from the command line arguments and connects as the executor.
        /// </summary>
        static NetworkStream StartAndConnect(string caseFile, string logFile)
        {
            // SetArgument starts the server, which may not be listening yet, so the connection is
            // retried.
            Form1.GetInstance().SetArgument(caseFile, Icd, logFile);
            for (int i = 0; ; i++)
            {
                try
                {
                    TcpClient client = new TcpClient("127.0.0.1", 8819);
                    // If an expected frame never arrives, the read fails after five seconds
                    // instead of hanging the test.
                    client.ReceiveTimeout = 5000;
                    return client.GetStream();
                }
                catch (SocketException)
                {
                    // Up to 51 attempts 100 ms apart, about five seconds, before the last
                    // SocketException is rethrown.
                    if (i == 50) throw;
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Reads one whole 2048-byte frame, or null when the server closed the connection.</summary>
        static byte[] ReadFrame(NetworkStream stream)
        {
            byte[] frame = new byte[2048];
            int got = 0;
            while (got < frame.Length)
            {
                // Read can return only part of a frame, so reading continues until all 2048 bytes
                // are in.
                int n = stream.Read(frame, got, frame.Length - got);
                // A zero-byte read means the server closed the connection. Any partial frame is
                // dropped, and tests use the null result to assert that the case has ended.
                if (n == 0) return null;
                got += n;
            }
            return frame;
        }

        static void SendFrame(NetworkStream stream, int topicId)
        {
            byte[] frame = new byte[2048];
            // The topic ID goes in bytes 0–3 in machine byte order; the rest of the frame stays
            // zero.
            BitConverter.GetBytes(topicId).CopyTo(frame, 0);
            stream.Write(frame, 0, frame.Length);
        }

        static void Stop()
        {
            // Only the server is stopped. The log file name set by SetArgument stays on the window
            // and is replaced by the next SetArgument call.
            TcpServer.GetInstance().Stop();
            Box("checkBox1").Checked = false;
            Box("checkBoxFieldError").Checked = false;
            Form1.GetInstance().Controls["textBoxInspectIds"].Text = "";
        }

        [Fact]
        public void IcdLoadBuildsMessagesWithNestedFields()
        {
            IcdParser.Load(Icd);
            // The sample ICD defines three messages. Field 1 of the navigation message is a parent
            // whose second child begins at word offset 1.
            Assert.Equal(3, IcdParser.GetMessages().Count);
            Message msg = IcdParser.GetMessage("导航消息");
            Assert.Equal(1, msg.TopicId);
            Assert.Equal(10, msg.SrcId);
            Field pos = msg.Fields[1] as Field;
            Assert.Equal(new[] { "经度", "纬度" }, new[] { (pos.Children[0] as Field).Name, (pos.Children[1] as Field).Name });
            Assert.Equal(1, (pos.Children[1] as Field).OffsetWord);
            Assert.Equal("状态回报", IcdParser.GetMessage("状态回报").MsgName);
        }

        [Fact]
        public void CaseLoadExpandsPeriodsAndFollowsRefcase()
        {
            IcdParser.Load(Icd);
            caseManager.Load(new ArrayList { "samples/case_navigation.xml", "samples/case_ref.xml" });
            // GetCase accepts both a load index and the case's file path. The referenced case
            // expands to the three messages listed below.
            ArrayList msgs = caseManager.GetCase(0).GetAllMsgs();
            Assert.Equal(6, msgs.Count);
            Assert.True((msgs[0] as Message).IsBackgroundMsg);
            Assert.Single(caseManager.GetCase(0).GetBackGroundPeriodMsg());
            Assert.Equal("导航消息", (msgs[3] as Message).MsgName);
            Assert.True((msgs[3] as Message).IsRecvMsg);
            Assert.False((msgs[4] as Message).IsRecvMsg);
            ArrayList refMsgs = caseManager.GetCase("samples/case_ref.xml").GetAllMsgs();
            Assert.Equal(new[] { "导航消息", "状态回报", "控制命令" }, new[] { (refMsgs[0] as Message).MsgName, (refMsgs[1] as Message).MsgName, (refMsgs[2] as Message).MsgName });
        }

        [Fact]
        public void CaseSkipsMessageMissingFromIcdAndStartsAtFirstPeriod()
        {
            IcdParser.Load(Icd);
            // The first message names no ICD message and is expected to be skipped. That leaves
            // one plain message plus a periodic one with periodCount 3 and its first period at 2.
            File.WriteAllText("case_unknown.xml", "<testcase><messageBlock>" +
                "<message name=\"不存在\" background=\"false\" direction=\"recv\"><field name=\"x\">1</field></message>" +
                "<message name=\"控制命令\" background=\"false\" direction=\"recv\"><field name=\"命令\">1</field></message>" +
                "<message name=\"控制命令\" background=\"false\" direction=\"recv\" periodCount=\"3\">" +
                "<period value=\"2\"><field name=\"命令\">2</field></period></message>" +
                "</messageBlock></testcase>");
            caseParser parser = new caseParser();
            parser.Load("case_unknown.xml");
            // The periodic message starts at step 2, so it is played for steps 2 and 3.
            Assert.Equal(3, parser.GetAllMsgs().Count);
            Assert.Equal("控制命令", (parser.GetAllMsgs()[0] as Message).MsgName);
            // The third message is step 3, which has no period of its own, so it keeps the value
            // "2" set at period 2.
            Assert.Equal("2", ((parser.GetAllMsgs()[2] as Message).Fields[0] as Field).Value);
        }

        [Fact]
        public void CommandLineStartPlaysCaseAndWritesLogAndFrames()
        {
            // Removes output from earlier runs so the file assertions see only this run.
            // File.Delete does not throw when the file is absent.
            File.Delete("run.log");
            File.Delete("导航消息__3");
            byte[] navFrame = null;
            NetworkStream stream = StartAndConnect("samples/case_navigation.xml", "run.log");
            try
            {
                // The background message comes first and is awaited from the executor.
                SendFrame(stream, 2);
                int[] counts = new int[3];
                byte[] frame = null;
                for (int k = 0; k < 3; k++)
                {
                    frame = ReadFrame(stream);
                    Assert.Equal(1, Coding.GetInt32(frame, 0));
                    Assert.Equal(10, Coding.GetInt32(frame, 4));
                    Assert.Equal(16, Coding.GetInt32(frame, 8));
                    counts[k] = Coding.GetInt32(frame, 12);
                    Assert.InRange(Coding.GetInt32(frame, 16), 0, 99);
                    Assert.Equal(25, Coding.GetInt32(frame, 20));
                }
                Assert.Equal(new[] { counts[0] + 1, counts[0] + 2 }, new[] { counts[1], counts[2] });
                navFrame = frame;

                // A second executor frame releases the next message, topic 3 with first content
                // byte 7. After that, the server is expected to close the connection.
                SendFrame(stream, 2);
                frame = ReadFrame(stream);
                Assert.Equal(3, Coding.GetInt32(frame, 0));
                Assert.Equal(7, frame[12]);
                Assert.Null(ReadFrame(stream));
            }
            finally
            {
                Stop();
            }
            // The last navigation frame, the fourth step of the case, is also written to a file.
            Assert.Equal(navFrame, new ArraySegment<byte>(File.ReadAllBytes("导航消息__3"), 0, 2048));
            string log = File.ReadAllText("run.log");
            Assert.Contains("消息个数:3", log);
            Assert.Contains("执行器已连接", log);
            Assert.Contains("发送消息:控制命令", log);
            Assert.DoesNotContain("异常", log);
        }

        [Fact]
        public void InspectionMessageFollowsEveryStepWhileChecked()
        {
            // With random monitor messages on and monitor topic 2, the expected frame order is
            // topic 2, topic 3, topic 2, then close.
            Box("checkBox1").Checked = true;
            Form1.GetInstance().Controls["textBoxInspectIds"].Text = "2";
            NetworkStream stream = StartAndConnect("samples/case_status.xml", "inspect.log");
            try
            {
                SendFrame(stream, 2);
                Assert.Equal(2, Coding.GetInt32(ReadFrame(stream), 0));
                Assert.Equal(3, Coding.GetInt32(ReadFrame(stream), 0));
                Assert.Equal(2, Coding.GetInt32(ReadFrame(stream), 0));
                Assert.Null(ReadFrame(stream));
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void FieldErrorInvertsTheOnlySentMessageEvenWhenLast()
        {
            Box("checkBoxFieldError").Checked = true;
            // A case with nothing to send has no message to invert and still plays to its end.
            File.WriteAllText("case_await.xml", "<testcase><messageBlock>" +
                "<message name=\"状态回报\" background=\"false\" direction=\"send\"><field name=\"状态\">0</field></message>" +
                "</messageBlock></testcase>");
            NetworkStream stream = StartAndConnect("case_await.xml", "error.log");
            try
            {
                SendFrame(stream, 2);
                Assert.Null(ReadFrame(stream));
            }
            finally
            {
                // Only the server is stopped here, so the field-error box stays checked for the
                // second run.
                TcpServer.GetInstance().Stop();
            }
            stream = StartAndConnect("samples/case_status.xml", "error.log");
            try
            {
                SendFrame(stream, 2);
                byte[] frame = ReadFrame(stream);
                Assert.Equal(3, Coding.GetInt32(frame, 0));
                // 0xF8 is the bitwise complement of 0x07.
                Assert.Equal(0xF8, frame[12]);
            }
            finally
            {
                Stop();
            }
        }

        [Fact]
        public void FieldsSharingAWordAreCombinedAndChildrenKeepTheirPreviousValue()
        {
            IcdParser.Load(Icd);
            Message msg = new Message();
            msg.MsgName = "打包";
            msg.TopicId = 1;
            Field parent = new Field();
            // Word 0 holds two 4-bit children of a 32-bit parent, and word 1 holds two 4-bit
            // top-level fields. The first pass packs "$previous+1" to 1 and puts 3 above it,
            // giving 0x31. Word 1 packs 5 and 6 into 0x65.
            parent.Len = 32;
            parent.Children.Add(NibbleField(0, 0, "$previous+1"));
            parent.Children.Add(NibbleField(0, 4, "3"));
            msg.Fields.Add(parent);
            msg.Fields.Add(NibbleField(1, 0, "5"));
            msg.Fields.Add(NibbleField(1, 4, "6"));
            byte[] first = Coding.GetMsgContent(msg, false);
            Assert.Equal(new byte[] { 0x31, 0x65 }, new[] { first[0], first[4] });
            // The second pass starts from the child's previous value 1, giving 2, so byte 0
            // becomes 0x32.
            Assert.Equal(0x32, Coding.GetMsgContent(msg, false)[0]);
        }

        static Field NibbleField(int offsetWord, int offsetBit, string value)
        {
            Field field = new Field();
            field.Len = 4;
            field.OffsetWord = offsetWord;
            field.OffsetBit = offsetBit;
            field.Value = value;
            return field;
        }

        [Fact]
        public void ExpressionsMeetTheirBoundAndUsePreviousValue()
        {
            // "$value=25" gives 25 whatever the previous value is, and "$previous+1" with previous
            // 4 gives 5.
            Assert.Equal(25, Expression.Calculate("$value=25", 0));
            Assert.Equal(5, Expression.Calculate("$previous+1", 4));
        }
    }
}
