/*
 * Keeps one shared InfectedFile entry and notifies subscribers through ValueChanged with the new
 * value each time the entry is assigned.
 */
using ActiveProtect.Common.SqlModel;

namespace ActiveProtect.Common.EventBased
{
    public class InfectedFileForPopup
    {
        private static InfectedFileForPopup _instance;

        public static InfectedFileForPopup Instance
        {
            // The single instance is created on first access and reused afterwards.
            get { return _instance ?? (_instance = new InfectedFileForPopup()); }
        }

        private InfectedFileForPopup()
        {
        }

        private InfectedFile _infectedFileValue;

        public event ValueChangedEventHandler ValueChanged;
        public InfectedFile InfectedFileEntry
        {
            get
            {
                return _infectedFileValue;
            }
            set
            {
                _infectedFileValue = value;
                // The event fires on every assignment, including null or an unchanged value, and
                // is skipped when nobody has subscribed.
                if (ValueChanged != null)
                {
                    ValueChanged(value);
                }
            }
        }
    }
}
