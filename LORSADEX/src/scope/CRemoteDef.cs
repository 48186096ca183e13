/*
 * Settings for one remote: an enabled flag, an address, a protocol and a model, each at its type's
 * default until set.
 */
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{
    public class CRemoteDef
    {

        public bool IsEnabled { get; set; }
        public int RemoteAddress { get; set; }
        public eRemoteProtocol RemoteProtocol { get; set; }
        public eRemoteModel RemoteModel { get; set; }

        public CRemoteDef()
        {
        }
    }
}
