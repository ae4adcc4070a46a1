/*
 * Moves the 262-byte parameter block between this program and a device in chunks of at most 100
 * registers, opening one TCP connection per ReadBlock or WriteBlock call. Transfer builds each
 * function 03 or 16 request PDU, and Request wraps it in a Modbus TCP header whose transaction
 * counter is kept across calls. Read replies are copied back into the block at the register's byte
 * offset. A short or exception reply raises IOException and ends the transfer partway, so on a
 * write the earlier chunks have already reached the device.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace RMV_Utility
{
    // Reads and writes the device's parameter block over Modbus TCP: register n holds block bytes 2n (high) and 2n+1
    class CDeviceLink
    {
        public const int Block_Size = 262;
        private const int Register_Max = 100;
        private const byte Unit_ID = 1;
        private const byte Function_Read = 3;
        private const byte Function_Write = 16;
        private int TransactionID = 0;

        public byte[] ReadBlock(string Host, int Port)
        {
            byte[] Block = new byte[Block_Size];
            Transfer(Host, Port, Function_Read, Block);
            return Block;
        }

        public void WriteBlock(string Host, int Port, byte[] Block)
        {
            Transfer(Host, Port, Function_Write, Block);
        }

        private void Transfer(string Host, int Port, byte Function, byte[] Block)
        {
            using (TcpClient Client = new TcpClient(Host, Port))
            {
                // 262 bytes are 131 registers, so this loops twice: registers 0 to 99 with Count
                // 100, then 100 to 130 with Count 31.
                for (int Register = 0; Register < Block_Size / 2; Register += Register_Max)
                {
                    int Count = Math.Min(Register_Max, Block_Size / 2 - Register);
                    // A write PDU is function, start, count, byte count and data, giving 6 + 2 ×
                    // Count bytes, while a read carries only function, start and count.
                    byte[] Pdu = new byte[Function == Function_Write ? 6 + Count * 2 : 5];
                    Pdu[0] = Function;
                    Pdu[1] = (byte)(Register >> 8);
                    Pdu[2] = (byte)Register;
                    Pdu[3] = (byte)(Count >> 8);
                    Pdu[4] = (byte)Count;
                    if (Function == Function_Write)
                    {
                        Pdu[5] = (byte)(Count * 2);
                        Array.Copy(Block, Register * 2, Pdu, 6, Count * 2);
                    }

                    byte[] Reply = Request(Client.GetStream(), Pdu);
                    // A read reply holds the function, the byte count and then the data, so the
                    // data starts at offset 2.
                    if (Function == Function_Read)
                        Array.Copy(Reply, 2, Block, Register * 2, Count * 2);
                }
            }
        }

        private byte[] Request(NetworkStream Stream, byte[] Pdu)
        {
            byte[] Frame = new byte[7 + Pdu.Length];
            TransactionID++;
            Frame[0] = (byte)(TransactionID >> 8);
            Frame[1] = (byte)TransactionID;
            // The length field counts the unit ID plus the PDU, and bytes 2 and 3, the protocol
            // ID, stay zero.
            Frame[4] = (byte)((Pdu.Length + 1) >> 8);
            Frame[5] = (byte)(Pdu.Length + 1);
            Frame[6] = Unit_ID;
            Array.Copy(Pdu, 0, Frame, 7, Pdu.Length);
            Stream.Write(Frame, 0, Frame.Length);

            BinaryReader Reader = new BinaryReader(Stream);
            byte[] Header = Reader.ReadBytes(7);
            // A header shorter than 7 bytes means the stream ended, so nothing more is read and
            // the empty reply fails the check below.
            byte[] Reply = Reader.ReadBytes(Header.Length < 7 ? 0 : (Header[4] << 8) + Header[5] - 1);
            if (Reply.Length < 2)
                throw new IOException("The device closed the connection");
            // An exception reply sets the high bit of the function code and puts the exception
            // code in its second byte.
            if (Reply[0] != Pdu[0])
                throw new IOException("The device answered exception code " + Reply[1]);
            return Reply;
        }
    }
}
