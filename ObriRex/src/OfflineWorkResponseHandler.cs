/*
 * Callback that receives offline strokes and requests to download or remove offline data, keyed by
 * section, owner and note ids.
 */
namespace ObriRex
{
    public interface OfflineWorkResponseHandler
    {
        void onReceiveOfflineStrokes(Stroke[] strokes);

        void onRequestDownloadOfflineData(int sectionId, int ownerId, int noteId);

        void onRequestRemoveOfflineData(int sectionId, int ownerId);
    }
}
