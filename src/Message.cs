/*
 * Message is a Topic extended with frame-header data: a sender id, a list of receiver ids, a
 * message name and flags for direction and background handling. Its copy constructor chains
 * through Message() and the base Topic() constructor, so the destination list and the field list
 * already exist before any data is added. It then copies the header values and deep-copies every
 * field tree.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace simiExecutEnviroment
{
    /// <summary>
    /// 消息对象，用于描述来自其他操作员单元的数据以及指向哪些操作员单元
    /// 每种消息具有以下属性：
    /// 1、Id:[0-127]
    /// 2、Topic type:数据类型引用的topic，也是相应格式XML文件
    /// 3、Src Id:[0-127]发送端的操作员的ID 
    /// 4、Des Id:[0-127]接收端操作员的ID，可以有多个（List或者Map）
    ///消息与Topic之间是一种引用关系，是通过消息的Type引用该消息
    ///所做的数据格式的topic的一种引用关系
    /// </summary>
    class Message : Topic
    {
        /// <summary>
        /// 消息问发送者的ID，即是本机的标识，是构成
        /// 消息帧头的一个元素
        /// </summary>
        private int _srcId;
        /// <summary>
        /// 标注发往哪个操作员单位，可以有多个接收者。构成帧头的
        /// 一个元素
        /// </summary>
        private ArrayList _desId;
        /// <summary>
        /// 消息的名称，这个名称是配置文件中MESSAGE元素所带有的
        /// NAME属性的值
        /// </summary>
        private String msgName;
        /// <summary>
        /// 是本地发送的还是接收其他操作员发送过来的
        /// </summary>
        private bool _isRecv;
        /// <summary>
        /// 是否是后台消息.注意：前台后台是操作系统的概念，在这只
        /// 标记该消息是否是需要传送给OMI。
        /// </summary>
        private bool _isBackground;


        
        /// <summary>
        /// 是本地发送的还是接收其他操作员发送过来的
        /// </summary>
        public bool IsRecvMsg
        {
            get { return _isRecv; }
            set { _isRecv = value; }
        }

        /// <summary>
        /// 是否是后台消息.注意：前台后台是操作系统的概念，在这只
        /// 标记该消息是否需要转发送。
        /// </summary>
        public bool IsBackgroundMsg
        {
            get { return _isBackground; }
            set { _isBackground = value; }
        }

        /// <summary>
        /// The base Topic() runs first and supplies an empty Fields list with TopicId 0; this adds
        /// sender 0, an empty receiver list and an empty name.
        /// </summary>
        public Message()
        {
            this._srcId = 0;
            this._desId = new System.Collections.ArrayList();
            this.msgName = string.Empty;
        }

        public Message(Message msg) : this()
        {
            if (msg != null)
            {
                this._srcId = msg.SrcId;
                // Entries go into this message's own list, so changing the receivers of one copy
                // leaves the other unchanged; a null DesId on the source makes AddRange throw
                // ArgumentNullException.
                this._desId.AddRange(msg.DesId);
                this.msgName = msg.MsgName;
                this.TopicId = msg.TopicId;
                this.TopicName = msg.TopicName;
                // IsBackgroundMsg and Length are not copied and keep their defaults, false and 0.
                this.IsRecvMsg = msg.IsRecvMsg;
                foreach (Field f in msg.Fields)
                {
                    // Each field is rebuilt through the Field copy constructor, so the field tree
                    // of the copy is independent of the source tree.
                    Field newField = new Field(f);
                    this.Fields.Add(newField);
                }
            }
        }

        public string MsgName
        {
            get { return msgName; }
            set { msgName = value; }
        }

        public int SrcId
        {
            get { return _srcId; }
            set { _srcId = value; }
        }

        public ArrayList DesId
        {
            get { return _desId; }
            set { _desId = value; }
        }
    }
}
