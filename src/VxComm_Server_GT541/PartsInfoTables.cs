/*
 * The static constructor of clsPartsInfo fixes the table sizes and tree names, fills the name
 * column of the System and RS232 tables and allocates the byte arrays, so all of these exist
 * before any instance member runs. Column 0 of each row holds its parameter name, and each RS232
 * port's first value is preset to COM1 or COM2.
 */
namespace SMS_Utility
{
	public partial class clsPartsInfo
	{
		//Sizes, tree names, tables and byte arrays that the methods index
		static clsPartsInfo()
		{
			int iPhoneNumber_Max = 10;
			Column_Number = 9;
			iRS232_Max = 2;
			iPhoneGroup_Max = 10;
			iAlarmChannel_Max = 8;
			pGroupInAlarmMsg_row = 5;

			TreeName_SYSTEM = "System";
			TreeName_RS232 = "RS232";
			TreeName_PBOOK = "Phone Book";
			TreeName_ALARMMSG = "Alarm Message";

			// Twelve rows, one for each name in strSystemName.
			strSystem = new string[12, Column_Number];
			strRS232 = new string[iRS232_Max, 5, Column_Number];
			strPhoneBook = new string[iPhoneGroup_Max, 1 + iPhoneNumber_Max, Column_Number];
			// Each alarm channel gets 5 + 1 + 10 = 16 rows.
			strAlarmMessage = new string[iAlarmChannel_Max, pGroupInAlarmMsg_row + 1 + iPhoneGroup_Max, Column_Number];

			string[] strSystemName = { "Function", "Net ID", "Remote Server", "Remote Server Port", "Internet User Name", "Internet Password",
				"Internet APN", "Virtual IP", "Device Alias", "Heartbeat Time", "Com End Method", "Com End Param." };
			for (int i=0;i<strSystemName.Length;i++)
				strSystem[i, 0] = strSystemName[i];

			string[] strRS232Name = { "Port Name", "Data Bit", "Stop Bit", "Parity", "BaudRate" };
			for (int i=0;i<iRS232_Max;i++)
			{
				for (int j=0;j<strRS232Name.Length;j++)
					strRS232[i,j,0] = strRS232Name[j];
				strRS232[i,0,1] = "COM" + (i+1).ToString();
			}

			// Sized to the 262-byte device block that the example copies in.
			bSystem = new byte[262];
			//Phone book and alarm message blocks: 32 bytes a cell
			bPhoneBook = new byte[iPhoneGroup_Max * (1 + iPhoneNumber_Max) * 32];
			// This gives 8 × 16 × 32 = 4096 bytes, against 10 × 11 × 32 = 3520 for bPhoneBook.
			bAlarmMessage = new byte[iAlarmChannel_Max * (pGroupInAlarmMsg_row + 1 + iPhoneGroup_Max) * 32];
		}
	}
}
