using System;
using System.Text;
using SMS_Utility;

namespace PartsInfoExample
{
	//Decodes a device block into clsPartsInfo, changes the Heartbeat Time and encodes it back
	class Program
	{
		static void Main()
		{
			byte[] bDevice = new byte[262];
			Encoding.ASCII.GetBytes("203.0.113.9", 0, 11, bDevice, 2);
			bDevice[34] = 0x2A; bDevice[35] = 0xF8;			//Remote Server Port 11000
			Encoding.ASCII.GetBytes("GUEST", 0, 5, bDevice, 36);
			Encoding.ASCII.GetBytes("GUEST", 0, 5, bDevice, 68);
			Encoding.ASCII.GetBytes("INTERNET", 0, 8, bDevice, 100);
			bDevice[202] = 10; bDevice[203] = 0x03;			//COM1 115200, 8 data bits, 1 stop bit, no parity
			bDevice[204] = 6; bDevice[205] = 0x43;			//COM2 9600, even parity
			bDevice[240] = 0; bDevice[241] = 10;			//Heartbeat Time 10
			bDevice[243] = 127; bDevice[244] = 22;			//Virtual IP 127.0.0.22
			Encoding.ASCII.GetBytes("RMV", 0, 3, bDevice, 246);
			bDevice[257] = 2;								//Com End Param. 2
			bDevice[261] = 1;								//Net ID

			clsPartsInfo PartsInfo = new clsPartsInfo();
			Array.Copy(bDevice, clsPartsInfo.bSystem, bDevice.Length);
			PartsInfo.MAddr_To_PartsInfo();

			for (int i=0;i<clsPartsInfo.iSystemLen;i++)
				Console.WriteLine(PartsInfo.GetGridData(clsPartsInfo.TreeName_SYSTEM, 0, 0, i) + " = " + PartsInfo.GetGridData(clsPartsInfo.TreeName_SYSTEM, 0, 1, i));
			for (int iPort=0;iPort<clsPartsInfo.iRS232_Max;iPort++)
				for (int i=0;i<clsPartsInfo.iRS232Len;i++)
					Console.WriteLine(PartsInfo.GetGridData(clsPartsInfo.TreeName_RS232, iPort, 0, i) + " = " + PartsInfo.GetGridData(clsPartsInfo.TreeName_RS232, iPort, 1, i));

			PartsInfo.SetGridData(clsPartsInfo.TreeName_SYSTEM, 0, 1, 9, "30");
			PartsInfo.PartsInfo_To_MAddr();

			Console.WriteLine("Heartbeat Time set to 30, changed bytes:");
			for (int i=0;i<bDevice.Length;i++)
				if (bDevice[i] != clsPartsInfo.bSystem[i])
					Console.WriteLine("0x" + i.ToString("X3") + ": " + bDevice[i] + " -> " + clsPartsInfo.bSystem[i]);
		}
	}
}
