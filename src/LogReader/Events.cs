/*
 * Maps event XML into an object tree for XmlSerializer. Events holds Event items, and each Event
 * has a System header and an EventData of named Data entries. Filtering happens inside property
 * getters, not at load time. Each getter changes the stored list, so removals persist and a later
 * read sees data that was already trimmed. EventList drops events by name, Event.EventData can
 * discard an event's whole data set, EventData.Data drops some ObjectName entries, and the
 * Data.Name setter keeps only a fixed set of names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using LogReaderExtended;

namespace LogReader
{
    /// <summary>
    /// The root element name and XML namespace must match the input document, or the serializer
    /// rejects it.
    /// </summary>
    [XmlRoot(Namespace = "http://www.netapp.com/schemas/ONTAP/2007/AuditLog", ElementName = "Events")]
    public class Events
    {
        #region Properties
        /// <summary>
        /// Each repeated Event child element becomes one entry of this list.
        /// </summary>
        [XmlElement("Event")]
        
        public List<Event> EventList
        {
            // Every read removes events named Logon Failure, Read Directory, Logon Success and Get
            // Object Attributes from the stored list itself. It also removes Read Object events
            // unless LinuxParser.bContentView is true. A null list is returned unchanged.
            get
            {

                if (_eventList != null)
                {
                    _eventList.RemoveAll(itm => itm.System.EventName == "Logon Failure");

                    _eventList.RemoveAll(itm => itm.System.EventName == "Read Directory");

                    _eventList.RemoveAll(itm => itm.System.EventName == "Logon Success");

                    // Read Object events are kept only in content view, and setting the flag after
                    // a read cannot bring back events already removed.
                    if (!LinuxParser.bContentView)
                    {
                        _eventList.RemoveAll(itm => itm.System.EventName == "Read Object");
                    }

                    _eventList.RemoveAll(itm => itm.System.EventName == "Get Object Attributes");


                }

                return _eventList;

            }
            set
            {
                _eventList = value;
            }
        }

        private List<Event> _eventList { get; set; }
        #endregion
    }

    public class Event
    {
        #region Properties
        /// <summary>
        /// Written fully qualified because the class shares its name with the System namespace.
        /// </summary>
        public LogReaderExtended.System System { get; set; }

        public EventData EventData
        {
            // Reading this property can discard data. Entries with no accepted Name or no text are
            // removed. If any remaining value ends in .pslock, .~PSTMP, "/." or ":", the stored
            // EventData is cleared, so this read and every later read return null.
            get
            {

                try
                {
                  
                    // Name stays null when the XML attribute was outside the list accepted by
                    // Data.Name, so this drops every unrecognised field.
                    _eventData.Data.RemoveAll(itm => itm.Name == null);
                    _eventData.Data.RemoveAll(itm => itm.data == null);

                  

                    // Each _eventData.Data access first runs the EventData.Data filter, which
                    // already strips ObjectName values ending in .pslock or .~PSTMP. These checks
                    // therefore catch such suffixes on other fields: NewPath = "/share/a.pslock"
                    // discards the whole event data.
                    if (_eventData.Data.Any(itm => itm.data.EndsWith(".pslock")))
                    {
                        EventData objEventData = null;
                        this._eventData = null;
                        return objEventData;
                    }
                    if (_eventData.Data.Any(itm => itm.data.EndsWith(".~PSTMP")))
                    {
                        EventData objEventData = null;
                        this._eventData = null;
                        return objEventData;
                    }

                    if (_eventData.Data.Any(itm => itm.data.EndsWith("/.")))
                    {
                        EventData objEventData = null;
                        this._eventData = null;
                        return objEventData;
                    }

                    if (_eventData.Data.Any(itm => itm.data.EndsWith(":")))
                    {
                        EventData objEventData = null;
                        this._eventData = null;
                        return objEventData;
                    }
                   


                    
                }
                catch (Exception)
                {
                }
                // If _eventData or its Data list is null, the first RemoveAll throws. The empty
                // catch ignores it and the stored value is returned unfiltered.
                return _eventData;
            }
            set
            {
                _eventData = value;
            }
        }

        private EventData _eventData { get; set; }
        #endregion
    }

    public class TimeCreated
    {
        #region Properties
        /// <summary>
        /// Read from the SystemTime attribute; the serializer parses it into a DateTime.
        /// </summary>
        [XmlAttribute("SystemTime")]
        public DateTime SystemTime { get; set; }
        #endregion
    }

    public class EventData
    {
        #region Properties
        [XmlElement("Data")]
        public List<Data> Data
        {
            // Removes ObjectName entries that name a folder (trailing "/") or end in /.DS_Store,
            // /.TemporaryItem, .~PSTMP or .pslock, changing the stored list. Entries with other
            // names are not filtered here.
            get
            {

                if (_data != null)
                {
                    _data.RemoveAll(itm => itm.Name == "ObjectName" && itm.data != null && itm.data.EndsWith("/"));


                    _data.RemoveAll(itm => itm.Name == "ObjectName" && itm.data != null && (itm.data.EndsWith("/") || itm.data.EndsWith("/.DS_Store") || itm.data.EndsWith("/.TemporaryItem") || itm.data.EndsWith(".~PSTMP") || itm.data.EndsWith(".pslock")));
                }

                return _data;
            }
            set
            {
                _data = value;

            }
        }

        private List<Data> _data { get; set; }
        #endregion
    }

    public class Data
    {
        #region Properties
        [XmlAttribute("Name")]
        public string Name
        {
            get
            {
                return _name;
            }
            // Values outside these twelve names are ignored, leaving _name at its previous value,
            // which is null for a freshly deserialized entry; Event.EventData later drops such
            // entries.
            set
            {
                if (value == "SubjectDomainName" || value == "SubjectUserName" || value == "ObjectName" || value == "FileName" || value == "SubjectIP" || value == "NewPath" || value == "OldPath" || value == "ObjectType" || value == "Attributes" || value == "HandleID" || value == "DesiredAccess" || value == "InformationSet")
                {
                    _name = value;
                }
            }
        }
        /// <summary>
        /// Holds the element's text content, such as a path; entries whose text is null are removed
        /// by Event.EventData.
        /// </summary>
        [XmlText]
        public string data { get; set; }

        private string _name { get; set; }
        #endregion
    }
}
