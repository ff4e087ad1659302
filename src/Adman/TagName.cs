/*
 * Lists eight tag names, numbered zero to seven in declaration order.
 */
namespace Adman
{
    public enum TagName
    {
        CompanionAds,
        Duration,
        Impression,
        Creative,
        TrackingEvents,
        StaticResource,
        MediaFiles,
        Extensions,
    }
}
