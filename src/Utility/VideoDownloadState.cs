namespace TalmeTra.Utility
{
    /// <summary>
    /// Download state of a video. The default (0) is VideoNotDownload, so a video read from JSON
    /// counts as not queued. Stored by name in the offline table, so keep the names.
    /// </summary>
    public enum VideoDownloadState
    {
        VideoNotDownload = 0,
        VideoDownloadWaiting,
        VideoDownloading,
        VideoDownloaded
    }

    /// <summary>
    /// Which part of the offline list an operation covers.
    /// </summary>
    public enum VideoDownloadType
    {
        VideoDownloading,
        VideoDownloaded,
        VideoAll
    }
}
