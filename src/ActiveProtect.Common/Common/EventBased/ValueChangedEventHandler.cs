/*
 * Delegate signature for handlers that take one InfectedFile and return nothing.
 */
using ActiveProtect.Common.SqlModel;

namespace ActiveProtect.Common.EventBased
{
    public delegate void ValueChangedEventHandler(InfectedFile value);
}
