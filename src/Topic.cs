/*
 * Base description of a data unit's format: an id, a name and a list of fields, with a length kept
 * separately. The constructor sets the id to 0 and creates an empty field list, while the name
 * stays null until assigned.
 */
using System;
using System.Collections;

namespace simiExecutEnviroment
{
    /// <summary>
    /// Topic对象，用于描述数据单元的数据格式以及组成。
    /// 每个topic拥有几个基础属性：
    /// 1、Id;[0-63]
    /// 2、Topic-Name
    /// 3、Fields: Field对象组合
    /// topic-id和topic-name唯一标识一个topic对象
    /// </summary>
    class Topic
    {
        private int _topicId;
        private String name;
        /// <summary>
        /// Untyped list expected to hold Field objects; Message's copy constructor casts each entry
        /// to Field.
        /// </summary>
        private System.Collections.ArrayList _fields;

        public System.Collections.ArrayList Fields
        {
            get { return _fields; }
            set { _fields = value; }
        }


        private int _len;

        /// <summary>
        /// Set only by callers; nothing here derives it from Fields or their lengths.
        /// </summary>
        public int Length
        {
            get { return _len; }
            set { _len = value; }
        }

        /// <summary>
        /// 配置 XML 中注明的TOPIC
        /// </summary>
        public string TopicName
        {
            get { return name; }
            set { name = value; }
        }

        public int TopicId
        {
            get { return _topicId; }
            set { _topicId = value; }
        }

        public Topic()
        {
            this._topicId = 0;
            this._fields = new System.Collections.ArrayList();
        }
    }
}
