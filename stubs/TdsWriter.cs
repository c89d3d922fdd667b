// SQL Server stand-in (not SQL Server): builds the TDS 7.4 reply tokens of one message and sends
// them as type 0x04 packets. Layouts as in MS-TDS (see ../shared/TDS-NOTES.md).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    internal sealed class TdsWriter
    {
        public const byte TypeInt = 0x26, TypeNVarChar = 0xE7, TypeVarBinary = 0xA5;
        private const int c_PacketSize = 4096;
        private MemoryStream m_Buffer = new MemoryStream();
        private long m_LastDone = -1; //offset of the last DONE token, whose DONE_MORE is cleared on Send

        public void Byte(int inValue) { m_Buffer.WriteByte((byte)inValue); }
        public void UShort(int inValue) { Byte(inValue); Byte(inValue >> 8); }
        public void Int(int inValue) { m_Buffer.Write(BitConverter.GetBytes(inValue)); }
        public void Long(long inValue) { m_Buffer.Write(BitConverter.GetBytes(inValue)); }
        public void Bytes(byte[] inValue) { m_Buffer.Write(inValue); }
        public void BVarChar(string inValue) { Byte(inValue.Length); Bytes(Encoding.Unicode.GetBytes(inValue)); }
        public void UsVarChar(string inValue) { UShort(inValue.Length); Bytes(Encoding.Unicode.GetBytes(inValue)); }

        /// <summary>DONE: status 0x10 = count valid, 0x02 = error, 0x20 = attention; DONE_MORE is set but on the last.</summary>
        public void Done(int inStatus, int inCurCmd, long inCount)
        {
            m_LastDone = m_Buffer.Position;
            Byte(0xFD); UShort(inStatus | 0x01); UShort(inCurCmd); Long(inCount);
        }

        public void Error(int inNumber, int inClass, string inMessage)
        {
            byte[] tMessage = Encoding.Unicode.GetBytes(inMessage);
            Byte(0xAA); UShort(4 + 1 + 1 + 2 + tMessage.Length + 1 + 2 * "StandIn".Length + 1 + 4);
            Int(inNumber); Byte(1); Byte(inClass); UsVarChar(inMessage); BVarChar("StandIn"); BVarChar(""); Int(1);
            Done(0x02, 0, 0);
        }

        /// <summary>ENVCHANGE of a transaction: 8 begin (new descriptor), 9 commit, 10 rollback (old descriptor).</summary>
        public void TransactionChange(int inType, long inDescriptor)
        {
            Byte(0xE3); UShort(11); Byte(inType);
            if (inType == 8)
            {
                Byte(8);
                Long(inDescriptor);
                Byte(0);
            }
            else
            {
                Byte(0);
                Byte(8);
                Long(inDescriptor);
            }
            Done(0, 0, 0);
        }

        public void LoginAck()
        {
            const string c_Program = "SQL Server stand-in";
            Byte(0xAD); UShort(1 + 4 + 1 + 2 * c_Program.Length + 4);
            Byte(1); Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(c_Program); Bytes(new byte[] { 16, 0, 0, 1 });
            Done(0, 0, 0);
        }

        /// <summary>A PLP value of a MAX type: total length, one chunk, terminator; null is the PLP NULL.</summary>
        public void Plp(byte[] inValue)
        {
            if (inValue == null)
            {
                Long(-1);
                return;
            }
            Long(inValue.Length);
            if (inValue.Length > 0)
            {
                Int(inValue.Length);
                Bytes(inValue);
            }
            Int(0);
        }

        /// <summary>Sends the tokens as one reply message and empties the buffer.</summary>
        public void Send(NetworkStream inStream, int inSpid)
        {
            byte[] tData = m_Buffer.ToArray();
            if (m_LastDone >= 0)
            {
                tData[m_LastDone + 1] &= 0xFE;
            }
            int tOffset = 0;
            byte tPacketID = 1;
            do
            {
                int tLength = Math.Min(c_PacketSize - 8, tData.Length - tOffset);
                bool tLast = tOffset + tLength == tData.Length;
                byte[] tHeader = { 0x04, (byte)(tLast ? 1 : 0), (byte)((tLength + 8) >> 8), (byte)(tLength + 8), (byte)(inSpid >> 8), (byte)inSpid, tPacketID++, 0 };
                inStream.Write(tHeader);
                inStream.Write(tData, tOffset, tLength);
                tOffset += tLength;
            } while (tOffset < tData.Length);
            m_Buffer = new MemoryStream();
            m_LastDone = -1;
        }
    }
}
