/*
 * Runs a serial exchange with a handheld terminal in one of two directions: it copies the device
 * memory into table, log and global text files, or it builds a memory image from files and writes
 * that image to the device. A session starts with a system-parameters request. Replies arrive
 * through ComingData, are unstuffed and checked by CheckComingMessage, and are dispatched by
 * ComingHhrMessage, so each next frame is sent from the handler of the previous reply. Outgoing
 * frames are assembled in commMess and stuffed into txdBuf by ConvertBuf. A one-second timer
 * advances the progress bar and ends a session that gets no reply, and CloseTransmit stops the
 * timer, closes the port and reports the outcome.
 */
using System;
using System.IO;

namespace HHRMobile_000 
{
/// <summary>
/// Counters shared between TimerKick, which runs on the timer, and the send methods, which set
/// timeout back to 0 on each frame sent.
/// </summary>
public class PBState
    {
        public int PBStep;
        public int PBMax;
        public int timeout;
        /// <summary>
        /// Number of system-parameter requests that TimerKick has repeated.
        /// </summary>
        public int request;
    }

// Class implement protocol for HHR mobile terminal
internal class HHRProtocol
{
	private const int COM_BUFFER_SIZE = 128; // rxd, txd, mess  buffer size
	/// <summary>
	/// MemoryEnd is set to one of these two sizes from the database type the device reports, while
	/// Memory is allocated at the larger one.
	/// </summary>
	private const int	TYP5_MEMORY_SIZE = 262144;		// hardware eeprom memory size
	private const int	TYP6_MEMORY_SIZE = 524288;   // max size of hardware eeprom memory size
    
	/// <summary>
	/// Outgoing frames carry this value as their source, and an incoming frame is accepted only
	/// when its destination byte equals it.
	/// </summary>
	private const byte NODE_ADDRESS_S = 248;	// node address source (0xF8)	
	private const byte NODE_ADDRESS_D = 0;	    // node address destination	

// Constant for message type
	private const byte renranixMsgType_PC_INFO_MSG = 2;
	private const byte renranixMsgType_ACKNOWLEDGE = 33;
	private const byte renranixMsgType_NOT_ACKNOWLEDGE = 39;
	private const byte renranixMsgType_UNKNOWN_MESSAGE = 38;

//Constants for info message
	private const byte renranixInfoMsg_DEL_EXTERN_EEPROM = 10;
	private const byte renranixInfoMsg_SEND_DATA32 = 15;
	private const byte renranixInfoMsg_RETURN_SYSTEM_PARAMETERS = 3; 
	private const byte renranixInfoMsg_REQUEST_DATA32 = 16;
	private const byte renranixInfoMsg_REQUEST_SYSTEM_PARAMETERS = 2;
	private const byte renranixInfoMsg_SET_TIME = 9;

// Constant for info message length
	private const byte renranixInfoLen_DEL_EXTERN_EEPROM = 1;
	private const byte renranixInfoLen_SET_TIME = 18;
	private const byte renranixInfoLen_SEND_DATA32 = 6;
	private const byte renranixInfoLen_REQUEST_DATA32 = 7;
	private const byte renranixInfoLen_REQUEST_SYSTEM_PARAMETERS = 1;

//Common variable
	private const byte communicationCommand_IDLE = 0;
	private const byte communicationCommand_DOWNLOAD_EEPROM = 1;
	private const byte communicationCommand_SET_TIME = 2;
	private const byte communicationCommand_REQUEST_SYSTEM_PARAMETERS = 3;
	private const byte communicationCommand_DEL_EXTERN_EEPROM = 4;

	private const byte memoryType_EXTERN_EEPROM = 1;

// Internal message format
	private const byte byteStuff_BOF = 192;
	private const byte byteStuff_ESC = 125;
	private const byte byteStuff_EOF = 193;
// Index in message 
	private const byte	desti		= 0;
	private const byte	source	= 1;
	private const byte	msgType	= 2;
	private const byte	infoLen	= 3;
	private const byte	frameIndex = 4;
	private const byte	info		= 5; 
// Mode of work
	private const byte IDC_FILE_TO_HH	= 0;
	private const byte IDC_HH_TO_FILE	= 1;

	/// <summary>
	/// TimerKick counts PBStep from 0 up to this value and then wraps.
	/// </summary>
	private const int cPBstep = 20;
	
	private HHRComPort hhrComPort;
    
// Private variables
	private byte CommunicationCommand; // indicate if command has to be sent to the clock
	private int CurrentButton;	//mode of work
	private int StartAddress;	// starting address of eeprom page to be up/downloaded
	private int MemoryEnd;		// memory size max
	/// <summary>
	/// SendNextData jumps from here to LogStartAddress and then sets this to 0x00FFFFFF, so the
	/// jump happens only once.
	/// </summary>
	private int DataBaseEndAddres;	// position of last written application database entry
	private int LogStartAddress;		// position of first log entry
	/// <summary>
	/// True while IM_ReturnData walks the table area upward, and false while it walks down from the
	/// top of memory.
	/// </summary>
	private bool	EepromReadForward;
	private int DataBaseType;		// 5/6(max memory size)
	private byte[] Memory;		// mirrot variable for HH memory
	private byte[] rxdBuf;		// buffer for receiving message with byteStuffing
	private byte[] txdBuf;		// buffer to send message  with byteStuffing
	/// <summary>
	/// Next write position in rxdBuf, reset on each BOF and on overflow.
	/// </summary>
	private int rxdBufIndex;
	private int txdBufLength;
	private byte[] commMess;		// buffer for receiving message without byteStuffing
    
	private PBState pbstate;
	private System.Threading.TimerCallback tcb;
	private System.Threading.Timer kicker;
	
	/// <summary>
	/// Raised by CloseTransmit with the result text.
	/// </summary>
	public delegate void EndTransmitingEventHandler(string mess);
	
	private EndTransmitingEventHandler m_EndTransmiting;
	public event EndTransmitingEventHandler ReportEndTransmiting
	{
		add 
		{
			m_EndTransmiting += value;
		}
		remove
		{
			m_EndTransmiting -= value;
		}
	}
	
	/// <summary>
	/// Raised by TimerKick with (steps, step, StartAddress) and by CloseTransmit with value 0.
	/// </summary>
	public delegate void ProgresBarEventHandler(int max, int value, int add);
	
	private ProgresBarEventHandler m_ProgresBar;
	public event ProgresBarEventHandler ReportProgresBar
	{
		add 
		{
			m_ProgresBar += value;
		}
		remove
		{
			m_ProgresBar -= value;
		}
	}
	
/// <summary>
/// Called by kicker about once a second. While the code waits for system parameters, the fifth tick
/// without a reply resends the request, which zeroes timeout and raises request. Once request
/// reaches 5, the next tick closes the session, so about 25 to 30 seconds pass before it gives up.
/// An erase is allowed 26 ticks and any other command 8. OM_RequestData leaves CommunicationCommand
/// unchanged, so during a read the system-parameters rule stays in force.
/// </summary>
public void TimerKick(Object state)
	{ 
	PBState _pbstate = (PBState)state;
		if (m_ProgresBar != null)
		{
			m_ProgresBar(cPBstep, _pbstate.PBStep++, StartAddress);
			// PBStep is passed before it is incremented, so the bar receives 0 through 20 and then
			// starts again at 0.
			if (_pbstate.PBStep > cPBstep) {_pbstate.PBStep = 0; }
		}
	    if(CommunicationCommand == communicationCommand_REQUEST_SYSTEM_PARAMETERS)
		{
			_pbstate.timeout++;
			 if(_pbstate.timeout > 4) 
				{
				OM_RequestSystemParameters(); 
				_pbstate.request++;
				}
			else if (_pbstate.request > 4)
				 CloseTransmit("Communication error!\nCheck power, cables, drivers or port settings!");
		}
		else if(CommunicationCommand == communicationCommand_DEL_EXTERN_EEPROM)
		{
			_pbstate.timeout++;
			if(_pbstate.timeout > 25)
				CloseTransmit("Communication error!\nCheck power, cables, drivers or port settings!"); 
		} 
		else
		{
			_pbstate.timeout++;
			if(_pbstate.timeout > 7) 
				{
					CloseTransmit("Communication error!\nCheck power, cables, drivers or port settings!");
				}
		}
	}
	
		
	/// <summary>
	/// Memory is allocated at the larger device size so that either database type fits. kicker is
	/// created only by ReadMemory or SendMemory.
	/// </summary>
	public HHRProtocol()  
	{
		hhrComPort = new HHRComPort();
		
		hhrComPort.ReceiveData += new HHRComPort.ReceiveDataEventHandler(ComingData);
		 
		try
		{
		Memory = new byte[TYP6_MEMORY_SIZE];
		rxdBuf = new byte[COM_BUFFER_SIZE];
		txdBuf = new byte[COM_BUFFER_SIZE];
		commMess = new byte[COM_BUFFER_SIZE];
        		
		pbstate = new PBState();
		tcb = new System.Threading.TimerCallback(TimerKick);
		
		pbstate.PBMax = cPBstep;
		pbstate.PBStep = 0;
		pbstate.timeout = 0;
		pbstate.request = 0;
		}
	    catch (System.OutOfMemoryException)
		{
			CloseTransmit("Out of memory!");
		}
		
	 }
	
/// <summary>
/// File names for the current session; ReadMemory derives fGlobal from the folder of the table
/// file.
/// </summary>
string fApp = "", fTable = "", fLog = "", fGlobal = "";
	
/// <summary>
/// Starts a device-to-file session. Once the parameters reply arrives, MFV_ReturnSystemParameters
/// starts the block reads. Errors are reported through CloseTransmit and are not thrown.
/// </summary>
public void ReadMemory (string app, string table, string log, string comPortName, int comBautRate) 	//read data from HHR memory
	{
		pbstate.PBMax = cPBstep;
		pbstate.PBStep = 0;
		pbstate.timeout = 0;
		pbstate.request = 0;
		
		// The first tick comes after 10 ms and then one every 1000 ms. The timer exists before the
		// port is opened, so an early CloseTransmit still finds it to dispose.
		kicker = new System.Threading.Timer(tcb, pbstate,Convert.ToInt32("0x000A", 16), 1000);
        // callback, state, duerTime, period
		
		string mess = hhrComPort.hhrOpen(comPortName,comBautRate);
		if(mess != null) {CloseTransmit(mess); return;}
		
		fApp = app;	fTable = table;	 fLog = log;
		// FileInfo throws on an empty or null table path, which ends the session here.
		try //global log file name
		{
			FileInfo finf = new FileInfo(fTable);
			fGlobal = finf.Directory + "\\global out.txt";
		}
		catch {CloseTransmit("Choose Table file!"); return;}
		 
	    CurrentButton = IDC_HH_TO_FILE;
		
		
	    OM_RequestSystemParameters();
	}
	
	
/// <summary>
/// Starts a file-to-device session. The files are read later, in FilesToMemory, once the reply
/// gives the memory size. The device then receives set time, an erase and 64-byte writes, each sent
/// after the ACK of the one before.
/// </summary>
public void SendMemory (string app, string table, string log, string comPortName, int comBautRate)	// send data to HHR memory
	{ 
		pbstate.PBMax = cPBstep;
		pbstate.PBStep = 0;
		pbstate.timeout = 0;
		pbstate.request = 0;
		
		kicker = new System.Threading.Timer(tcb, pbstate, Convert.ToInt32("0x000A", 16), 1000);
        // callback, state, duerTime, period
		
		string mess = hhrComPort.hhrOpen(comPortName,comBautRate);
		if(mess != null) {CloseTransmit(mess);return;}
		
		fApp = app;	fTable = table;	 fLog = log;
		
		 CurrentButton = IDC_FILE_TO_HH;
		 OM_RequestSystemParameters();
	}
    
	
	/// <summary>
	/// Builds frames in rxdBuf. A BOF restarts the frame at index 0, and an EOF after at least two
	/// bytes hands the frame to ComingHhrMessage. A frame that would pass 128 bytes is discarded
	/// along with the rest of this chunk, and a count of -1 reports a read error.
	/// </summary>
	public void ComingData(byte[] data, int count)
	{
		if (count == -1) 
		{
			CloseTransmit("Reading error!");
		}
		for (int i = 0; i < count; i++)
		{
		   byte ch = data[i];
		   if (rxdBufIndex >= rxdBuf.Length) 
		   { 
		   rxdBufIndex = 0; 
		   return;
		   } 
		   if (ch == byteStuff_BOF) { rxdBufIndex = 0; }
		   rxdBuf[rxdBufIndex++] = ch;
		   if ((ch == byteStuff_EOF) && (rxdBufIndex > 2)) ComingHhrMessage();
		}
		
			
	}
	
	public void ComingHhrMessage()
	{
		// Frames that fail the check are dropped without a reply, and the timer ends the session
		// if no valid frame follows.
		if ( CheckComingMessage() < 0 ) return;
		switch (commMess[msgType])
		    {
			   case renranixMsgType_PC_INFO_MSG:       
					HandleInfoMessage();
					break;
					
			   case renranixMsgType_ACKNOWLEDGE:		
					SendNextData();
					break;
					
			   case renranixMsgType_NOT_ACKNOWLEDGE:   
					CloseTransmit("Error: NACK HHR!"); 
			        break;
					
			   case renranixMsgType_UNKNOWN_MESSAGE:   
					CloseTransmit("Error: NMESSAGE HHR!");   
					break;
			}
	}
	
	public void HandleInfoMessage()
	{
		 // The first payload byte names the content of the message; subcommands other than these
		 // two are ignored.
		 if (commMess[info] == renranixInfoMsg_SEND_DATA32 )
			{
			   IM_ReturnData();
			}
		   else if (commMess[info] == renranixInfoMsg_RETURN_SYSTEM_PARAMETERS )
			   {
			   
			   MFV_ReturnSystemParameters();
			   
			   }
	}
	
	/// <summary>
	/// Advances the write sequence on each ACK: set time is followed by the erase, the erase by the
	/// first block at 64, and each block by the next. With DataBaseEndAddres 1000, blocks go out at
	/// 64 through 960. The next address, 1024, is past 1000, so the address jumps to
	/// LogStartAddress. If that equals MemoryEnd, the session ends. Bytes below 64 are not sent on
	/// this path.
	/// </summary>
	public void SendNextData()
	{
		if (CommunicationCommand == communicationCommand_DOWNLOAD_EEPROM)
		    {
				StartAddress += 64;
				if (DataBaseEndAddres < StartAddress) { StartAddress = LogStartAddress; DataBaseEndAddres = 0x00FFFFFF; }
				// A start address that is not a multiple of 64 leaves a short tail. With MemoryEnd
				// 262144 and address 262100, 44 bytes are sent and the next step ends the session.
				if (StartAddress >= MemoryEnd) 
					{
						CommunicationCommand = communicationCommand_IDLE;
						CloseTransmit("Sendig data OK!");
						}
				else if ((MemoryEnd - StartAddress )< 64) OM_SetData(StartAddress, (byte)(MemoryEnd - StartAddress),memoryType_EXTERN_EEPROM);
				else OM_SetData(StartAddress, 64, memoryType_EXTERN_EEPROM);
		
			}
			else if (CommunicationCommand == communicationCommand_SET_TIME) 
				{
					CommunicationCommand = communicationCommand_DEL_EXTERN_EEPROM;
					OM_DeleteExternEeprom();
				}
			else if (CommunicationCommand == communicationCommand_DEL_EXTERN_EEPROM) 
				{
					StartAddress = 64;
					CommunicationCommand = communicationCommand_DOWNLOAD_EEPROM;	
                    OM_SetData(StartAddress, 64, memoryType_EXTERN_EEPROM);
				}
	}
	
	/// <summary>
	/// Stores one returned block at the address the device echoes and then picks the next request.
	/// The read moves upward from 64 until a block has more than 13 bytes of 0xFF. It then restarts
	/// at MemoryEnd minus 64 and moves downward until it meets such a block or goes below 64, and
	/// then it saves the files.
	/// </summary>
	public void IM_ReturnData() 
	{

		int i;
		int byte_NUMBER;
		byte cur_byte;
		byte maxCnt = 0;

		byte_NUMBER = commMess[infoLen];
		// Reads the address from bytes 7 to 10 in the byte order BitConverter uses, the same order
		// OM_RequestData writes. An out-of-range echo drops the frame.
		int returnedAddress = BitConverter.ToInt32(commMess,7);
		if ((returnedAddress < 0) || (returnedAddress >= MemoryEnd)) return;
		StartAddress = returnedAddress;
		// The payload also holds the subcommand, memory type and 4-byte address, so infoLen minus
		// 6 is the count of data bytes.
		byte_NUMBER -= 6;
		for (i=0; i < byte_NUMBER; i++) 
		{

			cur_byte = commMess[info + i+6];
			if ((StartAddress + i) < MemoryEnd)
				Memory[StartAddress + i] = cur_byte;
			if (cur_byte == 0xff)
				maxCnt++;
		}
		if (EepromReadForward) 
		{

			if (maxCnt > 13) 
				{
					EepromReadForward = false;
					StartAddress = MemoryEnd - 64;
					OM_RequestData(StartAddress, 64, memoryType_EXTERN_EEPROM);
				}
			else
				{
					StartAddress = StartAddress + 64;
					// i is reused as the next block size, which is the rest of memory capped at
					// 64.
					i = MemoryEnd - StartAddress;
					if(i > 64) { i= 64;}
					if (StartAddress < MemoryEnd)
						{
							OM_RequestData(StartAddress, (byte)i, memoryType_EXTERN_EEPROM);
						}
					else SaveDataFromHhr();
				}
		}
		else 
			{
			  if ((maxCnt > 13) || (StartAddress < 64))
				{
					SaveDataFromHhr();
				}
			  else
				{
					StartAddress -= 64;
					OM_RequestData(StartAddress, 64, memoryType_EXTERN_EEPROM);
				}
			}
	}
	
	/// <summary>
	/// Byte 15 of the reply gives the database type, which fixes MemoryEnd; only 5 and 6 are
	/// accepted. The mode stored by ReadMemory or SendMemory then decides the next frame.
	/// </summary>
	public void MFV_ReturnSystemParameters() 
	{
		DataBaseType = commMess[15];
		if (DataBaseType == 5)
			MemoryEnd = TYP5_MEMORY_SIZE;
		else 
			if (DataBaseType == 6)
				MemoryEnd = TYP6_MEMORY_SIZE;
			else 
				{
					CloseTransmit("Incompatible version of HHR!");
					return;
				}
		
			if (CurrentButton == IDC_FILE_TO_HH)
			    {
				// If FilesToMemory fails it has already closed the session, so nothing more is
				// sent.
				if (FilesToMemory()) OM_SetTime();
				}
			else if (CurrentButton == IDC_HH_TO_FILE) 
				{
					StartAddress = 64;
					EepromReadForward = true;
					OM_RequestData(64, 64, memoryType_EXTERN_EEPROM);
				}
	}
	
public void OM_RequestSystemParameters() 
	{
		
		commMess[desti] = NODE_ADDRESS_D;		//0x00
		commMess[source] = NODE_ADDRESS_S;		// 0xf8
		commMess[msgType] = renranixMsgType_PC_INFO_MSG;  // 02
		commMess[infoLen] = renranixInfoLen_REQUEST_SYSTEM_PARAMETERS; //01h.
		commMess[frameIndex] = 0;		
		commMess[info] = renranixInfoMsg_REQUEST_SYSTEM_PARAMETERS;
		
		// ConvertBuf reads infoLen to know how many bytes to frame, so it must run after commMess
		// is filled in.
		txdBufLength = ConvertBuf();
		
		pbstate.timeout = 0;
		// Sets the command that makes TimerKick apply its retry rule; TimerKick also calls this
		// method to resend.
		CommunicationCommand = communicationCommand_REQUEST_SYSTEM_PARAMETERS;
		
		if (hhrComPort.hhrSend(txdBuf, txdBufLength) != 0)
					CloseTransmit("Sending Error!");
	}
	
/// <summary>
/// The reply comes back as a SEND_DATA32 info message, which IM_ReturnData handles.
/// </summary>
public void OM_RequestData(int startAddress, byte noOfByte, byte memoryType) 
	{

		commMess[desti] = NODE_ADDRESS_D;
		commMess[source] = NODE_ADDRESS_S;
		commMess[msgType] = renranixMsgType_PC_INFO_MSG;
		commMess[infoLen] = renranixInfoLen_REQUEST_DATA32;
		commMess[frameIndex] = 0;
		commMess[info] = renranixInfoMsg_REQUEST_DATA32;
		commMess[6] = memoryType;
		
		
		Array.Copy(BitConverter.GetBytes(startAddress),0,commMess,7,4);
		
		commMess[11] = noOfByte;
	
		txdBufLength = ConvertBuf();
		
		pbstate.timeout = 0;
		 if (hhrComPort.hhrSend(txdBuf, txdBufLength) != 0)
					CloseTransmit("Sending Error!");
	}
	
/// <summary>
/// infoLen counts the 6 payload header bytes plus the data, so a full block gives 70. The increment
/// inside the loop changes only the parameter, not the StartAddress field.
/// </summary>
public void OM_SetData(int startAddress, byte noOfByte, byte memoryType) 
	{
		commMess[desti] = NODE_ADDRESS_D;
		commMess[source] = NODE_ADDRESS_S;
		commMess[msgType] = renranixMsgType_PC_INFO_MSG;
		commMess[infoLen] = (byte)(renranixInfoLen_SEND_DATA32 + noOfByte);
		commMess[frameIndex] = 0;
		commMess[info] = renranixInfoMsg_SEND_DATA32;
		commMess[6] = memoryType;
		
		Array.Copy(BitConverter.GetBytes(startAddress),0,commMess,7,4);
		
		for (int i = 6; i < noOfByte + 6; i++)
		{
			commMess[info + i] = Memory[startAddress++];
		}

		txdBufLength = ConvertBuf();
		
		pbstate.timeout = 0;
		 if (hhrComPort.hhrSend(txdBuf, txdBufLength) != 0)
					CloseTransmit("Sending Error!");
		
		
	}
	
/// <summary>
/// Sends the PC clock in bytes 6 to 12: the year as low byte then high byte, followed by month,
/// day, hour, minute and second. Bytes 13 to 22 are zeroed to fill infoLen 18.
/// </summary>
public void OM_SetTime() 
	{
		int i;
		DateTime d = DateTime.Now;
		
		commMess[desti] = NODE_ADDRESS_D;
		commMess[source] = NODE_ADDRESS_S;
		commMess[msgType] = renranixMsgType_PC_INFO_MSG;
		commMess[infoLen] = renranixInfoLen_SET_TIME;
		commMess[frameIndex] = 0;
		commMess[info] = renranixInfoMsg_SET_TIME;
		commMess[6] = (byte)d.Year;
		commMess[7] = (byte)((d.Year >> 8) & 0xFF);
		commMess[8] = (byte)d.Month;
		commMess[9] = (byte)d.Day;
		commMess[10] = (byte)d.Hour;
		commMess[11] = (byte)d.Minute;
		commMess[12] = (byte)d.Second;
		
		for (i= 8; i < renranixInfoLen_SET_TIME; i++) commMess[info + i] = 0;
		
		txdBufLength = ConvertBuf();
		CommunicationCommand = communicationCommand_SET_TIME;
		pbstate.timeout = 0;
		
		 if (hhrComPort.hhrSend(txdBuf, txdBufLength) != 0)
					CloseTransmit("Sending Error!");
	}
	
/// <summary>
/// The ACK to this erase makes SendNextData start the block writes.
/// </summary>
public void OM_DeleteExternEeprom() 
	{
		commMess[desti] = NODE_ADDRESS_D;		//0
		commMess[source] = NODE_ADDRESS_S;		//0xf8
		commMess[msgType] = renranixMsgType_PC_INFO_MSG;  // 02
		commMess[infoLen] = renranixInfoLen_DEL_EXTERN_EEPROM; //01h.
		commMess[frameIndex] = 0;		
		commMess[info] = renranixInfoMsg_DEL_EXTERN_EEPROM;

		txdBufLength = ConvertBuf();
		CommunicationCommand = communicationCommand_DEL_EXTERN_EEPROM;
		pbstate.timeout = 0;
		
		 if (hhrComPort.hhrSend(txdBuf, txdBufLength) != 0)
					CloseTransmit("Sending Error!");
	}
	
/// <summary>
/// Removes the byte stuffing from rxdBuf into commMess and checks the frame. Returns -1 for a short
/// frame or a bad checksum, -2 when the frame is not addressed to this PC, -3 when the length
/// disagrees with infoLen, and 0 otherwise. The checksum is the byte sum, modulo 256, of all bytes
/// before it.
/// </summary>
public int CheckComingMessage()
	{
		byte loc_BCC = 0;
		bool byte_STUFF = false;
		bool msg_FOUND = false;
		byte ch;
		short index = 0;
		int i;
		
		
		for (i = 0; i < rxdBuf.Length; i++)
		{
			ch = rxdBuf[i];				
			switch (ch) 
			{
				case byteStuff_ESC : 
				     byte_STUFF = true; 
				     break;
				     
				case byteStuff_EOF : 
				     if (index < 1) return (-1);
				     // loc_BCC has also summed the checksum byte, so that byte is taken back out
				     // before the comparison below.
				     loc_BCC -= commMess[index-1];
				     commMess[index] = ch;
				     index++; msg_FOUND = true; 
				     break;
				     
				case byteStuff_BOF :  
				     index = 0; loc_BCC = 0; 
				     break;
				     
				default :  
				     if (byte_STUFF) 
				        {
				        byte_STUFF = false; 
					    loc_BCC += (byte)(ch ^ 0x20); 
					    commMess[index] = (byte)(ch ^ 0x20);
					    }
				     else 
				        { 
					    loc_BCC += ch; 
					    commMess[index] = ch; 
					    }
				    index++; break;
			   }
				if (msg_FOUND) break;
		 }
		 
		 if (index < 2) return (-1);
		 if (loc_BCC !=  commMess[index - 2] ) return (-1);
		 if (commMess[desti] != NODE_ADDRESS_S) return -2; 
		 // A valid frame holds 5 header bytes, infoLen payload bytes, the BCC and the EOF, so
		 // index equals infoLen + 7. For example, infoLen 1 decodes to 8 bytes.
		 if ((commMess[infoLen]+7) != index) return -3; 
		 
		return 0; //all received fine   
    }
    
    
/// <summary>
/// Writes BOF, then the 5 header bytes and infoLen payload bytes with stuffing, then the stuffed
/// BCC sum, then EOF. Returns the byte count, so infoLen 1 with no special bytes gives 1 + 6 + 1 +
/// 1 = 9.
/// </summary>
public int ConvertBuf() 
	{
		
		int i, j;
		byte length;
		byte BCC =0; //check sum
		
		length = (byte) (commMess[infoLen] + 5);
		txdBuf[0] = byteStuff_BOF;
		j=1;
		for (i=0; i < length; i++) 
		{
		    BCC += commMess[i]; 
		
		    switch (commMess [i])
				{
					case byteStuff_ESC:
					case byteStuff_BOF:
					case byteStuff_EOF:
						txdBuf[j] = byteStuff_ESC; j++;
						txdBuf[j] = (byte)(commMess[i] ^ 0x20); j++;
						break;
						
						
					default: 
						txdBuf[j] = commMess[i]; j++;
						break;
				}
		}

		// The checksum byte can equal a delimiter, so it is stuffed in the same way.
		switch (BCC) 
		{
				case byteStuff_ESC:
				case byteStuff_BOF:
				case byteStuff_EOF:
					txdBuf[j] = byteStuff_ESC; j++;
					txdBuf[j] = (byte)(BCC ^ 0x20); j++;
					break;
						
						
				default: 
					txdBuf[j] = (byte)BCC; j++;
					break;
		}

		txdBuf[j] = byteStuff_EOF; j++;

		return j;
	}
	
/// <summary>
/// Turns the memory image into text files. The header gives the delimiter at 164, the table start
/// little-endian at 84 to 87, the column count at 166, and each column width at 179 + 62·i + 13. A
/// field ends at its width or at a 0 byte. A 0xFF byte, or a field that would pass MemoryEnd, stops
/// the table.
/// </summary>
public void SaveDataFromHhr() 
	{
	byte FILL_CHAR, datum,  pendingDelims; 
	int  DATA_BASE_START_ADDRESS, i, j;
	int  k, DATA_BASE_TMP_ADDRESS;
	byte CNT_CHAR = 0;
	byte[] CHAR_LINE_COUNTER_LIST = new byte[45];

	int  CHAR_LENGTH_TOTAL = 0;
	byte[] CHAR_LINE_TEMP_BUFFER = new byte[50];
	
	FILL_CHAR = Memory[164];
	DATA_BASE_START_ADDRESS = Memory[84] + (Memory[85] * 256) + (Memory[86] * 65536) + (Memory[87] * 16777216);
	
	FileStream fileStream = null;
	try
	{
		DATA_BASE_TMP_ADDRESS = DATA_BASE_START_ADDRESS;
		fileStream = new FileStream(fTable, FileMode.Create);
		BinaryWriter binaryFile = new BinaryWriter(fileStream);

		for (i= 0; i < Memory[166]; i++)	// read database characters
		    {
			CHAR_LINE_COUNTER_LIST[i] = Memory[179 + (i*62) + 13];
			CHAR_LENGTH_TOTAL += CHAR_LINE_COUNTER_LIST[i];
		    }	

		// read database from HHR and save in file
		for(bool break2 = false; !break2; )
		{		    
			// Delimiters are written only before a non-empty field, so trailing empty fields leave
			// none. With widths 3, 2 and 4, fields "AB", empty and "XYZW", and delimiter ';', the
			// line is AB;;XYZW.
			pendingDelims = 0;
			for (i=0; i < Memory[166]; i++)
			{
				if ((DATA_BASE_TMP_ADDRESS + CHAR_LINE_COUNTER_LIST[i]) > MemoryEnd) 
                    {
                        break2 = true; break;
                    }
				for (j=0; j < CHAR_LINE_COUNTER_LIST[i]; j++)
				{
					if ((datum = Memory[DATA_BASE_TMP_ADDRESS + j]) == 0xFF) 
                        {
                            break2 = true; break;
                        }
					if(datum == 0x0) break;
					CHAR_LINE_TEMP_BUFFER[j] = datum;
				}
				
				if ((j>0) && !(break2))
				{
					for (; pendingDelims > 0; pendingDelims--) binaryFile.Write(FILL_CHAR);
					
					binaryFile.Write(CHAR_LINE_TEMP_BUFFER,0,j);
				}
				pendingDelims++;
				DATA_BASE_TMP_ADDRESS += CHAR_LINE_COUNTER_LIST[i];
				if (break2) break;
			}
			// The temp buffer is reused for the line break, and a record stopped by 0xFF ends
			// without one.
			CHAR_LINE_TEMP_BUFFER[0] = 0x0D;
			CHAR_LINE_TEMP_BUFFER[1] = 0x0A;
			if (!(break2))
            {
			  binaryFile.Write(CHAR_LINE_TEMP_BUFFER,0,2);
            }
		}
		
		binaryFile.Close();
		fileStream.Close();
		
		// read logger from HHR and save in file
		if (Memory[165] == '1')
		{
			// The log is written only when header byte 165 holds the character '1'.
			fileStream = new FileStream(fLog, FileMode.Create);
			binaryFile = new BinaryWriter(fileStream);
			
			CHAR_LENGTH_TOTAL = 0;
			j = Memory[171];
			// Log column widths come from a second description table, at the address in bytes 100
			// to 103, with the same 62-byte stride.
			DATA_BASE_START_ADDRESS = Memory[100] + (Memory[101] * 256) + (Memory[102] * 65536) + (Memory[103] * 16777216);
			for (i=0; i<j; i++)
				 {
				     CHAR_LENGTH_TOTAL += Memory[DATA_BASE_START_ADDRESS + (i * 62) +13];
				     CHAR_LINE_COUNTER_LIST[i] = Memory[DATA_BASE_START_ADDRESS + (i*62)+13];
			     }
			// Log records are stacked downward from MemoryEnd. Reading a record moves the pointer
			// up by its size, so subtracting twice the size reaches the next record. With size 30
			// the reads are at 262114 and then at 262084. Reading stops at 0xFF or when a record
			// would start below the end of the table.
			DATA_BASE_START_ADDRESS = MemoryEnd - (CHAR_LENGTH_TOTAL);
			for(bool break2 = (DATA_BASE_TMP_ADDRESS > DATA_BASE_START_ADDRESS); !break2; )
			{
				 pendingDelims = 0;
				 
				for (i=0; i<j; i++)
				{
					for (k=0; k < CHAR_LINE_COUNTER_LIST[i]; k++)
					{
					    if ((datum = Memory[DATA_BASE_START_ADDRESS+k])== 0xFF)
					       { break2 = true; break;}	
                        if(datum == 0x0) break;
						CHAR_LINE_TEMP_BUFFER[k] = datum;
					}
					
					if ((k > 0) && !(break2))
					{
						for (; pendingDelims > 0; pendingDelims--) binaryFile.Write(FILL_CHAR);

						binaryFile.Write(CHAR_LINE_TEMP_BUFFER,0,k);
					}
					pendingDelims++;
					DATA_BASE_START_ADDRESS += CHAR_LINE_COUNTER_LIST[i];
					if (break2) break;
				}
				CHAR_LINE_TEMP_BUFFER[0] = 0x0D;
			    CHAR_LINE_TEMP_BUFFER[1] = 0x0A;
 			    if (!(break2))
			       { 
			        binaryFile.Write(CHAR_LINE_TEMP_BUFFER,0,2);
			       }
				DATA_BASE_START_ADDRESS -= CHAR_LENGTH_TOTAL * 2;
				if (DATA_BASE_TMP_ADDRESS > DATA_BASE_START_ADDRESS) break2 = true;
			}
			
			binaryFile.Close();
			fileStream.Close();
		}
		
		// read global log from HHR and save in file
		if (Memory[168] != 0)
		{
			// Global log entries are 23-byte slots, with their count in byte 168. Each entry is
			// written up to its first 0 byte and followed by a line break.
			DATA_BASE_START_ADDRESS = Memory[96] + (Memory[97] * 256) + (Memory[98] * 65536) + (Memory[99] * 16777216);
			CNT_CHAR = Memory[168];
			fileStream = new FileStream(fGlobal, FileMode.Create);
			binaryFile = new BinaryWriter(fileStream);
			for (i=0; i<CNT_CHAR; i++)
			{
				for (j=0; j<23; j++)
				{
					if ((datum = Memory[DATA_BASE_START_ADDRESS+j]) == 0x0) break;
					CHAR_LINE_TEMP_BUFFER[j] = datum;
				}
				DATA_BASE_START_ADDRESS += 23;
				binaryFile.Write(CHAR_LINE_TEMP_BUFFER,0,j);
				CHAR_LINE_TEMP_BUFFER[0] = 0x0D;
				CHAR_LINE_TEMP_BUFFER[1] = 0x0A;
				binaryFile.Write(CHAR_LINE_TEMP_BUFFER,0,2);
			}
			binaryFile.Close();
			fileStream.Close();
		}
	CloseTransmit("Data saved successfully!");
	}
	catch
	{
	 // Any I/O failure closes the open stream and ends the session with an error.
	 if (fileStream != null) fileStream.Close();
	 CloseTransmit("Files can not be saved!");
	}
}

/// <summary>
/// Builds the image that SendMemory writes. Memory is set to 0xFF and the application file is read
/// into it from address 0. Its header, at the same offsets SaveDataFromHhr reads, places the table
/// and the log. On any error it closes the session and returns false.
/// </summary>
public bool FilesToMemory() 
	{
	
    Stream sapp; byte[] CHAR_LINE_COUNTER_LIST = new byte[45];
	
	for (int m = 0; m < Memory.Length; m++) Memory[m] = 0xFF;	// mirror of the erased eeprom
	
	try //open file application and save in memory
	{
	sapp = File.OpenRead(fApp);
	// A single Read call fills up to Memory.Length bytes, and any byte it does not fill keeps
	// 0xFF.
	sapp.Read(Memory,0,Memory.Length);
	sapp.Close();
	}
	catch {CloseTransmit("App file can not be opened!"); return false;}
				
			
ushort CNT_CHAR;
int i, j, k, DATA_BASE_START_ADDRESS, CHAR_LENGTH_TOTAL;
string  Line;
char[] Delim = new Char[]{(char)Memory[164]};
		
		DATA_BASE_START_ADDRESS = Memory[84] + (Memory[85] * 256) + (Memory[86] * 65536) + (Memory[87] * 16777216);
		CNT_CHAR = Memory[166];
		for (i=0; i < CNT_CHAR; i++) CHAR_LINE_COUNTER_LIST[i] = Memory[179 + (i*62)+13];
		CHAR_LENGTH_TOTAL = 0; for (i=0; i < CNT_CHAR; i++) CHAR_LENGTH_TOTAL += CHAR_LINE_COUNTER_LIST[i];
// These are the defaults when no table file is given; the log section may still lower
// LogStartAddress.
DataBaseEndAddres = DATA_BASE_START_ADDRESS;
LogStartAddress = MemoryEnd;

if (fTable != null && fTable != "")
  {
   StreamReader myStream ;	
   try {	
	myStream = new StreamReader(fTable);
	}
	catch {CloseTransmit("Table file can not be opened!"); return false;}
	using (myStream)
	{
		while((Line = myStream.ReadLine()) != null )
		{  
		    if (Line.Trim().Length == 0) continue;
		    // Checked before each line, so the table can fill memory up to MemoryEnd but not past
		    // it.
		    if ((DATA_BASE_START_ADDRESS + CHAR_LENGTH_TOTAL) > MemoryEnd) {CloseTransmit("Table file is too big for HHR memory!"); return false;}
		
		    // Each column gets exactly its width: text is cut or padded with 0 bytes, missing
		    // columns are all 0, and each char keeps only its low 8 bits.
		    string[] cLine = Line.Split(Delim);
		    for (i=0; i < CNT_CHAR; i++)
		    {
			  if (i < cLine.Length)
		             {
			          string mLine = cLine[i];
			          for (j=0; j < CHAR_LINE_COUNTER_LIST[i]; j++)
			          {
				         if (j < mLine.Length) Memory[DATA_BASE_START_ADDRESS++] = (byte)mLine[j];
				         else Memory[DATA_BASE_START_ADDRESS++] = 0x0;
			          }
			     }
			  else for (k = 0; k < CHAR_LINE_COUNTER_LIST[i]; k++) Memory[DATA_BASE_START_ADDRESS++] = 0x0;
		    }
		}
		myStream.Close();
		DataBaseEndAddres = DATA_BASE_START_ADDRESS;
		LogStartAddress = MemoryEnd;
	}
  }
		
		// Log lines are placed from the top of memory downward, one record size each, in the order
		// SaveDataFromHhr reads them.
		if (fLog != null && Memory[165] == '1' &&  fLog != "")  // convert logger table
		{
		CNT_CHAR = Memory[171];
		DATA_BASE_START_ADDRESS = Memory[100] + (Memory[101] * 256) + (Memory[102] * 65536) + (Memory[103] * 16777216);
		CHAR_LENGTH_TOTAL = 0;
		for (i=0; i < CNT_CHAR; i++)
			{
				CHAR_LENGTH_TOTAL += Memory[DATA_BASE_START_ADDRESS + (i*62)+13];
				CHAR_LINE_COUNTER_LIST[i] = Memory[DATA_BASE_START_ADDRESS + (i*62)+13];
			}
		DATA_BASE_START_ADDRESS = MemoryEnd;
		StreamReader myStream;
		try {	
		      myStream = new StreamReader(fLog);
		}
		catch {CloseTransmit("Log file can not be opened!");return false;}
		
		using (myStream)
		{
		    while((Line = myStream.ReadLine()) != null )
		 {  
		    if (Line.Trim().Length == 0) continue;
		    string[] cLine = Line.Split(Delim);
		    DATA_BASE_START_ADDRESS -= CHAR_LENGTH_TOTAL;
		    // A line that would come within 28 bytes of the table end is dropped, together with
		    // the rest of the file, and no error is raised.
		    if ((DataBaseEndAddres + 28) > DATA_BASE_START_ADDRESS)
		        {
		        break;
		        }
		    // LogStartAddress ends up as the lowest record start, which is where SendNextData
		    // jumps after the table.
		    LogStartAddress = DATA_BASE_START_ADDRESS;
		    int k1 = 0;
		    for (i=0; i < CNT_CHAR; i++)
		       {
			     if (i < cLine.Length)
		                {
			             string mLine = cLine[i];
			             for (j=0; j < CHAR_LINE_COUNTER_LIST[i]; j++)
			                 {
				              if (j < mLine.Length) 
				                  Memory[DATA_BASE_START_ADDRESS + k1] = (byte)mLine[j];
				              else Memory[DATA_BASE_START_ADDRESS + k1] = 0x0;
                                  k1++;
			                 }
			             }
			     else for (k = 0; k < CHAR_LINE_COUNTER_LIST[i]; k++) 
			                       { Memory[DATA_BASE_START_ADDRESS + k1] = 0x0; k1++;}
		        }
		 }
		myStream.Close();
		}
		}
		return true;
	}
	
/// <summary>
/// Can be reached from any path, including the timer callback. It disposes the timer, closes the
/// port, reports the message, and then sets the progress bar back to 0.
/// </summary>
public void CloseTransmit(string mess)
	{
		kicker.Dispose();
		
		hhrComPort.hhrClose();
		
		if (m_EndTransmiting != null) m_EndTransmiting(mess);
		if (m_ProgresBar != null) m_ProgresBar(pbstate.PBMax, 0, StartAddress);
	}

}  // class HHRProtocol{};

} // end namespace
