/*
 * Handler type for a send-progress event with its event data.
 */
namespace AxFATHMAILLib {
	using FATHMAILLib;
	
	public delegate void _ISMTPEvents_SendProgressEventHandler(object sender, _ISMTPEvents_SendProgressEvent e);
}
