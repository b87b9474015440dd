/*
 * Analytics event sent as "contentDownloaded", recording which content was fetched and how long
 * the download took in milliseconds.
 */
using System;

using Hashtable = System.Collections.Hashtable;

public class DownloadContentEvent : SoltaVex.Services.Mentor.MentorEvent
{
    protected string _contentId;
    protected int _downloadDurationMS;

    public DownloadContentEvent(string contentId, int downloadDurationMS) : base("contentDownloaded")
    {
        _contentId = contentId;
        _downloadDurationMS = downloadDurationMS;
    }

    public override void AddEventData(Hashtable data)
    {
        base.AddEventData(data);
        // Content IDs longer than 32 characters are truncated to their first 32.
        data["content_id"] = _contentId.Substring(0, Math.Min(32, _contentId.Length));
        data["duration"] = _downloadDurationMS;
    }
}
