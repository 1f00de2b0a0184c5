/*
 * Data model for one element of a topic or message layout: a node with a name, type text, byte
 * length, word and bit offsets, a value and nested child fields, forming a tree. The copy
 * constructor walks that tree recursively, so each nested level gets its own Field object and its
 * own child list.
 */
using System;
using System.Collections;

namespace simiExecutEnviroment
{
    /// <summary>
    /// 字段字段或元素对象。
    /// 对应topic或msg下的一个具体单个元素。
    /// 多重嵌套关系
    /// </summary>
    class Field
    {
        /// <summary>
        /// Holds nested Field objects in an untyped list; the copy constructor casts every element
        /// to Field, so anything else stored here makes copying throw InvalidCastException.
        /// </summary>
        private ArrayList _children;
        private object value;
        private String name;
        private int offsetWord;
        private int offsetBit;
        private String typeStr;
        private int len;

        /// <summary>
        /// Kept apart from Value; the copy constructor does not carry it over, so a copy starts
        /// with 0 here.
        /// </summary>
        private int intValue;
        public int IntValue
        {
            get { return intValue; }
            set { intValue = value; }
        }

        public String TypeStr
        {
            get { return typeStr; }
            set { typeStr = value; }
        }

        /// <summary>
        /// 值的长度，以Byte为单位,
        /// 注意：不是以比特为单位。
        /// 默认初始化为0
        /// </summary>
        public int Len
        {
            get { return len; }
            set { len = value; }
        }

        /// <summary>
        /// 嵌套的Field列表
        /// </summary>
        public ArrayList Children
        {
            get { return _children; }
            set { _children = value; }
        }

        /// <summary>
        /// 字偏移
        /// </summary>
        public int OffsetWord
        {
            get { return offsetWord; }
            set { offsetWord = value; }
        }

        /// <summary>
        /// 字内偏移
        /// </summary>
        public int OffsetBit
        {
            get { return offsetBit; }
            set { offsetBit = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public Field()
        {
            this._children = new ArrayList();
        }

        /// <summary>
        /// Passing null yields the same empty node as the default constructor. A non-null source
        /// with a null Children list throws NullReferenceException in the loop.
        /// </summary>
        public Field(Field field) : this()
        {
            if (field != null)
            {
                this._children = new ArrayList();
                foreach (Field f in field.Children)
                {
                    // The recursion depth equals the nesting depth of the source tree; a source
                    // with two children, each holding one child, produces four new Field objects.
                    this._children.Add(new Field(f));
                }

                // Only the reference is copied, so a mutable object stored as Value is shared
                // between the original and the copy.
                this.value = field.Value;
                this.name = field.Name;
                this.offsetBit = field.OffsetBit;
                this.OffsetWord = field.OffsetWord;
                this.typeStr = field.TypeStr;
                this.len = field.Len;
            }
        }
    }
}
