/*
 * Callback through which an upload worker reports total and progress counts and obtains its
 * PenCommRaw adapter.
 */
namespace ObriRex
{
    public interface FileUploadWorkerListener
    {
        void OnReceivedStatus(int total, int progress);
        PenCommRaw GetAdapter();
    }
}
