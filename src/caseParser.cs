/*
 * Builds the ordered message list for one test case from a case XML file, using messages already
 * loaded by IcdParser as templates. The first messageBlock element is walked in order. Plain
 * messages get their field values filled and may be repeated once per period step. Background
 * messages are listed once, with a sorted list of filled per-period copies kept separately.
 * Refcase entries insert another case file's messages recursively at that point.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Collections;
namespace simiExecutEnviroment
{
class caseParser
{
    /// <summary>
    /// Messages in playback order, including repeated entries from period expansion.
    /// </summary>
    ArrayList m_msgs;
    /// <summary>
    /// One SortedList per background message that has period elements, mapping each period value to
    /// a filled copy.
    /// </summary>
    ArrayList m_backPeriodMsg;
    /// <summary>
    /// File name after the last backslash; a path written only with forward slashes is kept whole.
    /// </summary>
    string m_Name;

    public void Load(string fn)
    {
        // Both lists are recreated here, so calling Load again replaces the previous case.
        m_msgs = new ArrayList();
        m_backPeriodMsg = new ArrayList();
        m_Name = fn.Substring(fn.LastIndexOf("\\") + 1);
        m_msgs.AddRange(GetCaseMessages(fn));
        var recvMessages = from msg in m_msgs.Cast<Message>()
                           where msg.IsRecvMsg
                           select msg;

        // Background messages count toward the send or receive totals according to their
        // direction.
        Form1.GetInstance().WriteLog(string.Format("用例名称:{0}, 发送消息个数:{1}, 接收消息个数:{2}", fn.Substring(fn.LastIndexOf("\\") + 1), m_msgs.Count - recvMessages.Count(), recvMessages.Count()), true);
        
    }

    private ArrayList GetCaseMessages(string fn)
    {
        ArrayList msgs = new ArrayList();
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.Load(fn);
        XmlNode caseNode = xmldoc.SelectSingleNode("//messageBlock");
        foreach (XmlNode node in caseNode.ChildNodes)
        {
            if (node.Name.Equals("message"))
            {
                // background must read "true" or "false" for bool.Parse, which ignores case.
                // direction is read only when the name is known.
                string msgName = node.Attributes["name"].Value;
                string isBackGroundMsg = node.Attributes["background"].Value;
                bool blIsBackGroundMsg = bool.Parse(isBackGroundMsg);
                // If the name is not in the interface definition, GetMessage returns null and the
                // message is skipped.
                Message msg = new Message(IcdParser.GetMessage(msgName));
                if (IcdParser.GetMessage(msgName) != null)
                {
                    if (node.Attributes["direction"].Value.Equals("recv"))
                    {
                        msg.IsRecvMsg = true;
                    }
                    else
                    {
                        msg.IsRecvMsg = false;
                    }
                    if(blIsBackGroundMsg)
                    {
                        msg.IsBackgroundMsg = true;
                        DealBackGroundMsg(ref msg, node);
                        // The background message itself is listed once; its per-period copies go
                        // only to m_backPeriodMsg.
                        msgs.Add(msg);
                    }
                    else
                    {
                        DealMsgField(ref msg, node, msgs);
                    }
                    
                }

            }
            else if (node.Name.Equals("refcase"))
            {
                string strCaseFn = node.Attributes["ref"].Value;
                // With no workspace path the box is shown and only the messages collected so far
                // are returned, so the rest of this file's elements are skipped.
                if (Form1.GetInstance().GetTestCaseWorkspacePath().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show("存在引用消息,请设置测试工程所在工作空间路径(测试工程目录上级路径)后重新启动!");
                    return msgs;
                }
                // The ref attribute is relative to the workspace path, and its forward slashes are
                // turned into backslashes.
                strCaseFn = Form1.GetInstance().GetTestCaseWorkspacePath() + "\\" + strCaseFn.Replace("/", "\\");
                // Folds the doubled separator that appears when the workspace path already ends in
                // a backslash; a leading one (a network share) is kept. A referenced file that
                // refers back to this one recurses with no limit.
                strCaseFn = strCaseFn.Substring(0, 1) + strCaseFn.Substring(1).Replace("\\\\", "\\");
                msgs.AddRange(GetCaseMessages(strCaseFn));
            }
        }
        return msgs;
    }

    public string GetName()
    {
        return m_Name;
    }
    public ArrayList GetAllMsgs()
    {
        return m_msgs;
    }
    /// <summary>
    /// Returns null once index passes the last message, so a caller walking by index knows when to
    /// stop.
    /// </summary>
    public Message GetNextMsg(int index)
    {
        if (index > m_msgs.Count - 1)
            return null;
        else
            return (Message)m_msgs[index];
    }
    public Message GetNextSendMsg()
    {
        return null;
    }

    public ArrayList GetBackGroundPeriodMsg()
    {
        return m_backPeriodMsg;
    }

    /// <summary>
    /// For each period element, copies the message and fills the copy's fields from that period's
    /// field elements, then stores it under the period value in a SortedList. SortedList.Add throws
    /// on a repeated period value. With no period elements nothing is stored.
    /// </summary>
    private void DealBackGroundMsg(ref Message msg, XmlNode node)
    {
        List<XmlNode> periodNodes = node.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Equals("period")).ToList();
        if (periodNodes.Count() > 0)
        {
            SortedList periodMsgs = new SortedList();
            foreach (XmlNode periodNode in periodNodes)
            {
                int repeat = int.Parse(periodNode.Attributes["value"].Value);
                List<XmlNode> fieldNodes = periodNode.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Equals("field")).ToList();
                int i = 0;
                Message msg1 = new Message(msg);
                foreach (Field fd in msg1.Fields)
                {
                    // Fields are matched by position, not by name: the i-th field element sets the
                    // i-th field. There must be at least as many field elements as fields.
                    XmlNode fn = fieldNodes[i++];
                    string fieldName = fn.Attributes["name"].Value;
                    string val = TrimNewLineAndTab(fn.ChildNodes[0].InnerText);
                    var c = from childNode in fn.ChildNodes.Cast<XmlNode>()
                            where childNode.Name.Equals("field")
                            select childNode;
                    // A field element with nested field elements sets the field's Children in
                    // order. Otherwise the text of its first child node becomes the field's value.
                    if (c.Count() > 0)
                    {
                        int j = 0;
                        foreach (Field chd in fd.Children)
                        {
                            XmlNode cc = c.ElementAt(j++);
                            string childName = cc.Attributes["name"].Value;
                            string val1 = TrimNewLineAndTab(cc.ChildNodes[0].InnerText);
                            chd.Value = val1;
                        }
                    }
                    else
                    {
                        fd.Value = val;
                    }
                }
                periodMsgs.Add(repeat, msg1);
            }
            m_backPeriodMsg.Add(periodMsgs);
        }
        
    }

    /// <summary>
    /// With no period children, fills the message and appends it to msgList. With period children,
    /// expands it into one entry per step, from the first period value up to periodCount inclusive.
    /// Each period element makes one copy on its first step and appends that same object on its
    /// later steps, refilling its fields from that period each time.
    /// </summary>
    private void DealMsgField(ref Message msg, XmlNode node, ArrayList msgList)
    {


        List<XmlNode> periodNodes = node.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Equals("period")).ToList();

        if (periodNodes.Count() > 0)
        {
            int periodCount = int.Parse(node.Attributes["periodCount"].Value);
            int initPeriodCount = int.Parse(periodNodes[0].Attributes["value"].Value);
            Message tmpMsg = null;
            foreach (XmlNode periodNode in periodNodes)
            {
                int index = periodNodes.IndexOf(periodNode);
                int repeat = int.Parse(periodNode.Attributes["value"].Value);
                // Example: periods 1 and 3 with periodCount 5. Period 1 runs i=1..2, making copy A
                // and then reusing it. Period 3 is the last one and runs i=3..5 with copy B.
                // msgList receives A, A, B, B, B.
                if (repeat == int.Parse(periodNodes.Last().Attributes["value"].Value))
                {
                    for (int i = repeat; i < periodCount + 1; i++)
                    {
                        Message nextMsg = null;
                        // initPeriodCount advances once per step, so it equals repeat only on the
                        // first step of each period element.
                        if (repeat == initPeriodCount)
                        {
                            nextMsg = new Message(msg);
                            tmpMsg = nextMsg;
                        }
                        else
                        {
                            nextMsg = tmpMsg;
                        }
                        initPeriodCount++;
                        // The period element normally holds only field children, so the recursive
                        // call takes the else branch and appends nextMsg.
                        DealMsgField(ref nextMsg, periodNode, msgList);
                    }
                }
                else
                {
                    int nextRepeat = int.Parse(periodNodes[index + 1].Attributes["value"].Value);
                    for (int i=repeat;i<nextRepeat;i++)
                    {
                        Message nextMsg = null;
                        if (repeat == initPeriodCount)
                        {
                            nextMsg = new Message(msg);
                            tmpMsg = nextMsg;
                        }
                        else
                        {
                            nextMsg = tmpMsg;
                        }
                        initPeriodCount++;
                        DealMsgField(ref nextMsg, periodNode, msgList);
                    }
                }
            }
        }
        else
        {
            List<XmlNode> fieldNodes = node.ChildNodes.Cast<XmlNode>().Where(n => n.Name.Equals("field")).ToList();
            int i = 0;
            foreach (Field fd in msg.Fields)
            {
                XmlNode fn = fieldNodes[i++];
                string fieldName = fn.Attributes["name"].Value;
                string val = TrimNewLineAndTab(fn.ChildNodes[0].InnerText);
                var c = from childNode in fn.ChildNodes.Cast<XmlNode>()
                        where childNode.Name.Equals("field")
                        select childNode;
                if (c.Count() > 0)
                {
                    int j = 0;
                    foreach (Field chd in fd.Children)
                    {
                        XmlNode cc = c.ElementAt(j++);
                        string childName = cc.Attributes["name"].Value;
                        string val1 = TrimNewLineAndTab(cc.ChildNodes[0].InnerText);
                        chd.Value = val1;
                    }
                }
                else
                {
                    fd.Value = val;
                }
            }
            // The filled msg object itself is appended, not a copy.
            msgList.Add(msg);
        }

    }

    private string TrimNewLineAndTab(string str)
    {
        return str.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Trim();
    }
}

}
