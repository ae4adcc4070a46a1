/*
 * Holds the device's configuration as string grids (system rows, serial ports, phone-book groups
 * and alarm-message channels) and converts them to and from the flat byte array bSystem. An editor
 * reads and writes cells through GetGridData and SetGridData, selecting the grid by comparing a
 * type string against the four TreeName values. MAddr_To_PartsInfo decodes bSystem into the grids,
 * and PartsInfo_To_MAddr zeroes the byte arrays and encodes the grids back. All arrays and counts
 * are static and shared by every instance. The grids, maxima and Column_Number must be set before
 * the constructor runs, because it divides by them.
 */
using System;
using System.Text;

namespace SMS_Utility
{	
	public partial class clsPartsInfo 
	{
		//供其他Class使用
		public static byte[] bSystem;
		/// <summary>
		/// Within this class these two arrays are only zeroed by Clear_ModbusArray; the conversion
		/// methods read and write bSystem alone.
		/// </summary>
		public static byte[] bPhoneBook;
		public static byte[] bAlarmMessage;
		static string strLanguage;

		/// <summary>
		/// Size of the first dimension of the matching three-dimensional grid, used as loop bound,
		/// index limit and divisor.
		/// </summary>
		public static int iRS232_Max;
		public static int iPhoneGroup_Max;
		public static int iAlarmChannel_Max;

		public static int iSystemLen; //Array的列數
		public static int iRS232Len;  //Array的列數
		public static int iPhoneBookLen; //Array的列數
		public static int iAlarmMsgLen;  //Array的列數

		public static string TreeName_SYSTEM;
		public static string TreeName_RS232;
		public static string TreeName_PBOOK;
		public static string TreeName_ALARMMSG;

		/// <summary>
		/// Row index of the group header inside each alarm channel; group rows start at the next
		/// row, so iIndex 0 maps to this row plus 1.
		/// </summary>
		public static int pGroupInAlarmMsg_row; //群組的Group位置  2011/05/30增加宣告

		/// <summary>
		/// Cells per row; used as the divisor in the constructor and as the copy width when rows
		/// are moved.
		/// </summary>
		static int Column_Number;

		//參數流水式二維陣列
		static string[,] strSystem;
		/// <summary>
		/// Indexed as [port, row, column]; the phone-book and alarm grids use the same [group or
		/// channel, row, column] layout.
		/// </summary>
		static string[,,] strRS232;
		static string[,,] strPhoneBook;
		static string[,,] strAlarmMessage;

		/// <summary>
		/// Derives rows per grid from total cells, e.g. 4 ports × 6 rows × 10 columns = 240 cells,
		/// and 240/4/10 = 6; a zero maximum or Column_Number throws DivideByZeroException.
		/// </summary>
		public clsPartsInfo()
		{
			iSystemLen = strSystem.Length/Column_Number;
			iRS232Len = strRS232.Length/iRS232_Max/Column_Number;
			iPhoneBookLen = strPhoneBook.Length/iPhoneGroup_Max/Column_Number;
			iAlarmMsgLen = strAlarmMessage.Length/iAlarmChannel_Max/Column_Number;
		}

		/// <summary>
		/// Unmatched type strings, and phone-book or alarm indexes at or above the maximum, yield
		/// an empty string; system ignores cIndex, and RS232 has no index check.
		/// </summary>
		public String GetGridData(String strType, int cIndex, int column, int row)
		{
			if (strType == TreeName_SYSTEM)
				return strSystem[row, column];
			else if (strType == TreeName_RS232)
				return strRS232[cIndex,row,column];
			else if (strType == TreeName_PBOOK)
			{
				if(cIndex < iPhoneGroup_Max)
					return strPhoneBook[cIndex,row,column];
			}
			else if (strType == TreeName_ALARMMSG)
			{
				if(cIndex < iAlarmChannel_Max)
					return strAlarmMessage[cIndex,row,column];
			}
			return "";
		}

		/// <summary>
		/// Unlike GetGridData there is no index check here, and an unmatched type string writes
		/// nothing.
		/// </summary>
		public void SetGridData(String strType, int cIndex, int column, int row, String strData)
		{
			if (strType == TreeName_SYSTEM)
				strSystem[row, column] = strData;
			else if (strType == TreeName_RS232)
				strRS232[cIndex,row,column] = strData;
			else if (strType == TreeName_PBOOK)
				strPhoneBook[cIndex,row,column] = strData;
			else if (strType == TreeName_ALARMMSG)
				strAlarmMessage[cIndex,row,column] = strData;
		}

		/// <summary>
		/// Per channel the header's column 1 becomes "True" only if no row after it is both in use
		/// (column 8 "1") and disabled (column 1 "False"); the first such row sets it to "False"
		/// and stops the scan.
		/// </summary>
		public void IfEnbAllGroupInAlarmMsg()
		{
			int i, j;
			int iPageStart = pGroupInAlarmMsg_row + 1;

			for(i=0;i<iAlarmChannel_Max;i++)
			{
				strAlarmMessage[i,pGroupInAlarmMsg_row,1] = "True";
				for(j=iPageStart;j<iAlarmMsgLen;j++)				
				{
					if((strAlarmMessage[i,j,8] == "1") && (strAlarmMessage[i,j,1] == "False"))
					{
						strAlarmMessage[i,pGroupInAlarmMsg_row,1] = "False";
						break;
					}
				}
			}

		}

		/// <summary>
		/// Marks the header and the new row in use and names the row; column 1 is set to "True"
		/// only when row 5 of the same channel holds "True", otherwise its old value stays.
		/// </summary>
		public void Add_GroupInAlarmMsg(string strName, int iIndex)
		{
			int i=0;
			int iActualData = iIndex + pGroupInAlarmMsg_row + 1;

			for (i=0;i<iAlarmChannel_Max;i++)
			{
				strAlarmMessage[i,pGroupInAlarmMsg_row,8] = "1"; 
				strAlarmMessage[i,iActualData,0] = strName;
				strAlarmMessage[i,iActualData,8] = "1"; 
				if(strAlarmMessage[i,5,1] == "True")
					strAlarmMessage[i,iActualData,1] = "True";
			}
		}

		/// <summary>
		/// When iIndex equals iCount, or iCount is 0, only the flags of the target row are reset,
		/// and iCount 0 also resets the header; otherwise later rows shift up over the deleted one.
		/// </summary>
		public void Del_GroupInAlarmMsg(int iIndex, int iCount)
		{
			int i=0;
			int j=0;
			int k=0;
			int iActualData = iIndex+pGroupInAlarmMsg_row+1;

			for (i=0;i<iAlarmChannel_Max;i++)
			{
				if((iIndex==iCount)||(iCount==0))
				{
					strAlarmMessage[i,iActualData,8] = "0";
					strAlarmMessage[i,iActualData,1] = "False";
					if(iCount == 0)
					{
						strAlarmMessage[i,pGroupInAlarmMsg_row,8] = "0";
						strAlarmMessage[i,pGroupInAlarmMsg_row,1] = "False";
					}
				}
				else
				{
					// Example: header 10, iIndex 2, iCount 5 gives iActualData 13; rows 14, 15 and
					// 16 are copied into 13, 14 and 15.
					for(j=iActualData;j<(pGroupInAlarmMsg_row+iCount+1);j++)
					{
						for(k=0;k<Column_Number;k++)
						{
							strAlarmMessage[i,j,k] = strAlarmMessage[i,(j+1),k];
						}
					}
					// After the loop j equals header + iCount + 1 (16 in the example), the last
					// row copied from; only its columns 8 and 1 are reset, the name in column 0
					// stays.
					strAlarmMessage[i,j,8] = "0";
					strAlarmMessage[i,j,1] = "False";
				}
			}
		}

		/// <summary>
		/// Copies every cell of group iSource over group iTarget; the source group is left as it
		/// was.
		/// </summary>
		public void MovePhoneBookData(int iTarget, int iSource)
		{
			int i=0;
			int j=0;

			for (i=0;i<iPhoneBookLen;i++)
			{
				for (j=0;j<Column_Number;j++)
				{
					strPhoneBook[iTarget,i,j] = strPhoneBook[iSource,i,j];
				}
			}
		}

		/// <summary>
		/// Blanks column 1 of every row of the group; the other columns, including column 8, keep
		/// their values.
		/// </summary>
		public void ClearPhoneBookData(int iTarget)
		{
				int i=0;
				for (i=0;i<iPhoneBookLen;i++)
				{
					strPhoneBook[iTarget,i,1]="";
				}
		}

		/// <summary>
		/// Resets only system rows 0 to 4, serial rows 1 to 4, phone-book column 1 and the alarm
		/// group rows; other cells keep their current values.
		/// </summary>
		public void DefaultData()
		{
			int i=0;

			//========== System Data ==========
			strSystem[0, 1] = "Modbus RTU";

			strSystem[1, 1] = "1";

			strSystem[2, 1] = "Enable";
				
			strSystem[3, 1] = "Disable";
				
			strSystem[4, 1] = "Disable";

			//========== RS232 Data ==========
			for(i=0;i<iRS232_Max;i++)
			{

				strRS232[i,1,1] = "8";

				strRS232[i,2,1] = "1";

				strRS232[i,3,1] = "none";

				strRS232[i,4,1] = "9600";

			}
				
			for(i=0;i<iPhoneGroup_Max;i++)
			{
				strPhoneBook[i,0,1] = "";
				for (int j=1;j<iPhoneBookLen;j++)//Number    
				{
					strPhoneBook[i,j,1] = "";
				}
			}

			//========== Alarm Message Group Data  ==========	

			for(i=0;i<iAlarmChannel_Max;i++)
			{
				// Starts at the header row so it is reset too, but its column 0 text is kept.
				for(int j=pGroupInAlarmMsg_row;j<iAlarmMsgLen;j++)
				{
					if(j!=pGroupInAlarmMsg_row)  //2011/05/30 資料初始化
						strAlarmMessage[i,j,0]="";
					strAlarmMessage[i,j,1] = "False";
					strAlarmMessage[i,j,8] = "0";
				}
			}

		}
		
		public void MAddr_To_PartsInfo()
		{
			//========= System to Parts Info ==========	
			strSystem[0, 1] = "VxComm Mode";
			// Decimal text of a single byte, 0 to 255; PartsInfo_To_MAddr parses it back with
			// byte.Parse.
			strSystem[1, 1] = bSystem[261].ToString();
			
			int i=0;
			// Text fields occupy 32 bytes at offsets 2, 36, 68 and 100; each ends at the first
			// 0x00 or 0xFF byte, or after all 32 bytes if neither occurs.
			for (i=0;i<32;i++)
				if((bSystem[2+i]==0x00)||(bSystem[2+i]==0xFF))
					break;
			
			strSystem[2, 1] = System.Text.Encoding.ASCII.GetString(bSystem, 2, i);
			// 16-bit values are big-endian, e.g. bytes 0x01 and 0xF6 give 502.
			strSystem[3, 1] = (((bSystem[34]<<8) + bSystem[35])).ToString();
							
			for (i=0;i<32;i++)	
				if((bSystem[36+i]==0x00)||(bSystem[36+i]==0xFF))
					break;
			strSystem[4, 1] = System.Text.Encoding.ASCII.GetString(bSystem, 36, i);
			
			for (i=0;i<32;i++)	
				if((bSystem[68+i]==0x00)||(bSystem[68+i]==0xFF))
					break;
			strSystem[5, 1] = System.Text.Encoding.ASCII.GetString(bSystem, 68, i);
			
			for (i=0;i<32;i++)	
				if((bSystem[100+i]==0x00)||(bSystem[100+i]==0xFF))
					break;
			strSystem[6, 1] = System.Text.Encoding.ASCII.GetString(bSystem, 100, i);

			//IP
			strSystem[7, 1] = bSystem[243] + "."+bSystem[242] + "."+bSystem[245] + "."+bSystem[244];
					
			//20110607 added class editor
			for (i=0;i<8;i++)	
				if((bSystem[246+i]==0x00)||(bSystem[246+i]==0xFF))
					break;
			// This field is only 8 bytes long, starting at offset 246.
			strSystem[8, 1] = System.Text.Encoding.ASCII.GetString(bSystem, 246, i);			
			
			strSystem[9, 1] = ((bSystem[240]<<8) + bSystem[241]).ToString();//解決bSystem 為0 save 到bSystem為1.. show communication write error

      // A stored 0 is shown as "10", so writing the grid back stores 10 instead of 0.
      if( strSystem[9, 1] == "0" )
			{
				strSystem[9, 1] = "10";//Default is 10 sec
			}
			// Bytes 254 to 257 hold two more big-endian 16-bit values.
			strSystem[10, 1] = ((bSystem[254]<<8) + bSystem[255]).ToString();
			strSystem[11, 1] = ((bSystem[256]<<8) + bSystem[257]).ToString();
			
			for (i=0;i<iRS232_Max;i++)
			{
				// Each port uses two bytes at (101 + i) × 2, so port 0 reads bytes 202 and 203 and
				// port 1 reads bytes 204 and 205.
				strRS232[i,4,1] = ByteToBaudrate(bSystem[(100+i+1)*2]);
				string []stringes = ByteToDatabit(bSystem[(100+i+1)*2+1]);
				strRS232[i,1,1] = stringes[0];
				strRS232[i,2,1] = stringes[1];
				strRS232[i,3,1] = stringes[2];
			}
		}

		public static void Clear_ModbusArray()
		{
			// PartsInfo_To_MAddr calls this first; text is written without a terminator, so the
			// zero bytes left behind mark where each string ends for MAddr_To_PartsInfo.
			System.Array.Clear(bSystem,0,bSystem.Length);
			System.Array.Clear(bPhoneBook,0,bPhoneBook.Length);
			System.Array.Clear(bAlarmMessage,0,bAlarmMessage.Length);
		}

		public static void Full_PhoneBook()
		{
			// Fills every phone-book row and marks it in use: row 0 gets a label ending in the
			// group index, the other rows a fixed number string.
			for(int i=0;i<iPhoneGroup_Max;i++)
				for (int j=0;j<iPhoneBookLen;j++)
				{					
					strPhoneBook[i,j,8] = "1";
					if(j==0)
						strPhoneBook[i,j,1] = "電話群組"+i.ToString();
					else
						strPhoneBook[i,j,1] = "0900000000";
				}
		}

		public static void Full_AlarmMessage()
		{
			for(int j=0;j<iAlarmChannel_Max;j++)
			{
				// The channel index is padded to three digits, so channel 7 gives "Channel007
				// on;"; rows 1 and 2 of every channel are overwritten.
				strAlarmMessage[j,1,1]="Channel"+j.ToString("000")+
					" on;"+
					"這是一封簡訊的測試;"+
					"這是一封簡訊的測試;"+
					"這是一封簡訊的測試;"+
					"這是一封簡訊的測試;";

				strAlarmMessage[j,2,1]="Channel"+j.ToString("000")+
					" off;"+
					"這是一封簡訊的測試;"+
					"這是一封簡訊的測試;"+
					"這是一封簡訊的測試;"+
					"這是一封簡訊的測試";
			}
		}

		public void PartsInfo_To_MAddr()
		{

			//========= Parts Info to System ==========
			string str;
			//System Login			
			Clear_ModbusArray();
			// Throws unless the row 1 text is an integer from 0 to 255.
			bSystem[261] = byte.Parse(strSystem[1, 1]);
			
			str = strSystem[2, 1];
			// Writes the full string with no length limit, so text longer than its 32-byte field
			// (8 bytes at offset 246) runs into the following bytes.
			System.Text.Encoding.ASCII.GetBytes(str, 0, (str.Length), bSystem, 2);
			str = strSystem[3, 1];
			// ToUInt16 throws on text that is not a number from 0 to 65535; "502" gives 0x01 at 34
			// and 0xF6 at 35.
			bSystem[34] = (byte)((System.Convert.ToUInt16(str)>>8) & 0xff);
			bSystem[35] = (byte)(System.Convert.ToUInt16(str) & 0xff);
			str = strSystem[4, 1];
			System.Text.Encoding.ASCII.GetBytes(str, 0, (str.Length), bSystem, 36);

			str = strSystem[5, 1];
			System.Text.Encoding.ASCII.GetBytes(str, 0, (str.Length), bSystem, 68);

			str = strSystem[6, 1];
			System.Text.Encoding.ASCII.GetBytes(str, 0, (str.Length), bSystem, 100);
			
			str = strSystem[7, 1];

			//IP
			string []strIP = str.Split('.');

			// The four dotted parts are stored in the byte order 243, 242, 245, 244, mirroring the
			// decoder; fewer than four parts throws.
			bSystem[243] = System.Convert.ToByte(strIP[0]);
			bSystem[242] = System.Convert.ToByte(strIP[1]);
			bSystem[245] = System.Convert.ToByte(strIP[2]);
			bSystem[244] = System.Convert.ToByte(strIP[3]);

			str = strSystem[8, 1];
			System.Text.Encoding.ASCII.GetBytes(str, 0, (str.Length), bSystem, 246);//20110607 added class editor
			
			str = strSystem[9, 1];
			bSystem[240] = (byte)((System.Convert.ToUInt16(str)>>8) & 0xff);
			bSystem[241] = (byte)(System.Convert.ToUInt16(str) & 0xff);

			str = strSystem[10, 1];
			bSystem[254] = (byte)((System.Convert.ToUInt16(str)>>8) & 0xff);
			bSystem[255] = (byte)(System.Convert.ToUInt16(str) & 0xff);

			str = strSystem[11, 1];
			bSystem[256] = (byte)((System.Convert.ToUInt16(str)>>8) & 0xff);
			bSystem[257] = (byte)(System.Convert.ToUInt16(str) & 0xff);
			
			for (int i=0;i<iRS232_Max;i++)
			{
				str = strRS232[i,4,1];
				bSystem[(100+i+1)*2] = BaudrateToByte(str);

				// Built as parity, data bits, stop bits to match the indexes DatabitToByte reads;
				// the data-bits part is ignored there.
				str = strRS232[i,3,1]+","+strRS232[i,1,1]+","+strRS232[i,2,1];
				bSystem[(100+i+1)*2+1] = DatabitToByte(str);
			}

		}

		/// <summary>
		/// Maps baud text to the codes 4 to 10; any unlisted text gives 6, the code for 9600.
		/// </summary>
		private byte BaudrateToByte(string strBaud)
		{
			switch(strBaud)
			{
				case "2400":
					return 4;
				case "4800":
					return 5;
				case "9600":
					return 6;
				case "19200":
					return 7;
				case "38400":
					return 8;
				case "57600":
					return 9;
				case "115200":
					return 10;
				default :
					return 6;
			}
		}

		/// <summary>
		/// Inverse of BaudrateToByte; any unlisted code reads back as "9600".
		/// </summary>
		private string ByteToBaudrate(byte bBaud)
		{
			switch(bBaud)
			{
				case 4:
					return "2400";
				case 5:
					return "4800";
				case 6:
					return "9600";
				case 7:
					return "19200";
				case 8:
					return "38400";
				case 9:
					return "57600";
				case 10:
					return "115200";
				default :
					return "9600";
			}
		}

		private byte DatabitToByte(string strData)
		{
			string[] stringes;
			byte bByte;
			stringes = strData.Split(',');
			
			// The low two bits are always set; stop bits other than "1" set bit 3, and "odd" or
			// "even" set bit 5 or 6, e.g. "even,8,2" gives 0x03 | 8 | 64 = 0x4B.
			bByte = 0x03;
			if(stringes[2] == "1")//StopBits
				bByte |= 0;
			else if(stringes[2] == "2")
				bByte |= 8;
			else	
				bByte |= 8;
			
			if(stringes[0] == "none")//Parity
				bByte |= 0;
			else if(stringes[0] == "odd")
			{
				bByte |= 32;
			}
			else if(stringes[0] == "even")
			{
				bByte |= 64;
			}
			else	
				bByte |= 0;

			return bByte;
		}

		private string[] ByteToDatabit(byte bData)
		{
			string[] stringes = new string[3];
			byte bTmp;
			
			//DataSize
			stringes[0] = "8";
			// Returns data size, stop bits and parity in that order; data size is always "8"
			// whatever the low bits hold.
			bTmp = (byte)((bData>>3) & 0x03);
			if(bTmp == 0)//StopBits
				stringes[1] = "1";
			else if(bTmp == 1)
				stringes[1] = "2";		
			else 
				stringes[1] = "1";

			// For 0x4B, bits 3-4 give 1 ("2") and bits 5-6 give 2 ("even"), matching
			// DatabitToByte; the value 3 in either pair falls back to the default.
			bTmp = (byte)((bData>>5) & 0x03);
			if(bTmp == 0)//Parity
				stringes[2] = "none";
			else if(bTmp == 1)
				stringes[2] = "odd";
			else if(bTmp == 2)
				stringes[2] = "even";
			else	
				stringes[2] = "none";

			return stringes;
		}

	}
}
