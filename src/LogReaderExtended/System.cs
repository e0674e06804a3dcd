/*
 * Carries an event's name, result and creation time; Events.EventList filters on the name.
 */
namespace LogReaderExtended
{
    public class System
    {
        public string EventName { get; set; }

        public string Result { get; set; }

        public LogReader.TimeCreated TimeCreated { get; set; }
    }
}
