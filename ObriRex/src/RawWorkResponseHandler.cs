/*
 * Callback that supplies a PenEvent listener and reports finished downloads, created files with
 * their ids and path, and disconnection.
 */
using System;

namespace ObriRex
{
	public interface RawWorkResponseHandler 
	{
	    PenEvent onGetListener();

	    void onFinishDownload();

	    void onCreateFile(int sectionId, int ownerId, int noteId, String filepath);

	    void onDisconnect();
	}
}
