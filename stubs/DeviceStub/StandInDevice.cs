// Stand-in for the RMV-532 / GT-541 device, not the device itself: a Modbus TCP server on 127.0.0.1 that keeps
// the 262-byte parameter block in memory (zeroed, Net ID 1 at 0x105) and answers function 03 (read holding
// registers) and 16 (write multiple registers) from and into it. Register n holds block bytes 2n (high) and 2n+1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStub
{
    public class StandInDevice
    {
        public readonly byte[] Block = new byte[262];
        private readonly TcpListener Listener;

        public StandInDevice(int Port)
        {
            Block[0x105] = 1;
            Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)Listener.LocalEndpoint).Port; }
        }

        public void Run()
        {
            while (true)
            {
                TcpClient Client = Listener.AcceptTcpClient();
                new Thread(() => Serve(Client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient Client)
        {
            try
            {
                using (Client)
                {
                    NetworkStream Stream = Client.GetStream();
                    BinaryReader Reader = new BinaryReader(Stream);
                    byte[] Header;
                    while ((Header = Reader.ReadBytes(7)).Length == 7)
                    {
                        byte[] Reply = Answer(Reader.ReadBytes((Header[4] << 8) + Header[5] - 1));
                        Header[4] = (byte)((Reply.Length + 1) >> 8);
                        Header[5] = (byte)(Reply.Length + 1);
                        Stream.Write(Header, 0, 7);
                        Stream.Write(Reply, 0, Reply.Length);
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        private byte[] Answer(byte[] Pdu)
        {
            if (Pdu[0] != 3 && Pdu[0] != 16)
                return new byte[] { (byte)(Pdu[0] | 0x80), 1 };

            int Start = (Pdu[1] << 8) + Pdu[2];
            int Count = (Pdu[3] << 8) + Pdu[4];
            // Function 16 also accepts 124 or 125 registers here, where the Modbus specification
            // stops a write at 123. A count outside 1 to 125 gets exception code 2 here, where the
            // specification answers an out-of-range quantity with 3.
            if (Count < 1 || Count > 125 || (Start + Count) * 2 > Block.Length)
                return new byte[] { (byte)(Pdu[0] | 0x80), 2 };

            lock (Block)
            {
                if (Pdu[0] == 16)
                {
                    Array.Copy(Pdu, 6, Block, Start * 2, Count * 2);
                    return new byte[] { 16, Pdu[1], Pdu[2], Pdu[3], Pdu[4] };
                }
                byte[] Reply = new byte[2 + Count * 2];
                Reply[0] = 3;
                Reply[1] = (byte)(Count * 2);
                Array.Copy(Block, Start * 2, Reply, 2, Count * 2);
                return Reply;
            }
        }

        static void Main(string[] args)
        {
            StandInDevice Device = new StandInDevice(args.Length > 0 ? Convert.ToInt32(args[0]) : 502);
            Console.WriteLine("RMV-532 / GT-541 stand-in device: Modbus TCP on 127.0.0.1:" + Device.Port);
            Device.Run();
        }
    }
}
