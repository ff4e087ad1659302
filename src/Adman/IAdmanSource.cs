/*
 * Exposes a Request call plus OnFail and OnSuccess events, which carry an error string or
 * AdmanData.
 */
namespace Adman
{
    public interface IAdmanSource
    {
       
        void Request(AdmanId id, UserId userId, string preview);

        event OnErrorDelegate OnFail;

        event OnSuccessDelegate OnSuccess;
    }

}
