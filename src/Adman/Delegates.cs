/*
 * Declares the callback signatures for Adman code: success with AdmanData, error with a message,
 * state change, banner callbacks with or without a string, and progress as position and length.
 */
namespace Adman
{
    public delegate void OnSuccessDelegate(AdmanData data);
    public delegate void OnErrorDelegate(string msg);
    public delegate void StateChangedDelegate(AdmanState state);

    public delegate void BannerEmptyDelegate();
    public delegate void BannerStringDelegate(string val);

    public delegate void ChangeProgressDelegate(float position, float length);
}
