/*
 * Reads an interface definition XML file into three static lists of signal fields, topics and
 * messages, and serves name and ID lookups over them. Load must run before any lookup: it resets
 * the lists and parses in a fixed order. Topic fields are built from signal definitions found by
 * name, and each message takes its topic's ID and builds its fields from that topic by topic name.
 * Every value is read from a child element with an exact name and passed through TrimNewLineAndTab
 * before parsing.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections;

namespace simiExecutEnviroment
{
    class IcdParser
    {
        /// <summary>
        /// Signal definitions filled by ParseFields and searched by name in GetField.
        /// </summary>
        static ArrayList m_ICDFields;
        /// <summary>
        /// Topics with their nested field trees, filled by ParseTopics and searched by GetTopic.
        /// </summary>
        static ArrayList m_Topics;
        /// <summary>
        /// Messages built by ParseMessages. GetMessages returns this same list object.
        /// </summary>
        static ArrayList m_Msgs;
        public static void Load(string fn)
        {

            m_ICDFields = new ArrayList();
            m_Topics = new ArrayList();
            m_Msgs = new ArrayList();
            
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(fn);
            // Order matters: ParseTopics calls GetField and ParseMessages calls GetTopic. Load
            // does not use the bool results, so on a failure the entries added before it stay in
            // the lists.
            ParseFields(xmldoc);
            ParseTopics(xmldoc);
            ParseMessages(xmldoc);
            
            Form1.GetInstance().WriteLog(string.Format("主题个数:{0}, 消息个数:{1}", m_Topics.Count,m_Msgs.Count));
        }

        /// <summary>
        /// Builds one Topic per matched element from its name, ID and length children, then fills
        /// its Fields from the "包含信号" child. There is no catch here, so a missing child (First
        /// throws) or non-numeric text propagates out of Load.
        /// </summary>
        private static bool ParseTopics(XmlDocument doc)
        {
            // Selects "主题" elements whose parent is a "主题" element carrying a NUM attribute.
            System.Xml.XmlNodeList nodes = doc.SelectNodes("//主题[@NUM]/主题");
            foreach (XmlNode node in nodes)
            {
                var targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("主题名称")
                                 select flAttr;
                string topicName = TrimNewLineAndTab(targetNode.First().InnerText);
                targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                             where flAttr.Name.Equals("主题ID")
                             select flAttr;
                int topicId = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));

                targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                             where flAttr.Name.Equals("数据长度")
                             select flAttr;
                int len = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));

                targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                             where flAttr.Name.Equals("包含信号")
                             select flAttr;

                Topic topic = new Topic();
                topic.TopicName = topicName;
                topic.TopicId = topicId;
                topic.Length = len;

                ParseTopicFields(targetNode.First().ChildNodes, topic.Fields);

                m_Topics.Add(topic);
            }
            return true;
        }

        /// <summary>
        /// Recursively turns signal entries into Fields built from the definition with the same
        /// name, sets their start word and bit, and appends them to parentContainer. An entry whose
        /// nested "包含信号" child has children adds those sub-entries to the new field's Children, so
        /// a topic holds a tree of fields.
        /// </summary>
        private static void ParseTopicFields(XmlNodeList nodeList, ArrayList parentContainer)
        {
            foreach (XmlNode node in nodeList)
            {
                var targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("信号名称")
                                 select flAttr;
                string fieldName = TrimNewLineAndTab(targetNode.First().InnerText);
                targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                             where flAttr.Name.Equals("起始位")
                             select flAttr;
                int offBit = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));
                targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                             where flAttr.Name.Equals("起始字")
                             select flAttr;
                int offWord = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));

                Field fd = new Field(GetField(fieldName));
                fd.OffsetBit = offBit;
                fd.OffsetWord = offWord;
                parentContainer.Add(fd);

                var targetSignal = from childNode in node.ChildNodes.Cast<XmlNode>()
                                   where childNode.Name.Equals("包含信号")
                                   select childNode;
                if ( targetSignal.Count() > 0 && targetSignal.First().ChildNodes.Count > 0)
                {
                    ParseTopicFields(targetSignal.First().ChildNodes, fd.Children);
                }
            }
        }

        /// <summary>
        /// Reads each signal definition's name, type text and length into a new Field. Any
        /// exception ends the loop and returns false, and the fields added so far remain.
        /// </summary>
        private static bool ParseFields(XmlDocument doc)
        {
            try
            {
                System.Xml.XmlNodeList nodes = doc.SelectNodes("//信号[@NUM]/信号");

                foreach (XmlNode node in nodes)
                {
                    var targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                     where flAttr.Name.Equals("信号名称")
                                     select flAttr;

                    string fieldName = TrimNewLineAndTab(targetNode.First().InnerText);
                    targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("信号类型")
                                 select flAttr;
                    string fieldTypeStr = TrimNewLineAndTab(targetNode.First().InnerText);
                    targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("信号长度")
                                 select flAttr;

                    int fieldLen = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));
                    Field fd = new Field();
                    fd.Name = fieldName;
                    fd.TypeStr = fieldTypeStr;
                    fd.Len = fieldLen;
                    m_ICDFields.Add(fd);
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Gathers the "功能单元消息" entries first, then the "功能节点消息" entries, so m_Msgs keeps that
        /// order. Each message gets its name, source ID, destination list, topic name and topic ID,
        /// plus new Field objects built from the topic's top-level fields. An unknown topic name
        /// makes GetTopic throw; that is caught and returns false, leaving earlier messages in
        /// place.
        /// </summary>
        private static bool ParseMessages(XmlDocument doc)
        {
            try
            {
                System.Xml.XmlNodeList nodes = doc.SelectNodes("//功能单元消息[@NUM]/功能单元消息");
                System.Xml.XmlNodeList nodes1 = doc.SelectNodes("//功能节点消息[@NUM]/功能节点消息");
                ArrayList msgs = new ArrayList();
                foreach (XmlNode node in nodes)
                {
                    msgs.Add(node);
                }
                foreach (XmlNode node in nodes1)
                {
                    msgs.Add(node);
                }

                foreach (XmlNode node in msgs)
                {
                    var targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                     where flAttr.Name.Equals("消息名")
                                     select flAttr;
                    string msgName = TrimNewLineAndTab(targetNode.First().InnerText);

                    targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("消息ID")
                                 select flAttr;
                    int messageId = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));

                    targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("源功能ID")
                                 select flAttr;
                    int messageSrcId = int.Parse(TrimNewLineAndTab(targetNode.First().InnerText));

                    targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("消息主题名称")
                                 select flAttr;
                    string msgTopicName = TrimNewLineAndTab(targetNode.First().InnerText);

                    targetNode = from flAttr in node.ChildNodes.Cast<XmlNode>()
                                 where flAttr.Name.Equals("目的")
                                 select flAttr;

                    ArrayList destIds = new ArrayList();
                    // Each child of "目的" must hold an integer and becomes one destination ID, in
                    // document order.
                    foreach (XmlNode destNode in targetNode.First().ChildNodes)
                    {
                        destIds.Add(int.Parse(TrimNewLineAndTab(destNode.InnerText)));
                    }

                    Message msg = new Message();
                    msg.TopicName = msgTopicName;
                    msg.TopicId = GetTopic(msgTopicName).TopicId;
                    msg.SrcId = messageSrcId;
                    msg.DesId = destIds;
                    msg.MsgName = msgName;
                    foreach ( Field fd in GetTopic(msgTopicName).Fields)
                    {
                        Field fd1 = new Field(fd);
                        msg.Fields.Add(fd1);
                    }
                    m_Msgs.Add(msg);
                }
            }
            catch(Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan that keeps the last field whose name matches, so with duplicate names the
        /// later definition wins. Returns null when nothing matches.
        /// </summary>
        private static Field GetField(string fieldName)
        {
            Field rt = null;
            foreach (Field fd in m_ICDFields)
            {
                if (fd.Name.Equals(fieldName))
                {
                    rt = fd;
                }
            }
            return rt;
        }
        /// <summary>
        /// Returns the first topic with this exact name. First throws InvalidOperationException
        /// when there is none.
        /// </summary>
        public static Topic GetTopic(string topicName)
        {
            var top = from Topic t in m_Topics
                      where t.TopicName.Equals(topicName)
                      select t;
            return top.First();
        }

        /// <summary>
        /// Same lookup by numeric ID, with the same exception when nothing matches.
        /// </summary>
        public static Topic GetTopic(int topicId)
        {
            var top = from Topic t in m_Topics
                      where t.TopicId == topicId
                      select t;
            return top.First();
        }

        /// <summary>
        /// Unlike GetTopic, returns null instead of throwing when no message has this name. With
        /// duplicate names, the first one parsed wins.
        /// </summary>
        public static Message GetMessage(string msgName)
        {
            var top = from Message t in m_Msgs
                      where t.MsgName.Equals(msgName)
                      select t;
            if (top.Count() > 0)
            {
                return top.First();
            }
            else
                return null;
        }
        public static ArrayList GetMessages()
        {
            return m_Msgs;
        }
        

        /// <summary>
        /// Turns carriage returns, line feeds and tabs into spaces, then trims both ends. A value
        /// written as newline, tab, "12", tab, "A", newline becomes "12 A".
        /// </summary>
        private static string TrimNewLineAndTab(string str)
        {
            return str.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ').Trim();
        }
    }
}
