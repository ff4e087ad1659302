/*
 * Lists 18 states numbered 0 to 17 in declaration order. The quartile values come before
 * ReadyForPlayback and Playing, so numeric order does not follow playback order.
 */
namespace Adman
{
    public enum AdmanState
    {
        Initial,
        FetchingInfo,
        FirstQuartile,
        Midpoint,
        SecondQuartile,
        ThirdQuartile,
        ReadyForPlayback,
        MissingAd,
        PlaybackAction,
        Playing,
        Rewind,
        Paused,
        Impression,
        PlaybackStarted,
        PlaybackResumed,
        PlaybackStopped,
        PlaybackCompleted,
        Error
    }
}
