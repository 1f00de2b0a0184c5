/*
 * Encodes a message's fields into a little-endian byte payload and decodes 32-bit integers from
 * received bytes. GetMsgContent walks the top-level fields, gets each field's bytes from
 * GetFieldValue, which recurses into child fields, and ORs them into a zeroed buffer at word
 * offsets. A field value is either a plain unsigned number or an expression evaluated against the
 * matching field of the previously encoded message. That previous message lives in the static
 * m_prevMsg and is shared by every caller.
 */
using System;

namespace simiExecutEnviroment
{
    class Coding
    {
        /// <summary>
        /// Last message GetMsgContent finished encoding; any caller's call, case or inspection
        /// message, replaces it.
        /// </summary>
        static Message m_prevMsg = null;

        public static int GetInt32(byte[] data, int index)
        {
            int ret = 0;
            for (int i = 0; i < 4; i++)
            {
                // Little-endian: bytes 01 02 00 00 at index give 0x0201 = 513.
                ret |= data[index + i] << (i * 8);
            }
            return ret;
        }

        public static byte[] GetMsgContent(Message msg, bool simiError)
        {
            // Eight bytes per unit of the topic's Length, e.g. Length 4 gives 32 zeroed bytes, so
            // fields can be OR-ed in.
            byte[] result = new byte[IcdParser.GetTopic(msg.TopicId).Length * 8];

            try
            {
                Field prevField = null;
                for (int i = 0; i < msg.Fields.Count; i++)
                {
                    Field field = msg.Fields[i] as Field;
                    if (m_prevMsg != null)
                    {
                        // Previous fields are paired by position, so they are used only when the
                        // name and field count both match.
                        if (m_prevMsg.MsgName.Equals(msg.MsgName) && m_prevMsg.Fields.Count == msg.Fields.Count)
                        {
                            prevField = m_prevMsg.Fields[i] as Field;
                        }
                        else
                        {
                            prevField = null;
                        }
                    }

                    byte[] val = GetFieldValue(field, prevField);
                    if (simiError)
                    {
                        // Error simulation inverts only the first byte of each top-level field.
                        val[0] = (byte)~val[0];
                    }
                    for (int j = 0; j < GetFieldByteLength(field); j++)
                    {
                        // OffsetWord counts 4-byte words, so OffsetWord 2 starts at byte 8; OR-ing
                        // lets bit fields that share a word combine.
                        result[field.OffsetWord * 4 + j] |= val[j];
                    }
                }
                // Reached only when every field encoded; after an exception m_prevMsg keeps the
                // older message and the partly filled buffer is returned.
                m_prevMsg = msg;
            }
            catch (System.Exception)
            {
            }
            return result;
        }

        private static byte[] GetFieldValue(Field field, Field prevField)
        {
            byte[] result = new byte[GetFieldByteLength(field)];

            // Child offsets are relative to the parent's own byte span, and each previous child is
            // picked by the same list position.
            if (field.Children.Count > 0)
            {
                foreach (Field child in field.Children)
                {
                    byte[] val = GetFieldValue(child, prevField == null ? null : prevField.Children[field.Children.IndexOf(child)] as Field);
                    for (int j = 0; j < GetFieldByteLength(child); j++)
                    {
                        result[child.OffsetWord * 4 + j] |= val[j];
                    }
                }
            }
            else
            {
                UInt64 valInt64 = 0;
                //如果是字符串（含表达式的），则解析表达式
                if (field.Value.ToString().IndexOfAny(Expression.ExpressionChars) >= 0)
                {
                    string exp = field.Value.ToString();
                    // The expression receives the previous field's IntValue, or 0 when there is no
                    // previous field.
                    valInt64 = (UInt64)Expression.Calculate(exp, prevField == null ? 0 : prevField.IntValue);
                }
                else
                {
                    valInt64 = UInt64.Parse(field.Value.ToString());
                }
                // The unshifted value is kept so the next message's expression can read it.
                field.IntValue = (int)valInt64;
                // Value 5 with OffsetBit 3 becomes 40 (0x28); bytes past the field's byte length
                // are dropped.
                valInt64 <<= field.OffsetBit;
                for (int j = 0; j < GetFieldByteLength(field); j++)
                {
                    result[j] = (byte)(valInt64 & 0xff);
                    valInt64 >>= 8;
                }
            }
            return result;
        }

        private static int GetFieldByteLength(Field field)
        {
            // Bits are rounded up to whole bytes: Len 12 gives 2, Len 16 gives 2, Len 0 gives 0.
            int uLen=field.Len / 8;
            if (field.Len % 8 != 0)
            {
                uLen += 1;
            }
            return uLen;
        }
    }
}
