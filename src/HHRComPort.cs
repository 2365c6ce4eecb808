using System;
using System.IO.Ports;
using System.Threading;

namespace HHRMobile_000 
{
// Serial port of HHR mobile terminal; a reading thread hands on what comes in,
// since Mono's SerialPort never raises DataReceived
internal class HHRComPort
{
	private SerialPort port;
	private Thread reader;
	
	public delegate void ReceiveDataEventHandler(byte[] data, int count);	// count of bytes, -1 on error
	public event ReceiveDataEventHandler ReceiveData;
	
public string hhrOpen(string portName, int bautRate)	// null when opened, else the reason
	{
		hhrClose();
		try
		{
			port = new SerialPort(portName, bautRate, Parity.None, 8, StopBits.One);
			port.Handshake = Handshake.None;
			port.ReadTimeout = 100;
			port.Open();
		}
		catch (Exception e) {return e.Message;}
		
		reader = new Thread(new ParameterizedThreadStart(Reading));
		reader.IsBackground = true;
		reader.Start(port);
		return null;
	}
	
public int hhrSend(byte[] buf, int length)
	{
		try
		{
			port.Write(buf, 0, length);
		}
		catch {return -1;}
		return 0;
	}
	
public void hhrClose()
	{
		if (port != null) port.Close();
		// the reader ends within its read timeout, unless it is the one closing
		if (reader != null && reader != Thread.CurrentThread) reader.Join();
		reader = null;
	}
	
	private void Reading(object state)
	{
		SerialPort sp = (SerialPort)state;
		byte[] buf = new byte[128];
		int n;
		
		while (sp.IsOpen)
		{
			try
			{
				n = sp.Read(buf, 0, buf.Length);
			}
			catch (TimeoutException) {continue;}
			catch {n = -1;}
			
			if (!sp.IsOpen) return;	// closed meanwhile: no error
			if (ReceiveData != null) ReceiveData(buf, n);
			if (n == -1) return;
		}
	}
}

} // end namespace
