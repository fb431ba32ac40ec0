/*
 * Callback with one method that is handed a Packet through onCreatePacket.
 */
namespace ObriRex
{
	public interface PacketListener 
	{
	    void onCreatePacket(Packet packet);
	}
}
